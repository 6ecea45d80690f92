using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine stand-in is one static world: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Base of every test that drives the game: a fresh engine (scene, time, input, persistentDataPath) before and after,
// and the static fields of the game and its plugins as they were before the first test (a new launch of the game).
public abstract class GameTest : IDisposable
{
	static List<KeyValuePair<FieldInfo, object>> s_statics;

	protected GameTest()
	{
		Engine.Reset();
		RestoreStatics();
	}

	public virtual void Dispose()
	{
		Engine.ThrowExceptions = false;
		Engine.Reset();
	}

	// A new launch of the game on the same data folder (one the test has set: Engine.Reset deletes its own temporary one):
	// a fresh engine and the static fields as at launch.
	protected static void Relaunch()
	{
		string dataPath = Engine.PersistentDataPath;
		Engine.Reset();
		RestoreStatics();
		Engine.PersistentDataPath = dataPath;
	}

	static void RestoreStatics()
	{
		if (s_statics == null)
		{
			s_statics = new List<KeyValuePair<FieldInfo, object>>();
			foreach (Assembly assembly in new[] { typeof(GameManager).Assembly, typeof(UIManager).Assembly })
				foreach (Type type in assembly.GetTypes())
					if (!type.ContainsGenericParameters && !type.Name.StartsWith("<"))
						foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
							if (!field.IsLiteral && !field.Name.StartsWith("<"))
								s_statics.Add(new KeyValuePair<FieldInfo, object>(field, CopyOf(field.GetValue(null))));
			return;
		}
		foreach (KeyValuePair<FieldInfo, object> item in s_statics)
		{
			if (!item.Key.IsInitOnly)
				item.Key.SetValue(null, CopyOf(item.Value));
			else if (item.Value is IList && !(item.Value is Array))
			{
				IList list = (IList)item.Key.GetValue(null);
				list.Clear();
				foreach (object value in (IList)item.Value)
					list.Add(value);
			}
			else if (item.Value is IDictionary)
			{
				IDictionary map = (IDictionary)item.Key.GetValue(null);
				map.Clear();
				foreach (DictionaryEntry entry in (IDictionary)item.Value)
					map.Add(entry.Key, entry.Value);
			}
		}
	}

	// Collections are copied, so that what a test adds to them is gone for the next one.
	static object CopyOf(object _value)
	{
		if (_value is Array)
			return ((Array)_value).Clone();
		if ((_value is IList || _value is IDictionary) && _value.GetType().GetConstructor(Type.EmptyTypes) != null)
		{
			object copy = Activator.CreateInstance(_value.GetType());
			if (_value is IList)
				foreach (object value in (IList)_value)
					((IList)copy).Add(value);
			else
				foreach (DictionaryEntry entry in (IDictionary)_value)
					((IDictionary)copy).Add(entry.Key, entry.Value);
			return copy;
		}
		return _value;
	}
}
