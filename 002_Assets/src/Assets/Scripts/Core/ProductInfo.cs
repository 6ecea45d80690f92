using UnityEngine;

/// <summary>
/// Editor-configured purchasable product. Use ID rather than the raw field: it is the StoreKit ID
/// lower-cased, so case differences in the asset don't matter.
/// </summary>
public class ProductInfo : ScriptableObject
{
	//============================================================
	// Editor set variables
	//============================================================
	//--------------- Configuration ----------------------------
	// How this item appears on the store
	public string			m_storeKitID;			// StoreKit ID
	public string			m_handlerMethod;	// Called after successful purchase
	public string			m_revokeMethod;	// Revoke method
	//============================================================
	// Getters/setters
	//============================================================
	public string			ID { get { return m_storeKitID.ToLower(); } }
}
