// Stand-in for Unity's PlayerPrefs (engine not rebuilt): kept in PlayerPrefs.xml under
// Application.persistentDataPath, written on every change.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> _prefs;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.xml"); } }

		internal static void Unload() { _prefs = null; }

		static Dictionary<string, object> Prefs
		{
			get
			{
				if (_prefs != null) return _prefs;
				_prefs = new Dictionary<string, object>();
				if (File.Exists(FilePath))
					foreach (var e in XDocument.Load(FilePath).Root.Elements())
					{
						string k = (string)e.Attribute("key"), v = e.Value;
						_prefs[k] = e.Name == "int" ? int.Parse(v, CultureInfo.InvariantCulture) : e.Name == "float" ? (object)float.Parse(v, CultureInfo.InvariantCulture) : v;
					}
				return _prefs;
			}
		}

		public static void Save()
		{
			new XDocument(new XElement("prefs", Prefs.Select(p => new XElement(p.Value is int ? "int" : p.Value is float ? "float" : "string",
				new XAttribute("key", p.Key), System.Convert.ToString(p.Value, CultureInfo.InvariantCulture))))).Save(FilePath);
		}
		static void Set(string key, object value) { Prefs[key] = value; Save(); }
		static T Get<T>(string key, T defaultValue) { object v; return Prefs.TryGetValue(key, out v) && v is T ? (T)v : defaultValue; }

		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key, int defaultValue = 0) { return Get(key, defaultValue); }
		public static float GetFloat(string key, float defaultValue = 0f) { return Get(key, defaultValue); }
		public static string GetString(string key, string defaultValue = "") { return Get(key, defaultValue); }
		public static bool HasKey(string key) { return Prefs.ContainsKey(key); }
		public static void DeleteKey(string key) { if (Prefs.Remove(key)) Save(); }
		public static void DeleteAll() { Prefs.Clear(); Save(); }
	}
}
