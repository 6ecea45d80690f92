/*
 * Base for buttons that depend on Google game services. Start destroys the button when there is no
 * SocialManager or the services are unsupported. Otherwise it polls the sign-in state every half
 * second and calls OnAuthenticationChange once at start and again on each change. Subclasses
 * override Start, calling the base version, and OnAuthenticationChange, and can use m_uiObject
 * from the same object.
 */
using System.Collections;
using UnityEngine;

public class PipeGUI_GooglePlayButton : MonoBehaviour 
{
    protected SocialManager m_socialManager;
    protected IUIObject m_uiObject;

    protected virtual void Start()
    {
        m_socialManager = GameObjectUtils.FindComponentWithTag<SocialManager>("RaceControl");
        if(m_socialManager == null || !m_socialManager.IsGoogleGameServicesSupported)
        {
            Destroy(gameObject);
        }
        else
        {
            m_uiObject = GetComponent(typeof(IUIObject)) as IUIObject;
            StartCoroutine(MonitorSignIn());
        }
    }

    private IEnumerator MonitorSignIn()
    {
        bool lastAuthenticated = m_socialManager.IsPlayerAuthenticated;
        // The first call lets a subclass set up for the current state before any change is seen.
        OnAuthenticationChange(lastAuthenticated);
        // The loop runs until the coroutine is stopped, for example when the object is disabled or
        // destroyed.
        while(true)
        {
            bool authenticated = m_socialManager.IsPlayerAuthenticated;
            if(authenticated != lastAuthenticated)
            {
                OnAuthenticationChange(authenticated);
                lastAuthenticated = authenticated;
            }

            yield return YieldCache.WaitForHalfSecond;
        }
    }
    
    protected virtual void OnAuthenticationChange(bool _authenticated)
    {
    }
};
