// Stand-in for the Unity engine (UnityEngine, Unity 4 API): PlayerPrefs, kept in "playerprefs.txt" under Application.persistentDataPath.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace UnityEngine
{
	public sealed class PlayerPrefs
	{
		const string c_fileName = "playerprefs.txt";

		static readonly Dictionary<string, object> s_values = new Dictionary<string, object>();
		static string s_loadedFrom;

		static string FilePath { get { return Path.Combine(Engine.PersistentDataPath, c_fileName); } }

		internal static void Reload()
		{
			s_values.Clear();
			s_loadedFrom = null;
		}

		// Loaded on first use, and again whenever persistentDataPath has changed since.
		static Dictionary<string, object> Values
		{
			get
			{
				string path = FilePath;
				if (s_loadedFrom == path)
					return s_values;
				s_values.Clear();
				s_loadedFrom = path;
				if (File.Exists(path))
				{
					foreach (string line in File.ReadAllLines(path, Encoding.UTF8))
					{
						string[] parts = line.Split('\t');
						if (parts.Length != 3)
							continue;
						string key = Unescape(parts[1]), value = Unescape(parts[2]);
						if (parts[0] == "i")
							s_values[key] = int.Parse(value, CultureInfo.InvariantCulture);
						else if (parts[0] == "f")
							s_values[key] = float.Parse(value, CultureInfo.InvariantCulture);
						else
							s_values[key] = value;
					}
				}
				return s_values;
			}
		}

		public static void Save()
		{
			StringBuilder sb = new StringBuilder();
			foreach (KeyValuePair<string, object> pair in Values)
			{
				string type = pair.Value is int ? "i" : pair.Value is float ? "f" : "s";
				string value = pair.Value is float ? ((float)pair.Value).ToString("R", CultureInfo.InvariantCulture) : Convert.ToString(pair.Value, CultureInfo.InvariantCulture);
				sb.Append(type).Append('\t').Append(Escape(pair.Key)).Append('\t').Append(Escape(value)).Append('\n');
			}
			File.WriteAllText(FilePath, sb.ToString(), new UTF8Encoding(false));
		}

		static string Escape(string _s) { return _s.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\n", "\\n").Replace("\r", "\\r"); }

		static string Unescape(string _s)
		{
			StringBuilder sb = new StringBuilder(_s.Length);
			for (int i = 0; i < _s.Length; ++i)
			{
				char c = _s[i];
				if (c == '\\' && i + 1 < _s.Length)
				{
					char n = _s[++i];
					sb.Append(n == 't' ? '\t' : n == 'n' ? '\n' : n == 'r' ? '\r' : n);
				}
				else
					sb.Append(c);
			}
			return sb.ToString();
		}

		public static void SetInt(string _key, int _value) { Values[_key] = _value; }
		public static void SetFloat(string _key, float _value) { Values[_key] = _value; }
		public static void SetString(string _key, string _value) { Values[_key] = _value ?? ""; }

		public static int GetInt(string _key) { return GetInt(_key, 0); }
		public static int GetInt(string _key, int _defaultValue) { object v; return Values.TryGetValue(_key, out v) && v is int ? (int)v : _defaultValue; }
		public static float GetFloat(string _key) { return GetFloat(_key, 0f); }
		public static float GetFloat(string _key, float _defaultValue) { object v; return Values.TryGetValue(_key, out v) && v is float ? (float)v : _defaultValue; }
		public static string GetString(string _key) { return GetString(_key, ""); }
		public static string GetString(string _key, string _defaultValue) { object v; return Values.TryGetValue(_key, out v) && v is string ? (string)v : _defaultValue; }

		public static bool HasKey(string _key) { return Values.ContainsKey(_key); }
	}
}
