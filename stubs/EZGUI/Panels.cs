// Stand-in for EZ GUI's panels (UIPanelBase, UIBistateInteractivePanel): they keep whether they are showing; bringing in activates a panel that is inactive (or was deactivated by its dismissal).
using UnityEngine;

public abstract class UIPanelBase : MonoBehaviour, IUIContainer
{
	public bool deactivateAllOnDismiss;
	protected bool m_showing;
	protected bool m_stateSet;
	protected bool m_controlIsEnabled = true;
	protected EZValueChangedDelegate changeDelegate;

	protected virtual bool InitialShowing
	{
		get { return false; }
	}

	protected bool Showing
	{
		get { return m_stateSet ? m_showing : InitialShowing; }
	}

	public virtual void BringIn()
	{
		if (deactivateAllOnDismiss || !gameObject.active)
			gameObject.SetActiveRecursively(true);
		SetShowing(true);
	}

	public virtual void Dismiss()
	{
		SetShowing(false);
		if (deactivateAllOnDismiss)
			gameObject.SetActiveRecursively(false);
	}

	public virtual void Hide()
	{
		Dismiss();
	}

	protected void SetShowing(bool _showing)
	{
		bool changed = _showing != Showing;
		m_showing = _showing;
		m_stateSet = true;
		if (changed && changeDelegate != null)
			changeDelegate(this);
	}

	public bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public void OnInput(POINTER_INFO ptr)
	{
	}

	GameObject IUIObject.gameObject
	{
		get { return gameObject; }
	}

	Transform IUIObject.transform
	{
		get { return transform; }
	}
}

public class UIBistateInteractivePanel : UIPanelBase
{
	public enum STATE
	{
		SHOWING,
		HIDDEN
	}

	public STATE initialState = STATE.HIDDEN;

	protected override bool InitialShowing
	{
		get { return initialState == STATE.SHOWING; }
	}

	public bool IsShowing
	{
		get { return Showing; }
	}

	public STATE State
	{
		get { return Showing ? STATE.SHOWING : STATE.HIDDEN; }
	}

	public void Reveal()
	{
		BringIn();
	}

	public override void Hide()
	{
		Dismiss();
	}

	public void ToggleState()
	{
		if (Showing)
			Hide();
		else
			Reveal();
	}
}
