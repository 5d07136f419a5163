// Stand-in for Unity's GameObject (engine not rebuilt): active state, layer, tag, components,
// Find by path/name, and SendMessage/SendMessageUpwards/BroadcastMessage by reflection.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityStandIn;

namespace UnityEngine
{
	public sealed class GameObject : Object
	{
		internal List<Component> comps = new List<Component>();
		internal bool _active = true, isAsset, keep;
		readonly Transform _t;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name, params Type[] components) : this(name, false)
		{
			Engine.roots.Add(this);
			foreach (var t in components) AddComponent(t);
		}
		internal GameObject(string name, bool asset)
		{
			_name = name;
			isAsset = asset;
			_t = new Transform();
			_t.go = this;
			comps.Add(_t);
		}

		public Transform transform { get { return _t; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any int is taken as the layer in this stub, while Unity refuses a value outside 0 to 31
		/// with an error.
		/// </summary>
		public int layer { get; set; }

		public bool activeSelf { get { return _active; } }
		// Chain of activeSelf flags, also meaningful on a prefab asset.
		internal bool activeChain { get { return _active && (_t._parent == null || _t._parent.go.activeChain); } }
		public bool activeInHierarchy { get { return !isAsset && !destroyed && activeChain; } }
		public void SetActive(bool value)
		{
			if (_active == value) return;
			bool was = activeInHierarchy;
			_active = value;
			Engine.ActiveChanged(this, was);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type type)
		{
			if (type == typeof(Transform)) return _t;
			foreach (RequireComponent r in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(r.type) == null) AddComponent(r.type);
			var c = Engine.Create(type);
			c.go = this;
			comps.Add(c);
			if (!isAsset) Engine.Activate(c);
			return c;
		}

		static bool Is(Component c, Type t) { return !c.destroyed && t.IsInstanceOfType(c); }
		public Component GetComponent(Type type) { return comps.FirstOrDefault(c => Is(c, type)); }
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public T[] GetComponents<T>() { return comps.Where(c => Is(c, typeof(T))).Cast<T>().ToArray(); }

		internal IEnumerable<GameObject> Tree(bool includeInactive)
		{
			if (!includeInactive && !activeChain) yield break;
			yield return this;
			foreach (var k in _t.kids.ToArray())
				foreach (var g in k.go.Tree(includeInactive)) yield return g;
		}
		IEnumerable<Component> InChildren(Type t, bool inactive) { return Tree(inactive).SelectMany(g => g.comps.Where(c => Is(c, t)).ToArray()); }
		IEnumerable<Component> InParent(Type t)
		{
			for (var x = _t; x != null; x = x._parent)
				if (x.go.activeChain)
					foreach (var c in x.go.comps.Where(c => Is(c, t)).ToArray()) yield return c;
		}
		public Component GetComponentInChildren(Type type, bool includeInactive = false) { return InChildren(type, includeInactive).FirstOrDefault(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }
		public T[] GetComponentsInChildren<T>(bool includeInactive = false) { return InChildren(typeof(T), includeInactive).Cast<T>().ToArray(); }
		public Component GetComponentInParent(Type type) { return InParent(type).FirstOrDefault(); }
		public T GetComponentInParent<T>() { return (T)(object)GetComponentInParent(typeof(T)); }

		// Unity 4 shortcuts.
		public Collider collider { get { return GetComponent<Collider>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Animation animation { get { return GetComponent<Animation>(); } }
		public Camera camera { get { return GetComponent<Camera>(); } }
		public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

		public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Messages.Send(new[] { this }, methodName, value, options); }
		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessageUpwards(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
		{
			var list = new List<GameObject>();
			for (var x = _t; x != null; x = x._parent) list.Add(x.go);
			Messages.Send(list, methodName, value, options);
		}
		public void BroadcastMessage(string methodName, object parameter = null, SendMessageOptions options = SendMessageOptions.RequireReceiver) { Messages.Send(Tree(false).ToList(), methodName, parameter, options); }

		// "/a/b" starts at a root; "a/b" starts at any object named a; "a" is any active object named a.
		public static GameObject Find(string name)
		{
			var parts = name.Split('/');
			IEnumerable<GameObject> starts = name.StartsWith("/") ? Engine.roots.Where(g => g._name == parts[1]) : Engine.AllObjects().Where(g => g._name == parts[0]);
			int first = name.StartsWith("/") ? 2 : 1;
			foreach (var s in starts)
			{
				var t = s.transform;
				for (int i = first; i < parts.Length && t != null; i++) t = t.Find(parts[i]);
				if (t != null && t.go.activeInHierarchy) return t.go;
			}
			return null;
		}
	}
}
