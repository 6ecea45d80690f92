// Stand-in for EZ GUI (AnBSoft): input info, the control interfaces and delegates shared by the controls.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine;

public struct POINTER_INFO
{
	public enum INPUT_EVENT
	{
		NO_CHANGE,
		PRESS,
		RELEASE,
		TAP,
		MOVE,
		DRAG,
		RELEASE_OFF
	}

	public INPUT_EVENT evt;
}

public delegate void EZValueChangedDelegate(IUIObject obj);

public interface IUIObject
{
	bool controlIsEnabled { get; set; }
	GameObject gameObject { get; }
	Transform transform { get; }
	void OnInput(POINTER_INFO ptr);
}

public interface IUIContainer : IUIObject
{
}

public interface IUIListObject : IUIObject
{
	int Index { get; set; }
	void SetList(UIScrollList list);
}

// Calls a control's scriptWithMethodToInvoke.methodToInvoke as EZ GUI does (by name, any access, no argument).
internal static class EZInvoker
{
	public static void Invoke(MonoBehaviour _script, string _method, float _delay)
	{
		if (_script == null || string.IsNullOrEmpty(_method))
			return;
		if (_delay > 0f)
		{
			_script.Invoke(_method, _delay);
			return;
		}
		for (Type type = _script.GetType(); type != null; type = type.BaseType)
		{
			MethodInfo method = type.GetMethod(_method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			if (method != null)
			{
				try
				{
					method.Invoke(_script, null);
				}
				catch (TargetInvocationException e)
				{
					ExceptionDispatchInfo.Capture(e.InnerException).Throw();
				}
				return;
			}
		}
		Debug.LogWarning("EZ GUI: no method " + _method + " on " + _script.GetType().Name);
	}
}
