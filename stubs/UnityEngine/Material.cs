// Stand-in for Unity's Material and Shader (engine not rebuilt): a material holds the values set on it;
// nothing is drawn, so keywords and shader globals go unread and are not kept.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Dictionary<string, object> _props = new Dictionary<string, object>();

		public Shader shader;

		internal Material() { }
		public Material(Shader shader) { this.shader = shader; }
		public Material(Material source)
		{
			name = source.name;
			shader = source.shader;
			_props = new Dictionary<string, object>(source._props);
		}

		T Get<T>(string key, T fallback) { object v; return _props.TryGetValue(key, out v) && v is T ? (T)v : fallback; }
		void Set(string key, object value) { _props[key] = value; }

		public Color color { get { return GetColor("_Color"); } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public Vector2 mainTextureOffset { get { return GetTextureOffset("_MainTex"); } set { SetTextureOffset("_MainTex", value); } }
		public Vector2 mainTextureScale { get { return GetTextureScale("_MainTex"); } set { SetTextureScale("_MainTex", value); } }

		public void SetFloat(string propertyName, float value) { Set(propertyName, value); }
		public void SetColor(string propertyName, Color value) { Set(propertyName, value); }
		// an unset colour reads as white, the usual default of a shader's colour
		public Color GetColor(string propertyName) { return Get(propertyName, Color.white); }
		public void SetVector(string propertyName, Vector4 value) { Set(propertyName, value); }
		public void SetTexture(string propertyName, Texture value) { Set(propertyName, value); }
		public Texture GetTexture(string propertyName) { return Get<Texture>(propertyName, null); }
		public void SetTextureOffset(string propertyName, Vector2 offset) { Set(propertyName + "\0offset", offset); }
		public Vector2 GetTextureOffset(string propertyName) { return Get(propertyName + "\0offset", Vector2.zero); }
		public void SetTextureScale(string propertyName, Vector2 scale) { Set(propertyName + "\0scale", scale); }
		public Vector2 GetTextureScale(string propertyName) { return Get(propertyName + "\0scale", Vector2.one); }

		public void EnableKeyword(string keyword) { }
		public void DisableKeyword(string keyword) { }
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> _byName = new Dictionary<string, Shader>();

		public static int globalMaximumLOD = int.MaxValue;

		internal Shader() { }

		// one shader object per name
		public static Shader Find(string name)
		{
			Shader s;
			if (!_byName.TryGetValue(name, out s) || s == null)
			{
				s = new Shader();
				s.name = name;
				_byName[name] = s;
			}
			return s;
		}

		// shaders are never compiled here, so there is nothing to load ahead of time
		public static void WarmupAllShaders() { }

		public static void SetGlobalFloat(string propertyName, float value) { }
		public static void SetGlobalTexture(string propertyName, Texture value) { }
		public static void EnableKeyword(string keyword) { }
		public static void DisableKeyword(string keyword) { }
	}
}
