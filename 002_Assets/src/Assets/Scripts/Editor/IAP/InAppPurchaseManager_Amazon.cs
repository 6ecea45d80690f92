/*
 * Declares no members, so every call falls back to the base defaults.
 */
using UnityEngine;

[AddComponentMenu("In App Purchase/Amazon Manager")]
public class InAppPurchaseManager_Amazon : InAppPurchaseManager
{
}
