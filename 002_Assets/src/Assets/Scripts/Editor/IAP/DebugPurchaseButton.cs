/*
 * Debug button for one product: in Awake it relabels itself when there is no IAP manager, or when
 * the product is unavailable or already bought, and on click it asks the manager to buy the
 * product with no callback.
 */
using UnityEngine;

[AddComponentMenu("In App Purchase/Debug Purchase Button")]
public class DebugPurchaseButton : MonoBehaviour 
{
	//============================================================
	// Editor set variables
	//============================================================
	//--------------- Scene links -------------------------------
	public ProductInfo m_productInfo;

	private InAppPurchaseManager m_iapManager;
	private UIButton m_uiButton;

	void Awake()
	{
		m_iapManager = InAppPurchaseManager.Get;
		m_uiButton = GetComponent<UIButton>();

		if (m_iapManager != null)
		{  
			if(!m_iapManager.IsProductAvailable(m_productInfo))
			{
				m_uiButton.Text = "Unavailable";
			}
			else if(m_iapManager.IsPurchased(m_productInfo))
			{
				m_uiButton.Text = "Already Purchased";
			}
		}
		else
		{
			m_uiButton.Text = "No IAP Manager";
		}
	}

	void OnDestroy()
	{

	}

	void OnClick()
	{
		// Clicks do nothing without a manager or when the product is unavailable.
		if (m_iapManager == null || !m_iapManager.IsProductAvailable(m_productInfo))
		{
			return;
		}
		// Purchase returns false when the request is refused, and the label then shows "Fail".
		if (!m_iapManager.Purchase(m_productInfo, null))
		{
			m_uiButton.Text = "Fail";
		}
	}
}
