// Stand-in for EZ GUI's animation classes (EZAnimation with Robert Penner's easing equations, FadeSpriteAlpha, AnimateScale, EZTransition): an animation applies its end value at once and calls its delegates; a transition runs for its duration.
using System;
using UnityEngine;

public abstract class EZAnimation
{
	public enum ANIM_MODE
	{
		By,
		To,
		FromTo
	}

	public delegate float Interpolator(float time, float start, float delta, float duration);
	public delegate void CompletionDelegate(EZAnimation anim);

	public ANIM_MODE mode;

	// Runs the animation at once in the given mode: the start delegate, the end value, the end delegate.
	protected static T Run<T>(T _anim, ANIM_MODE _mode, CompletionDelegate _startDel, CompletionDelegate _endDel) where T : EZAnimation
	{
		_anim.mode = _mode;
		if (_startDel != null)
			_startDel(_anim);
		_anim.Apply();
		if (_endDel != null)
			_endDel(_anim);
		return _anim;
	}

	protected abstract void Apply();

	public static float cubicOut(float time, float start, float delta, float duration)
	{
		time = time / duration - 1f;
		return delta * (time * time * time + 1f) + start;
	}

	public static float cubicInOut(float time, float start, float delta, float duration)
	{
		time /= duration * 0.5f;
		if (time < 1f)
			return delta * 0.5f * time * time * time + start;
		time -= 2f;
		return delta * 0.5f * (time * time * time + 2f) + start;
	}

	// A decaying shake: amplitude * 2^(-10 value) * sin(2 pi value / 0.3), zero at value 0 and 1.
	public static float punch(float amplitude, float value)
	{
		if (value <= 0f || value >= 1f)
			return 0f;
		const float c_period = 0.3f;
		return amplitude * (float)(Math.Pow(2.0, -10.0 * value) * Math.Sin(value * 2.0 * Math.PI / c_period));
	}
}

public class FadeSpriteAlpha : EZAnimation
{
	public SpriteRoot sprite;
	public Color end;

	public static FadeSpriteAlpha Do(SpriteRoot sprite, ANIM_MODE mode, Color dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Run(new FadeSpriteAlpha { sprite = sprite, end = dest }, mode, startDel, del);
	}

	protected override void Apply()
	{
		if (sprite == null)
			return;
		Color color = sprite.Color;
		color.a = (mode == ANIM_MODE.By) ? color.a + end.a : end.a;
		sprite.SetColor(color);
	}
}

public class AnimateScale : EZAnimation
{
	public GameObject subject;
	public Vector3 start;
	public Vector3 end;

	public static AnimateScale Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		Vector3 begin = (sub != null) ? sub.transform.localScale : dest;
		return Do(sub, mode, begin, dest, interp, dur, delay, startDel, del);
	}

	public static AnimateScale Do(GameObject sub, ANIM_MODE mode, Vector3 begin, Vector3 dest, Interpolator interp, float dur, float delay = 0f, CompletionDelegate startDel = null, CompletionDelegate del = null)
	{
		return Run(new AnimateScale { subject = sub, start = begin, end = dest }, mode, startDel, del);
	}

	protected override void Apply()
	{
		if (subject == null)
			return;
		Vector3 scale = end;
		if (mode == ANIM_MODE.By)
			scale = new Vector3(start.x * end.x, start.y * end.y, start.z * end.z);
		subject.transform.localScale = scale;
	}
}

public class EZTransition
{
	public string name = "";
	// Stand-in only: how long the transition runs once started (0: it finishes at once).
	public float duration;
	protected GameObject m_mainSubject;
	protected bool m_running;
	protected float m_endTime;

	public EZTransition()
	{
	}

	public EZTransition(string _name)
	{
		name = _name;
	}

	public GameObject MainSubject
	{
		get { return m_mainSubject; }
		set { m_mainSubject = value; }
	}

	public void Start()
	{
		m_running = duration > 0f;
		m_endTime = Time.time + duration;
	}

	public bool IsRunning()
	{
		if (m_running && Time.time >= m_endTime)
			m_running = false;
		return m_running;
	}

	public void StopSafe()
	{
		m_running = false;
	}
}
