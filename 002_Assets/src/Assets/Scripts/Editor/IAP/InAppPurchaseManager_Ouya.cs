/*
 * Declares no members, so every call falls back to the base defaults.
 */
using UnityEngine;

[AddComponentMenu("In App Purchase/Ouya")]
public class InAppPurchaseManager_Ouya : InAppPurchaseManager 
{
}
