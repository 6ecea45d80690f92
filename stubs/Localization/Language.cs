// Stand-in for M2H Localization (Language, LanguageCode). A language's table is the TextAsset at Resources path "Languages/<CODE>" (e.g. "Languages/EN"),
// one "key=value" a line: the key is trimmed, the value runs from the first '=' to the end of the line, with \n, \t and \\ as escapes;
// empty lines and lines starting with '#' or "//" are skipped. Get returns the key itself where the table (or the whole table) is missing.
// The chosen language is kept in PlayerPrefs "M2H_lastLanguage"; the default is EN.
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public enum LanguageCode
{
	N,
	AR,
	CS,
	DA,
	DE,
	EL,
	EN,
	ES,
	FI,
	FR,
	HU,
	IT,
	JA,
	KO,
	NL,
	NO,
	PL,
	PT,
	RU,
	SV,
	TR,
	ZH
}

public static class Language
{
	public const string c_resourceFolder = "Languages/";
	private const string c_prefsKey = "M2H_lastLanguage";

	private static LanguageCode s_currentLanguage = LanguageCode.N;
	private static TextAsset s_tableAsset;
	private static Dictionary<string, string> s_table = new Dictionary<string, string>();

	public static LanguageCode CurrentLanguage()
	{
		if (s_currentLanguage == LanguageCode.N)
		{
			LanguageCode saved;
			string code = PlayerPrefs.GetString(c_prefsKey, "");
			s_currentLanguage = (Enum.TryParse(code, true, out saved) && saved != LanguageCode.N) ? saved : LanguageCode.EN;
		}
		return s_currentLanguage;
	}

	public static void SwitchLanguage(LanguageCode code)
	{
		if (code == LanguageCode.N)
			return;
		s_currentLanguage = code;
		s_tableAsset = null;
		s_table.Clear();
		PlayerPrefs.SetString(c_prefsKey, code.ToString());
	}

	public static string Get(string key)
	{
		if (key == null)
			return "";
		UpdateTable();
		string value;
		return s_table.TryGetValue(key, out value) ? value : key;
	}

	// Re-reads the table whenever Resources hands out another asset for the current language (e.g. one registered later by the host).
	private static void UpdateTable()
	{
		TextAsset asset = Resources.Load(c_resourceFolder + CurrentLanguage().ToString()) as TextAsset;
		if (asset == s_tableAsset)
			return;
		s_tableAsset = asset;
		s_table = (asset != null) ? Parse(asset.text) : new Dictionary<string, string>();
	}

	private static Dictionary<string, string> Parse(string _text)
	{
		Dictionary<string, string> table = new Dictionary<string, string>();
		if (string.IsNullOrEmpty(_text))
			return table;
		foreach (string rawLine in _text.Split('\n'))
		{
			string line = rawLine.TrimEnd('\r');
			string trimmed = line.TrimStart();
			if (trimmed.Length == 0 || trimmed.StartsWith("#") || trimmed.StartsWith("//"))
				continue;
			int split = line.IndexOf('=');
			if (split <= 0)
				continue;
			string key = line.Substring(0, split).Trim();
			if (key.Length > 0)
				table[key] = Unescape(line.Substring(split + 1));
		}
		return table;
	}

	private static string Unescape(string _value)
	{
		if (_value.IndexOf('\\') < 0)
			return _value;
		StringBuilder builder = new StringBuilder(_value.Length);
		for (int i = 0; i < _value.Length; ++i)
		{
			char c = _value[i];
			if (c == '\\' && i + 1 < _value.Length)
			{
				char next = _value[++i];
				switch (next)
				{
					case 'n': builder.Append('\n'); break;
					case 't': builder.Append('\t'); break;
					case '\\': builder.Append('\\'); break;
					default: builder.Append('\\').Append(next); break;
				}
			}
			else
			{
				builder.Append(c);
			}
		}
		return builder.ToString();
	}
}
