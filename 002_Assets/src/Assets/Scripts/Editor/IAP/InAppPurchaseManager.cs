/*
 * Base in-app purchase manager: the first instance to wake becomes the global one returned by Get
 * and survives scene loads. In Awake it also decides once whether the device is trusted. Products
 * come from m_products. Its query and purchase methods all return false here and are virtual, so
 * platform subclasses can replace them.
 */
using UnityEngine;

[AddComponentMenu("In App Purchase/Manager")]
public class InAppPurchaseManager : MonoBehaviour 
{
	//============================================================
	// Constants
	//============================================================
	public enum PurchaseStatus
	{
		Purchased,
		Cancelled,
		Error
	}
	/// <summary>
	/// Receives the outcome of a purchase as one of the three PurchaseStatus values.
	/// </summary>
	public delegate void PurchaseEvent (PurchaseStatus _status);

	//============================================================
	// Editor set variables
	//============================================================
	//--------------- Configuration ----------------------------
	public ProductInfo[]		m_products;				// List of possible products this device/platform could buy
	/// <summary>
	/// When left null, every device counts as trusted.
	/// </summary>
	public TrustedDeviceList m_trustedDevices = null;

	//============================================================
	// Variables
	//============================================================
	protected bool				m_isTrusted;
	protected PurchaseEvent		m_callback = null;
	protected System.Action<bool> m_restorePurchasesCallback = null;

	//============================================================
	// Getters/setters
	//============================================================
	protected string[]		ProductIDs
	{
		get
		{
			System.Collections.Generic.List<string> productIDs = new System.Collections.Generic.List<string>();
			for (int i=0; i<m_products.Length; ++i)
			{
				// ID is the lowercased StoreKit ID; products with an empty ID are skipped, so the
				// array can be shorter than m_products.
				string toAdd = m_products[i].ID;
				if (toAdd.Length > 0)
				{
					productIDs.Add(toAdd);
				}
			}
			return productIDs.ToArray();
		}
	}
	//============================================================
	// Singleton
	//============================================================
	static InAppPurchaseManager	s_instance = null;
	public static InAppPurchaseManager Get { get { return s_instance; } }

	//============================================================
	// Callbacks
	//============================================================
	//=======================================
	//! Unity 'Awake'
	//=======================================
	protected virtual void Awake() 
	{
		DontDestroyOnLoad(this);
		// Later instances keep running, but Get keeps returning the first one.
		if (s_instance == null)
		{
			s_instance = this;
		}
		if (m_trustedDevices == null)
		{
			// No list to check
			m_isTrusted = true;
		}
		else
		{
			m_isTrusted = m_trustedDevices.IsThisDeviceTrusted();
		}
		if (m_isTrusted)
		{
			Debug.Log("InAppPurchase: Device is trusted");
		}
		else
		{
			Debug.Log("InAppPurchase: Device is not trusted");
		}
	}

	//=======================================
	// Unity 'OnDestroy'
	//=======================================
	protected virtual void OnDestroy()
	{
		// Only the registered instance clears the singleton, so destroying a second manager leaves
		// Get intact.
		if (s_instance == this)
		{
			s_instance = null;
		}
	}

	//============================================================
	// Interface functions
	//============================================================
	public virtual bool IsProductAvailable(ProductInfo _productInfo ){ return false; }
	public virtual bool IsPurchased(ProductInfo _productInfo ){ return false; }
	/// <summary>
	/// Returns whether the purchase request was accepted; the outcome itself goes to _callback,
	/// which may be null.
	/// </summary>
	public virtual bool Purchase(ProductInfo _productInfo, PurchaseEvent _callback) { return false; }
	public virtual bool RestoreCompletedTransactions(System.Action<bool> _callback) { return false; }
}
