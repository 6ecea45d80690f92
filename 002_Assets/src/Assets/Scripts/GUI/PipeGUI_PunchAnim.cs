using System.Collections;
using UnityEngine;

// Punches the scale of a control when it is pressed. Left disabled in the prefabs and enabled once a screen is
// ready (so that setting up the screen's controls does not punch them); it hooks the control when first enabled.
public class PipeGUI_PunchAnim : MonoBehaviour
{
	public Transform				m_scale;
	public float					m_magnitude = 0.1f;
	public float					m_duration = 0.4f;
	
	private Vector3					m_baseScale;
	
	//
	// static functions
	//
	
	public static void EnableInChildren(GameObject _gameObject)
	{
		PipeGUI_PunchAnim[] anims = GameObjectUtils.GetComponentsInChildren<PipeGUI_PunchAnim>(_gameObject);
		foreach(PipeGUI_PunchAnim a in anims)
		{
			a.enabled = true;
		}
	}
	
	//
	// MonoBehaviour functions
	//
	
	void Awake()
	{
		if(m_scale == null)
		{
			m_scale = transform;
		}
		m_baseScale = m_scale.localScale;
	}
	
	void Start()
	{
		ControlBase control = GetComponent<ControlBase>();
		if(control != null)
		{
			control.AddValueChangedDelegate(OnValueChanged);
		}
		
		AutoSpriteControlBase spriteControl = GetComponent<AutoSpriteControlBase>();
		if(spriteControl != null)
		{
			spriteControl.AddValueChangedDelegate(OnValueChanged);
		}
	}
	
	void OnDisable()
	{
		StopAllCoroutines();
		m_scale.localScale = m_baseScale;
	}
	
	//
	// Private functions events
	//
	
	void OnValueChanged(IUIObject _obj)
	{
		if(enabled && gameObject.active)
		{
			StopAllCoroutines();
			StartCoroutine(Punch());
		}
	}
	
	IEnumerator Punch()
	{
		float startTime = Time.realtimeSinceStartup;
		float elapsed = 0.0f;
		while(elapsed < m_duration)
		{
			float val = EZAnimation.punch(m_magnitude, elapsed / m_duration);
			m_scale.localScale = m_baseScale * (1.0f + val);
			yield return null;
			elapsed = Time.realtimeSinceStartup - startTime;
		}
		m_scale.localScale = m_baseScale;
	}
}
