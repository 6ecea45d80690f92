// Stand-in for EZ GUI's control bases (ControlBase for mesh/3D controls, AutoSpriteControlBase for sprite controls): enabled flag, container, text and value-changed delegates.
using UnityEngine;

public abstract class ControlBase : MonoBehaviour, IUIObject
{
	protected bool m_controlIsEnabled = true;
	protected IUIContainer m_container;
	protected EZValueChangedDelegate changeDelegate;

	public virtual bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public virtual IUIContainer Container
	{
		get { return m_container; }
		set { m_container = value; }
	}

	public virtual void OnInput(POINTER_INFO ptr)
	{
	}

	public virtual void AddValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate += del;
	}

	protected void OnValueChanged()
	{
		if (changeDelegate != null)
			changeDelegate(this);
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

public abstract class AutoSpriteControlBase : AutoSpriteBase, IUIObject
{
	public string text = "";
	public SpriteText spriteText;
	protected bool m_controlIsEnabled = true;
	protected EZValueChangedDelegate changeDelegate;

	public virtual bool controlIsEnabled
	{
		get { return m_controlIsEnabled; }
		set { m_controlIsEnabled = value; }
	}

	public virtual string Text
	{
		get
		{
			SpriteText label = FindSpriteText();
			return label != null ? label.Text : text;
		}
		set
		{
			text = value ?? "";
			SpriteText label = FindSpriteText();
			if (label != null)
				label.Text = text;
		}
	}

	public virtual void OnInput(POINTER_INFO ptr)
	{
	}

	public virtual void AddValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate += del;
	}

	public virtual void RemoveValueChangedDelegate(EZValueChangedDelegate del)
	{
		changeDelegate -= del;
	}

	protected void OnValueChanged()
	{
		if (changeDelegate != null)
			changeDelegate(this);
	}

	protected bool AcceptsInput
	{
		get { return m_controlIsEnabled && !m_hidden; }
	}

	protected SpriteText FindSpriteText()
	{
		if (spriteText == null)
			spriteText = GetComponentInChildren<SpriteText>();
		return spriteText;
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
