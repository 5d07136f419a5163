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
		static Dictionary<string, int> _prefs;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.xml"); } }

		internal static void Unload() { _prefs = null; }

		static Dictionary<string, int> Prefs
		{
			get
			{
				if (_prefs != null) return _prefs;
				_prefs = new Dictionary<string, int>();
				if (File.Exists(FilePath))
					foreach (var e in XDocument.Load(FilePath).Root.Elements())
						_prefs[(string)e.Attribute("key")] = int.Parse(e.Value, CultureInfo.InvariantCulture);
				return _prefs;
			}
		}

		public static void Save()
		{
			new XDocument(new XElement("prefs", Prefs.Select(p => new XElement("int",
				new XAttribute("key", p.Key), p.Value.ToString(CultureInfo.InvariantCulture))))).Save(FilePath);
		}

		/// <summary>
		/// Each SetInt writes the file at once in this stub, while Unity keeps changes in memory
		/// until Save or quitting.
		/// </summary>
		public static void SetInt(string key, int value) { Prefs[key] = value; Save(); }
		public static int GetInt(string key, int defaultValue = 0) { int v; return Prefs.TryGetValue(key, out v) ? v : defaultValue; }
	}
}
