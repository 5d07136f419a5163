// Part of the Unity stand-in (engine not rebuilt): Instantiate's deep copy. A GameObject (or a
// component's GameObject) is copied with its children and components; serialized fields (public
// or [SerializeField]; every field of the stand-ins' own types) are copied, and references into
// the original hierarchy are pointed at the copy. Other objects (Material, ...) get a field copy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
	internal static class Cloner
	{
		static int _ids = 1 << 24;
		internal static int NewId() { return ++_ids; }
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static Object Instantiate(Object original, Transform parent, bool setPose, Vector3 pos, Quaternion rot)
		{
			if (original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			var src = original as GameObject ?? (original is Component ? ((Component)original).go : null);
			var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
			if (src == null)
			{
				var o = (Object)Engine.NewAsset(original.GetType());
				map[original] = o;
				CopyFields(original, o, map, true, 0);
				o.id = NewId();
				o.destroyed = o.dying = false;
				o.name = original.name + "(Clone)";
				return o;
			}
			var copy = CopyTree(src, map);
			foreach (var kv in new List<KeyValuePair<object, object>>(map))
				if (kv.Key is Component && !(kv.Key is Transform)) CopyFields(kv.Key, kv.Value, map, false, 0);
			copy._name = src._name + "(Clone)";
			var t = copy.transform;
			if (parent != null) { t._parent = parent; parent.kids.Add(t); }
			if (setPose) { t.position = pos; t.rotation = rot; }
			foreach (var g in copy.Tree(true)) g.isAsset = false;
			if (parent == null) Engine.roots.Add(copy);
			if (copy.activeInHierarchy)
				foreach (var g in copy.Tree(false))
					foreach (var c in g.comps.ToArray()) Engine.Activate(c);
			return (Object)map[original];
		}

		static GameObject CopyTree(GameObject src, Dictionary<object, object> map)
		{
			var g = new GameObject(src._name, true) { _active = src._active, layer = src.layer };
			map[src] = g;
			map[src.transform] = g.transform;
			g.transform.lp = src.transform.lp;
			g.transform.lr = src.transform.lr;
			g.transform.ls = src.transform.ls;
			foreach (var c in src.comps)
			{
				if (c is Transform || c.destroyed) continue;
				var n = Engine.Create(c.GetType());
				n.go = g;
				g.comps.Add(n);
				map[c] = n;
				if (c is Behaviour) ((Behaviour)n)._enabled = ((Behaviour)c)._enabled;
			}
			foreach (var k in src.transform.kids)
			{
				var kg = CopyTree(k.go, map);
				kg.transform._parent = g.transform;
				g.transform.kids.Add(kg.transform);
			}
			return g;
		}

		static bool IsStub(Type t) { return t.Assembly == typeof(Object).Assembly; }
		static bool Mine(Type t) { return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || t == typeof(object); }

		// all: every field (a copied asset); otherwise Unity's serialized fields.
		static void CopyFields(object src, object dst, Dictionary<object, object> map, bool all, int depth)
		{
			for (var t = src.GetType(); t != null && !Mine(t); t = t.BaseType)
				foreach (var f in t.GetFields(Flags))
				{
					if ((f.Attributes & FieldAttributes.NotSerialized) != 0 || typeof(Delegate).IsAssignableFrom(f.FieldType)) continue;
					bool any = all || IsStub(t);
					if (!any && (f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), true)))) continue;
					object v;
					if (Copy(f.GetValue(src), f.FieldType, map, any, depth, out v)) f.SetValue(dst, v);
				}
		}

		static bool Copy(object v, Type declared, Dictionary<object, object> map, bool any, int depth, out object result)
		{
			result = v;
			// A null field stays null in the copy, while Unity's serializer gives a field of a
			// [Serializable] class a new instance.
			if (v == null || v is string || v.GetType().IsValueType) return true;
			object mapped;
			if (v is Object) { if (map.TryGetValue(v, out mapped)) result = mapped; return true; }
			if (depth > 7) return false;
			var type = v.GetType();
			if (type.IsArray)
			{
				var a = (Array)v;
				var n = Array.CreateInstance(type.GetElementType(), a.Length);
				for (int i = 0; i < a.Length; i++)
				{
					object e;
					if (!Copy(a.GetValue(i), type.GetElementType(), map, any, depth + 1, out e)) return false;
					n.SetValue(e, i);
				}
				result = n;
				return true;
			}
			if (type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) || (any && v is IDictionary)))
			{
				var n = Activator.CreateInstance(type);
				if (v is IDictionary)
				{
					foreach (DictionaryEntry e in (IDictionary)v)
					{
						object k, x;
						if (!Copy(e.Key, null, map, any, depth + 1, out k) || !Copy(e.Value, null, map, any, depth + 1, out x)) return false;
						((IDictionary)n).Add(k, x);
					}
				}
				else
					foreach (var e in (IList)v)
					{
						object x;
						if (!Copy(e, null, map, any, depth + 1, out x)) return false;
						((IList)n).Add(x);
					}
				result = n;
				return true;
			}
			// The copy keeps the value's own runtime type, while Unity's serializer rebuilds it as
			// the field's declared type and drops a subclass's extra fields.
			if ((type.Attributes & TypeAttributes.Serializable) != 0 && !typeof(Delegate).IsAssignableFrom(type))
			{
				object n;
				try { n = Activator.CreateInstance(type, true); }
				catch (MissingMethodException) { n = RuntimeHelpers.GetUninitializedObject(type); }
				CopyFields(v, n, map, any, depth + 1);
				result = n;
				return true;
			}
			// Not something Unity serializes: a copied asset shares it, a component keeps its own initial value.
			return any;
		}
	}
}
