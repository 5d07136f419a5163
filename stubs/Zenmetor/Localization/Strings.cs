// Stand-in for the maker's localisation framework (Zenmetor.Localization): a string table per locale,
// read from Resources/Strings/<locale>.xml (<strings><s key=".." [context=".."]>text</s></strings>).
// A key missing from the table is returned as it is (the keys are mostly English text).
using System.Collections.Generic;
using System.Xml;
using UnityEngine;

namespace Zenmetor.Localization
{
	public class Strings
	{
		protected Strings() { }

		static string _locale = "en";
		static Dictionary<string, string> _table;

		public static string Locale
		{
			get { return _locale; }
			set { _locale = string.IsNullOrEmpty(value) ? "en" : value; _table = null; }
		}

		static Dictionary<string, string> Table
		{
			get
			{
				if (_table == null)
				{
					_table = new Dictionary<string, string>();
					TextAsset asset = Resources.Load<TextAsset>("Strings/" + _locale);
					if (asset != null)
					{
						XmlDocument doc = new XmlDocument();
						doc.LoadXml(asset.text);
						foreach (XmlElement s in doc.DocumentElement.SelectNodes("s"))
							_table[Key(s.GetAttribute("context"), s.GetAttribute("key"))] = s.InnerText;
					}
				}
				return _table;
			}
		}

		static string Key(string context, string key)
		{
			return string.IsNullOrEmpty(context) ? key : context + "\u0004" + key;
		}

		public static string GetString(string key)
		{
			if (key == null) return null;
			string text;
			return Table.TryGetValue(key, out text) ? text : key;
		}

		public static string GetStringFormat(string key, params object[] args)
		{
			return string.Format(GetString(key), args);
		}

		// A string with a context: the entry for that context, else the plain entry, else the key.
		public static string GetParticularString(string context, string key)
		{
			string text;
			return Table.TryGetValue(Key(context, key), out text) ? text : GetString(key);
		}
	}
}

// The short name MissionResultPopup uses (Localization.Strings with only `using Zenmetor;`),
// and the string extension "text".Loc() used by the event and level-up screens.
public static class Localization
{
	public class Strings : Zenmetor.Localization.Strings { }

	public static string Loc(this string key)
	{
		return Zenmetor.Localization.Strings.GetString(key);
	}
}
