// Stand-in for EZ GUI's controls (UIButton, UIBtnWWW, UIButton3D, UIStateToggleBtn, UIRadioBtn, UISlider, UITextField): they keep their state, call value-changed delegates (and a slider its methodToInvoke) when it changes and react to TAP as EZ GUI does.
using UnityEngine;

public class UIButton : AutoSpriteControlBase
{
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	public float delay;

	public override void OnInput(POINTER_INFO ptr)
	{
		if (!AcceptsInput)
			return;
		if (ptr.evt == whenToInvoke)
		{
			OnClicked();
			EZInvoker.Invoke(scriptWithMethodToInvoke, methodToInvoke, delay);
			OnValueChanged();
		}
	}

	protected virtual void OnClicked()
	{
	}
}

public class UIBtnWWW : UIButton
{
	public string URL = "";

	protected override void OnClicked()
	{
		if (!string.IsNullOrEmpty(URL))
			Application.OpenURL(URL);
	}
}

public class UIButton3D : ControlBase
{
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	public float delay;

	public override void OnInput(POINTER_INFO ptr)
	{
		if (!m_controlIsEnabled)
			return;
		if (ptr.evt == whenToInvoke)
		{
			EZInvoker.Invoke(scriptWithMethodToInvoke, methodToInvoke, delay);
			OnValueChanged();
		}
	}
}

public class UIStateToggleBtn : AutoSpriteControlBase
{
	// The named toggle states; a tap steps through them (through two states where fewer are named).
	public TextureAnim[] states = new TextureAnim[0];
	public int defaultState;
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	public float delay;
	protected int m_curStateIndex = -1;

	public int StateNum
	{
		get { return m_curStateIndex >= 0 ? m_curStateIndex : defaultState; }
	}

	public string StateName
	{
		get
		{
			int index = StateNum;
			if (states != null && index >= 0 && index < states.Length && states[index] != null)
				return states[index].name;
			return "";
		}
	}

	public void SetToggleState(int s)
	{
		SetToggleState(s, false);
	}

	public void SetToggleState(int s, bool suppressTransition)
	{
		bool changed = s != StateNum;
		m_curStateIndex = s;
		if (changed)
			OnValueChanged();
	}

	public void ToggleState()
	{
		int count = (states != null && states.Length > 1) ? states.Length : 2;
		SetToggleState((StateNum + 1) % count);
	}

	public override void OnInput(POINTER_INFO ptr)
	{
		if (!AcceptsInput)
			return;
		if (ptr.evt == whenToInvoke)
		{
			ToggleState();
			EZInvoker.Invoke(scriptWithMethodToInvoke, methodToInvoke, delay);
		}
	}
}

public class UIRadioBtn : AutoSpriteControlBase
{
	public int radioGroup;
	public bool useParentForGrouping = true;
	public bool defaultValue;
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	public POINTER_INFO.INPUT_EVENT whenToInvoke = POINTER_INFO.INPUT_EVENT.TAP;
	public float delay;
	protected bool m_value;
	protected bool m_valueSet;

	// Setting true clears the other buttons of the group (same radioGroup, and same parent where useParentForGrouping).
	public bool Value
	{
		get { return m_valueSet ? m_value : defaultValue; }
		set
		{
			bool changed = value != Value;
			m_value = value;
			m_valueSet = true;
			if (value)
				ClearOthersInGroup();
			if (changed)
				OnValueChanged();
		}
	}

	public override void OnInput(POINTER_INFO ptr)
	{
		if (!AcceptsInput)
			return;
		if (ptr.evt == whenToInvoke)
		{
			Value = true;
			EZInvoker.Invoke(scriptWithMethodToInvoke, methodToInvoke, delay);
		}
	}

	private void ClearOthersInGroup()
	{
		Object[] all = FindObjectsOfType(typeof(UIRadioBtn));
		foreach (Object obj in all)
		{
			UIRadioBtn other = obj as UIRadioBtn;
			if (other == null || other == this || other.radioGroup != radioGroup)
				continue;
			if (useParentForGrouping && other.transform.parent != transform.parent)
				continue;
			if (other.Value)
				other.Value = false;
		}
	}
}

public class UISlider : AutoSpriteControlBase
{
	public float defaultValue;
	public MonoBehaviour scriptWithMethodToInvoke;
	public string methodToInvoke = "";
	protected float m_value;
	protected bool m_valueSet;

	// Clamped to 0..1 as EZ GUI does; a change calls the value-changed delegates and methodToInvoke.
	public float Value
	{
		get { return m_valueSet ? m_value : Clamp01(defaultValue); }
		set
		{
			float newValue = Clamp01(value);
			bool changed = newValue != Value;
			m_value = newValue;
			m_valueSet = true;
			if (changed)
			{
				OnValueChanged();
				EZInvoker.Invoke(scriptWithMethodToInvoke, methodToInvoke, 0f);
			}
		}
	}

	private static float Clamp01(float _value)
	{
		return _value < 0f ? 0f : (_value > 1f ? 1f : _value);
	}
}

public class UITextField : AutoSpriteControlBase
{
	public int maxLength;

	public override string Text
	{
		get { return base.Text; }
		set
		{
			string newText = value ?? "";
			if (maxLength > 0 && newText.Length > maxLength)
				newText = newText.Substring(0, maxLength);
			bool changed = newText != base.Text;
			base.Text = newText;
			if (changed)
				OnValueChanged();
		}
	}

	public string Content
	{
		get { return Text; }
	}
}
