/*
 * Hooks the same empty value-changed handler onto the AutoSpriteControlBase and ControlBase
 * components. Either, both or neither may be present, so each lookup is checked on its own.
 */
using UnityEngine;

public class FrontendPaintTin : MonoBehaviour
{
    private void Start()
    {
        AutoSpriteControlBase autoSpriteControlBase = this.gameObject.GetComponent<AutoSpriteControlBase>();
        if (autoSpriteControlBase != null)
            autoSpriteControlBase.AddValueChangedDelegate(new EZValueChangedDelegate(OnValueChanged));

        ControlBase controlBase = this.gameObject.GetComponent<ControlBase>();
        if (controlBase != null)
            controlBase.AddValueChangedDelegate(new EZValueChangedDelegate(OnValueChanged));
    }

    private void OnValueChanged(IUIObject obj)
    {
    }
}
