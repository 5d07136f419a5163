// Part of the Unity stand-in (engine not rebuilt): reads a view (prefab) from XML.
//   <GameObject name="Root" [active="false"] [layer="5"] [position|localPosition|localScale|localEulerAngles="x,y,z"]>
//     <SomeComponent field="value" .../>     a component, by type name (global namespace, then UnityEngine, then any)
//     <GameObject name="Child"> ... </GameObject>
//   </GameObject>
// Values: numbers, bools, enums (A|B for flags), strings; structs from comma parts ("r,g,b,a",
// "x,y,z"); arrays/List<> as comma lists (';' separates items if present, and always for struct
// items); "@Child/Path" an object/component/transform of this prefab ("@." is the root; the field's
// type picks the component); "res:Path" a Resources.Load; "null" for no object.
// A child element of a component element named after a field fills it: a class/struct field
// from the element's attributes, an array/List<> field with one item per inner element.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
	internal static class Prefabs
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<string, Type> types = new Dictionary<string, Type>();
		static readonly string[] poseAttrs = { "position", "localPosition", "localScale", "localEulerAngles" };

		public static GameObject Load(string file)
		{
			var fixups = new List<Action<GameObject>>();
			GameObject root;
			try
			{
				root = Build(XDocument.Load(file).Root, null, fixups);
				foreach (var f in fixups) f(root);
			}
			catch (Exception e) { throw new FormatException("Prefab " + file + ": " + e.Message, e); }
			return root;
		}

		static GameObject Build(XElement e, Transform parent, List<Action<GameObject>> fixups)
		{
			if (e.Name.LocalName != "GameObject") throw new FormatException("expected <GameObject>, found <" + e.Name + ">");
			var go = new GameObject((string)e.Attribute("name") ?? "GameObject", true);
			if (parent != null) { go.transform._parent = parent; parent.kids.Add(go.transform); }
			foreach (var a in e.Attributes())
			{
				var n = a.Name.LocalName;
				if (n == "name") continue;
				else if (n == "active") go._active = bool.Parse(a.Value);
				else if (n == "layer") go.layer = int.Parse(a.Value, CultureInfo.InvariantCulture);
				else if (poseAttrs.Contains(n)) Assign(go.transform, n, a.Value, fixups);
				else throw new FormatException("unknown GameObject attribute " + n);
			}
			foreach (var c in e.Elements())
			{
				if (c.Name.LocalName == "GameObject") { Build(c, go.transform, fixups); continue; }
				var type = FindType(c.Name.LocalName);
				Fill(go.AddComponent(type), c, fixups);
			}
			return go;
		}

		static Type FindType(string name)
		{
			Type t;
			if (types.TryGetValue(name, out t)) return t;
			var asms = AppDomain.CurrentDomain.GetAssemblies();
			t = asms.Select(a => a.GetType(name)).FirstOrDefault(x => x != null)
				?? asms.Select(a => a.GetType("UnityEngine." + name)).FirstOrDefault(x => x != null)
				?? asms.SelectMany(a => { try { return a.GetTypes(); } catch (ReflectionTypeLoadException r) { return r.Types.Where(x => x != null).ToArray(); } })
					.FirstOrDefault(x => x.Name == name && typeof(Component).IsAssignableFrom(x));
			if (t == null || !typeof(Component).IsAssignableFrom(t)) throw new FormatException("no component type " + name);
			return types[name] = t;
		}

		// Sets attributes and field elements on a component or a nested serialized object.
		static void Fill(object target, XElement e, List<Action<GameObject>> fixups)
		{
			foreach (var a in e.Attributes()) Assign(target, a.Name.LocalName, a.Value, fixups);
			foreach (var c in e.Elements())
			{
				var m = Member(target.GetType(), c.Name.LocalName);
				var ft = MemberType(m);
				var item = ItemType(ft);
				object v;
				if (item != null)
				{
					var items = c.Elements().Select(x => { var o = New(item); Fill(o, x, fixups); return o; }).ToList();
					v = MakeList(ft, item, items);
				}
				else
				{
					v = Get(m, target) ?? New(ft);
					Fill(v, c, fixups);
				}
				Set(m, target, v);
			}
		}

		static object New(Type t) { return t == typeof(string) ? "" : Activator.CreateInstance(t, true); }

		static MemberInfo Member(Type type, string name)
		{
			for (var t = type; t != null; t = t.BaseType)
			{
				var f = t.GetField(name, Flags);
				if (f != null && !f.IsPublic && !f.IsDefined(typeof(SerializeField), true) && t.Assembly != typeof(Object).Assembly)
					throw new FormatException(type.Name + "." + name + " is not serialized (Instantiate would not copy it)");
				if (f != null) return f;
				var p = t.GetProperty(name, Flags);
				if (p != null && p.CanWrite) return p;
			}
			throw new FormatException(type.Name + " has no field or property " + name);
		}
		static Type MemberType(MemberInfo m) { return m is FieldInfo ? ((FieldInfo)m).FieldType : ((PropertyInfo)m).PropertyType; }
		static object Get(MemberInfo m, object o) { return m is FieldInfo ? ((FieldInfo)m).GetValue(o) : ((PropertyInfo)m).CanRead ? ((PropertyInfo)m).GetValue(o) : null; }
		static void Set(MemberInfo m, object o, object v) { if (m is FieldInfo) ((FieldInfo)m).SetValue(o, v); else ((PropertyInfo)m).SetValue(o, v); }

		static Type ItemType(Type t)
		{
			if (t.IsArray) return t.GetElementType();
			if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return t.GetGenericArguments()[0];
			return null;
		}
		static object MakeList(Type t, Type item, IList<object> items)
		{
			if (t.IsArray) { var a = Array.CreateInstance(item, items.Count); for (int i = 0; i < items.Count; i++) a.SetValue(items[i], i); return a; }
			var l = (IList)Activator.CreateInstance(t);
			foreach (var x in items) l.Add(x);
			return l;
		}

		static void Assign(object target, string name, string text, List<Action<GameObject>> fixups)
		{
			if (name == "enabled" && target is Behaviour) { ((Behaviour)target)._enabled = bool.Parse(text); return; }
			var m = Member(target.GetType(), name);
			var t = MemberType(m);
			var item = ItemType(t);
			if (item == null) { Set(m, target, Value(text, t, v => Set(m, target, v), fixups)); return; }
			var parts = text.Length == 0 ? new string[0]
				: text.Contains(';') || (item.IsValueType && !item.IsPrimitive && !item.IsEnum) ? text.Split(';') : text.Split(',');
			var list = MakeList(t, item, parts.Select(p => (object)null).ToList());
			var il = (IList)list;
			for (int i = 0; i < parts.Length; i++)
			{
				int k = i;
				il[k] = Value(parts[k].Trim(), item, v => il[k] = v, fixups);
			}
			Set(m, target, list);
		}

		// Converts one value; references inside the prefab are set later by `later`.
		static object Value(string s, Type t, Action<object> later, List<Action<GameObject>> fixups)
		{
			var inv = CultureInfo.InvariantCulture;
			if (t == typeof(string)) return s;
			if (typeof(Object).IsAssignableFrom(t) || t.IsInterface)
			{
				if (s == "null" || s.Length == 0) return null;
				if (s.StartsWith("res:")) return Resources.Load(s.Substring(4), t.IsInterface ? typeof(Object) : t);
				if (!s.StartsWith("@")) throw new FormatException("object value must be @path, res:path or null: " + s);
				fixups.Add(root => later(Resolve(root, s.Substring(1), t)));
				return null;
			}
			if (t == typeof(bool)) return bool.Parse(s);
			if (t.IsEnum) return Enum.Parse(t, s.Replace('|', ','), true);
			if (t.IsPrimitive || t == typeof(decimal)) return Convert.ChangeType(double.Parse(s, inv), t, inv);
			var parts = s.Split(',');
			foreach (var c in t.GetConstructors())
			{
				var ps = c.GetParameters();
				if (ps.Length == parts.Length && ps.All(p => p.ParameterType.IsPrimitive))
					return c.Invoke(ps.Select((p, i) => Convert.ChangeType(double.Parse(parts[i], inv), p.ParameterType, inv)).ToArray());
			}
			var op = t.GetMethods(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(x => x.Name == "op_Implicit" && x.ReturnType == t && x.GetParameters()[0].ParameterType == typeof(int));
			if (op != null && parts.Length == 1) return op.Invoke(null, new object[] { int.Parse(s, inv) });
			throw new FormatException("cannot read '" + s + "' as " + t.Name);
		}

		static object Resolve(GameObject root, string path, Type t)
		{
			var tr = path == "." ? root.transform : root.transform.Find(path.StartsWith("./") ? path.Substring(2) : path);
			if (tr == null) throw new FormatException("no object @" + path);
			object r = t == typeof(GameObject) || t == typeof(Object) ? (object)tr.go : tr.go.GetComponent(t);
			if (r == null) throw new FormatException("@" + path + " has no " + t.Name);
			return r;
		}
	}
}
