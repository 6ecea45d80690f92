/*
 * Instructor speech that can offer an in-app purchase. DisplayAndWait picks a product and shows
 * the purchase message and button if the product is available, or the alternate text otherwise,
 * and then waits on the speech. The purchase button's OnIAPPurchased starts the purchase. While it
 * is pending, closing and the button are disabled and a busy indicator shows. The OnPurchase
 * callback restores closing and hides the speech and the indicator. Awake fetches the speech
 * component so it is ready before any Start runs.
 */
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(PipeGUI_InstructorSpeech))]
public class PipeGUI_InstructorIAP : MonoBehaviour
{
    private PipeGUI_InstructorSpeech m_speech;
    private InAppPurchaseManager m_iapManager;
    private LoadscreenManager m_loadscreen;
    /// <summary>
    /// Shows whether OnPurchase has already run inside the Purchase call. The callback clears it,
    /// so the pending-state UI is skipped.
    /// </summary>
    private bool m_insideIAPBlock;
    private int m_productToOffer;
    public ProductInfo[] m_productInfo;
    public UIButton m_purchaseButton;

    void Awake()
    {
        m_speech = GetComponent<PipeGUI_InstructorSpeech>();
    }

    void Start()
    {
        m_iapManager = InAppPurchaseManager.Get;
        GameObject persistent = GameObject.Find("PersistentGUI");
        if(persistent != null)
        {
            PersistentGUI persistentGUI = persistent.GetComponent<PersistentGUI>();
            if(persistentGUI != null)
            {
                m_loadscreen = persistentGUI.m_loadscreen;
            }
        }
    }

    public bool IAPAvailable
    {
        get
        { 
            if(Product != null && m_iapManager != null && m_iapManager.IsProductAvailable(Product))
            {
                return true;
            }

            return false;
        }
    }    

    public IEnumerator DisplayAndWait(string _message, string _alternate, int _product)
    {
        m_productToOffer = _product;
        gameObject.active = true;
        m_speech.AllowClickToClose = true;
        bool useIAP = IAPAvailable;
        m_purchaseButton.controlIsEnabled = useIAP;
        string msg = useIAP ? _message : _alternate;
        // The "Tap" prompt is non-empty, which keeps click-to-close on. useIAP decides whether the
        // purchase button is shown.
        yield return StartCoroutine(m_speech.DisplayAndWait(msg, "Tap", useIAP));
    }

    void OnIAPPurchased()
    {
        if(m_iapManager != null)
        {
            m_insideIAPBlock = true;
            if(m_iapManager.Purchase(Product, OnPurchase))
            {
                if(m_insideIAPBlock)
                { 
                    m_speech.AllowClickToClose = false;
                    m_purchaseButton.controlIsEnabled = false;
                    if (m_loadscreen != null)
                    {
                        m_loadscreen.ShowSystemBusy(true);
                    }
                }
                return;
            }
            else
            {
                // If the purchase cannot start, the speech is hidden straight away.
                m_insideIAPBlock = false;
            }
        }
        m_speech.Hide();
    }

    public void OnPurchase(InAppPurchaseManager.PurchaseStatus _status)
    {
        m_speech.AllowClickToClose = true;
        m_speech.Hide();
        if (m_loadscreen != null)
        {
            Debug.Log("Hiding loading screen");
            m_loadscreen.ShowSystemBusy(false);
        }
        m_insideIAPBlock = false;
    }

    ProductInfo Product
    {
        get
        {
            // _product from DisplayAndWait indexes m_productInfo; an out-of-range value throws
            // here.
            return m_productInfo[m_productToOffer];
        }
    }
}
