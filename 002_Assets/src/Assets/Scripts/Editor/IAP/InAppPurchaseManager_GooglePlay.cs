/*
 * Google Play manager that adds only four inspector-set product IDs for test purchase outcomes and
 * overrides no base methods.
 */
using UnityEngine;

[AddComponentMenu("In App Purchase/Google Play")]

public class InAppPurchaseManager_GooglePlay : InAppPurchaseManager
{

	//============================================================
	// Editor set variables
	//============================================================
	//--------------- Configuration ----------------------------
	public string m_purchasedTestProduct;
	public string m_canceledTestProduct;
	public string m_refundedTestProduct;
	public string m_unavailableTestProduct;
}
