// Stand-in for Unity's Resources and TextAsset (engine not rebuilt). Loads from the folder
// UnityStandIn.Engine.resourcesPath: "<path>.prefab" is a view (see StandIn.Prefabs.cs), text
// files give a TextAsset, any other file at "<path>.<ext>" is blank art of the asked type.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityStandIn;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] _bytes = new byte[0];
		public string text { get { return Encoding.UTF8.GetString(_bytes).TrimStart('\uFEFF'); } }
	}

	public static class Resources
	{
		internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static readonly string[] textExts = { ".txt", ".xml", ".bytes", ".json", ".csv", ".html", ".htm", ".yaml" };
		static readonly Dictionary<string, string> artTypes = new Dictionary<string, string>
		{
			{ ".png", "Texture2D" }, { ".jpg", "Texture2D" }, { ".jpeg", "Texture2D" }, { ".tga", "Texture2D" }, { ".psd", "Texture2D" },
			{ ".mat", "Material" }, { ".shader", "Shader" }, { ".wav", "AudioClip" }, { ".mp3", "AudioClip" }, { ".ogg", "AudioClip" },
		};

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type systemTypeInstance)
		{
			var type = systemTypeInstance ?? typeof(Object);
			var key = path + "|" + type.FullName;
			Object o;
			if (cache.TryGetValue(key, out o) && o) return o;
			var full = Path.Combine(Engine.resourcesPath, path.Replace('/', Path.DirectorySeparatorChar));
			var dir = Path.GetDirectoryName(full);
			if (!Directory.Exists(dir)) return null;
			var name = Path.GetFileName(full);
			var files = Directory.GetFiles(dir, name + ".*").Where(f => Path.GetFileNameWithoutExtension(f) == name).OrderBy(f => f, StringComparer.Ordinal);
			foreach (var f in files)
			{
				o = FromFile(f, name, type);
				if (o != null) return cache[key] = o;
			}
			return null;
		}

		static Object FromFile(string file, string name, Type type)
		{
			var ext = Path.GetExtension(file);
			if (ext == ".prefab")
			{
				if (type != typeof(Object) && type != typeof(GameObject) && !typeof(Component).IsAssignableFrom(type)) return null;
				var key = file + "|prefab";
				Object go;
				if (!cache.TryGetValue(key, out go) || !go) go = cache[key] = Prefabs.Load(file);
				return typeof(Component).IsAssignableFrom(type) ? ((GameObject)go).GetComponent(type) : go;
			}
			if (textExts.Contains(ext))
				return type.IsAssignableFrom(typeof(TextAsset)) ? new TextAsset { _name = name, _bytes = File.ReadAllBytes(file) } : null;
			var t = type;
			string art;
			var mapped = artTypes.TryGetValue(ext, out art) ? typeof(Object).Assembly.GetType("UnityEngine." + art) : null;
			if (mapped != null && type.IsAssignableFrom(mapped)) t = mapped;
			if (t.IsAbstract || !type.IsAssignableFrom(t) || t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t) || t == typeof(TextAsset)) return null;
			var o = (Object)Engine.NewAsset(t);
			o._name = name;
			return o;
		}

		/// <summary>
		/// Frees nothing here, and the cache keeps every loaded asset alive, whereas Unity unloads
		/// assets that nothing references.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }

		// Every object of the type, inactive ones and loaded prefab assets included.
		public static Object[] FindObjectsOfTypeAll(Type type)
		{
			// Only scene objects and what Load has cached are searched, so assets made at run
			// time, such as a new Material, are not found; Unity's FindObjectsOfTypeAll returns
			// every loaded object.
			var assets = cache.Values.Where(o => o).Distinct().SelectMany(o => o is GameObject ? ((GameObject)o).Tree(true).Cast<Object>().Concat(((GameObject)o).Tree(true).SelectMany(g => g.comps)) : new[] { o });
			return Engine.FindAll(type, false).Concat(assets.Where(o => type.IsInstanceOfType(o))).Distinct().ToArray();
		}
	}
}
