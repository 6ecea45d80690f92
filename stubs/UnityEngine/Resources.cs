// Stand-in for the Unity engine (UnityEngine, Unity 4 API): Resources (answers with what the host registered through Engine.RegisterResource).
using System;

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

		public static void UnloadAsset(Object _assetToUnload) { }
		public static AsyncOperation UnloadUnusedAssets() { return AsyncOperation.Done(); }
	}
}
