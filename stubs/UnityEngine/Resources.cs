// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Resources (answers with what the host registered through Engine.RegisterResource).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public sealed class Resources
	{
		public static Object Load(string _path) { return Load(_path, typeof(Object)); }

		public static Object Load(string _path, Type _systemTypeInstance)
		{
			Object asset;
			if (_path != null && Engine.s_resources.TryGetValue(_path, out asset) && Object.IsAlive(asset) && _systemTypeInstance.IsInstanceOfType(asset))
				return asset;
			return null;
		}

		public static T Load<T>(string _path) where T : Object { return (T)Load(_path, typeof(T)); }

		public static Object[] LoadAll(string _path) { return LoadAll(_path, typeof(Object)); }

		public static Object[] LoadAll(string _path, Type _systemTypeInstance)
		{
			string prefix = string.IsNullOrEmpty(_path) ? "" : _path.TrimEnd('/') + "/";
			List<Object> found = new List<Object>();
			foreach (KeyValuePair<string, Object> pair in Engine.s_resources)
				if ((pair.Key == _path || pair.Key.StartsWith(prefix, StringComparison.Ordinal)) && Object.IsAlive(pair.Value) && _systemTypeInstance.IsInstanceOfType(pair.Value))
					found.Add(pair.Value);
			return found.ToArray();
		}

		public static void UnloadAsset(Object _assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { return AsyncOperation.Done(); }
	}
}
