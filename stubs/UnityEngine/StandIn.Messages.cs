// Part of the Unity stand-in (engine not rebuilt): finds and calls message methods
// (Awake, Update, SendMessage targets, ...) by name, public or private, on any Component.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace UnityStandIn
{
	internal static class Messages
	{
		const BindingFlags Flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
		static readonly Dictionary<(Type, string, Type, bool), MethodInfo> cache = new Dictionary<(Type, string, Type, bool), MethodInfo>();

		// With an argument: a one-parameter method that takes it, else a parameterless one.
		public static MethodInfo Find(Type type, string name, object arg, bool hasArg)
		{
			var key = (type, name, arg == null ? null : arg.GetType(), hasArg);
			MethodInfo found;
			if (cache.TryGetValue(key, out found)) return found;
			MethodInfo none = null;
			for (var t = type; t != null && t != typeof(Component) && t != typeof(object); t = t.BaseType)
			{
				foreach (var m in t.GetMethods(Flags))
				{
					if (m.Name != name || m.IsGenericMethodDefinition) continue;
					var ps = m.GetParameters();
					if (hasArg && ps.Length == 1 && (arg == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(arg))) { found = m; break; }
					if (ps.Length == 0 && none == null) none = m;
				}
				if (found != null) break;
			}
			return cache[key] = found ?? none;
		}

		// Calls the message on one component; false if it has none. Exceptions are logged, as Unity does.
		public static bool Call(Component c, string name, object arg = null, bool hasArg = false)
		{
			var m = Find(c.GetType(), name, arg, hasArg);
			if (m == null) return false;
			try
			{
				var r = m.Invoke(c, m.GetParameters().Length == 1 ? new[] { arg } : null);
				if (r is System.Collections.IEnumerator && name == "Start") Engine.StartCo((MonoBehaviour)c, (System.Collections.IEnumerator)r);
			}
			catch (TargetInvocationException e) { Engine.Report(e.InnerException ?? e); }
			return true;
		}

		public static void Send(IList<GameObject> targets, string name, object arg, SendMessageOptions options)
		{
			bool any = false;
			foreach (var g in targets)
			{
				if (g.destroyed || !g.activeInHierarchy) continue; // Unity sends nothing to inactive objects
				foreach (var c in g.comps.ToArray())
					if (!c.destroyed && c is MonoBehaviour && Call(c, name, arg, arg != null)) any = true;
			}
			if (!any && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + name + " has no receiver!");
		}
	}
}
