using System;
using System.Collections.Generic;
using UnityEngine;

public static class GameObjectUtils
{
	// Orders objects by name.
	public class CompareByName : IComparer<UnityEngine.Object>
	{
		public int Compare(UnityEngine.Object _lhs, UnityEngine.Object _rhs)
		{
			return string.CompareOrdinal(_lhs.name, _rhs.name);
		}
	}

	// Orders objects by their world position (x, then y, then z), then by name, so that
	// the order does not depend on the order the scene was traversed in.
	public class CompareByPosition : IComparer<UnityEngine.Object>
	{
		public int Compare(UnityEngine.Object _lhs, UnityEngine.Object _rhs)
		{
			Vector3 lhs = PositionOf(_lhs);
			Vector3 rhs = PositionOf(_rhs);

			int result = lhs.x.CompareTo(rhs.x);
			if (result == 0)
			{
				result = lhs.y.CompareTo(rhs.y);
			}
			if (result == 0)
			{
				result = lhs.z.CompareTo(rhs.z);
			}
			if (result == 0)
			{
				result = string.CompareOrdinal(_lhs.name, _rhs.name);
			}
			return result;
		}

		private static Vector3 PositionOf(UnityEngine.Object _object)
		{
			Component component = _object as Component;
			if (component != null)
			{
				return component.transform.position;
			}

			GameObject gameObject = _object as GameObject;
			if (gameObject != null)
			{
				return gameObject.transform.position;
			}

			return Vector3.zero;
		}
	}

	// The T on the first active object with the tag, or null.
	public static T FindComponentWithTag<T>(string _tag) where T : class
	{
		GameObject[] objects = GameObject.FindGameObjectsWithTag(_tag);
		for (int i = 0; i < objects.Length; ++i)
		{
			T component = objects[i].GetComponent(typeof(T)) as T;
			if (component != null)
			{
				return component;
			}
		}
		return null;
	}

	// The first T on the object or its children, inactive ones included.
	public static T GetComponentInChildren<T>(GameObject _gameObject) where T : class
	{
		Component[] components = _gameObject.GetComponentsInChildren(typeof(T), true);
		return (components.Length > 0) ? components[0] as T : null;
	}

	// Every T on the object and its children, inactive ones included.
	public static T[] GetComponentsInChildren<T>(GameObject _gameObject) where T : class
	{
		Component[] components = _gameObject.GetComponentsInChildren(typeof(T), true);
		T[] result = new T[components.Length];
		for (int i = 0; i < components.Length; ++i)
		{
			result[i] = components[i] as T;
		}
		return result;
	}

	public static void DestroyAllChildren(GameObject _gameObject)
	{
		Transform transform = _gameObject.transform;
		for (int i = transform.childCount - 1; i >= 0; --i)
		{
			UnityEngine.Object.Destroy(transform.GetChild(i).gameObject);
		}
	}
}
