// The host side of the Unity stand-in (engine not rebuilt; not a Unity API): runs frames
// (Start, FixedUpdate, Update, Invoke, coroutines, LateUpdate, end of frame, destruction,
// level loads), holds the scene's root objects and lets a host feed input and reset everything.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityStandIn
{
	public static class Engine
	{
		// ---- host configuration ----
		/// <summary>Seconds of real time one frame takes (Time.unscaledDeltaTime).</summary>
		public static float frameStep = 0.02f;
		/// <summary>Called by Application.LoadLevel with the scene name to build the new scene's objects.</summary>
		public static Action<string> sceneBuilder;
		/// <summary>Build order of the scenes, for LoadLevel(int) and loadedLevel.</summary>
		public static List<string> sceneNames = new List<string>();
		/// <summary>
		/// One folder only, where Unity merges every folder named Resources in the project.
		/// </summary>
		public static string resourcesPath = Path.Combine(AppContext.BaseDirectory, "Resources");
		/// <summary>Quality level names, as set in Unity's quality settings.</summary>
		public static string[] qualityNames = { "AndroidLow", "AndroidMedium", "AndroidHigh", "AndroidHigh_NoVr", "iPod4", "iPhone4", "iPhone4S", "iPhone5", "iPad", "iPad2", "iPad3", "iPad4", "PC&Mac" };
		public static NetworkReachability reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		/// <summary>Exceptions thrown by game callbacks (logged and swallowed as Unity does).</summary>
		public static List<Exception> exceptions = new List<Exception>();
		/// <summary>Addresses passed to Application.OpenURL.</summary>
		public static List<string> openedUrls = new List<string>();
		/// <summary>Set once Application.Quit was called: the host should stop running frames.</summary>
		public static bool quitRequested;

		public static void Configure(string dataFolder, string resourcesFolder = null, int screenWidth = 1280, int screenHeight = 720, float step = 0.02f)
		{
			Application.persistentDataPath = dataFolder;
			if (resourcesFolder != null) resourcesPath = resourcesFolder;
			Screen.width = screenWidth;
			Screen.height = screenHeight;
			frameStep = step;
		}

		// ---- input feeding ----
		internal static HashSet<KeyCode> down = new HashSet<KeyCode>(), up = new HashSet<KeyCode>();
		static readonly List<KeyCode> queuedPress = new List<KeyCode>();
		/// <summary>The key goes down and up during the next frame (GetKeyDown, GetKey and GetKeyUp all true).</summary>
		public static void PressKey(KeyCode key) { queuedPress.Add(key); }

		// ---- application events ----
		public static void ApplicationPause(bool paused) { SendAll("OnApplicationPause", paused, true); }
		/// <summary>Sends OnApplicationQuit to every live component (once; Application.Quit also leads here at the end of its frame).</summary>
		public static void ApplicationQuit()
		{
			if (quitSent) return;
			quitSent = quitRequested = true;
			SendAll("OnApplicationQuit", null, false);
		}
		static bool quitSent;
		internal static void RequestQuit() { if (inFrame) quitRequested = true; else ApplicationQuit(); }
		static void SendAll(string name, object arg, bool hasArg)
		{
			foreach (var c in Live()) Messages.Call(c, name, arg, hasArg);
		}

		// ---- scene state ----
		internal static List<GameObject> roots = new List<GameObject>();
		internal static IEnumerable<GameObject> AllObjects() { return roots.ToArray().SelectMany(r => r.Tree(true)); }
		internal static IEnumerable<Component> AllComponents() { return AllObjects().SelectMany(g => g.comps).ToArray(); }
		static bool IsLive(Component c)
		{
			return !c.destroyed && c.go.activeInHierarchy && (!(c is Behaviour) || ((Behaviour)c)._enabled);
		}
		static IEnumerable<Component> Live() { return AllComponents().Where(c => !(c is Transform) && IsLive(c)); }

		internal static IEnumerable<Object> FindAll(Type type, bool activeOnly)
		{
			if (type == typeof(GameObject)) return AllObjects().Where(g => !activeOnly || g.activeInHierarchy);
			return AllComponents().Where(c => type.IsInstanceOfType(c) && !c.destroyed && (!activeOnly || c.go.activeInHierarchy));
		}

		internal static bool inFrame;

		// ---- life cycle ----
		internal static Component Create(Type type)
		{
			if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract) throw new ArgumentException("AddComponent: " + type + " is not a concrete Component");
			return (Component)Activator.CreateInstance(type, true);
		}

		// Awake once the object is active, then OnEnable when the component is live.
		internal static void Activate(Component c)
		{
			if (c is Transform || c.destroyed || c.dying || !c.go.activeInHierarchy) return;
			if (!c.awoken) { c.awoken = true; Messages.Call(c, "Awake"); }
			if (!c.enabledCalled && IsLive(c)) { c.enabledCalled = true; Messages.Call(c, "OnEnable"); }
		}
		internal static void Deactivate(Component c)
		{
			if (c.enabledCalled && !IsLive(c) && !(c is Transform))
			{
				c.enabledCalled = false;
				Messages.Call(c, "OnDisable");
			}
		}

		internal static void ActiveChanged(GameObject g, bool wasActive)
		{
			bool now = g.activeInHierarchy;
			if (now == wasActive) return;
			foreach (var o in g.Tree(true).ToArray())
				foreach (var c in o.comps.ToArray())
				{
					if (now) Activate(c);
					else
					{
						Deactivate(c);
						if (c is MonoBehaviour) StopCo((MonoBehaviour)c);
					}
				}
		}

		// ---- destruction ----
		struct Pending { public Object obj; public float due; }
		static readonly List<Pending> pendingDestroy = new List<Pending>();
		internal static void DestroyLater(Object o, float delay)
		{
			if ((object)o == null) return;
			pendingDestroy.Add(new Pending { obj = o, due = Time.time + delay });
		}
		internal static void DestroyNow(Object o)
		{
			if ((object)o == null || o.destroyed || o.dying) return;
			var g = o as GameObject;
			if (g != null)
			{
				var tree = g.Tree(true).ToList();
				var all = tree.SelectMany(x => x.comps).ToList();
				foreach (var x in tree) x.dying = true;
				foreach (var c in all) c.dying = true;
				foreach (var c in all) { if (c.enabledCalled && !(c is Transform)) { c.enabledCalled = false; Messages.Call(c, "OnDisable"); } }
				foreach (var c in all) if (c.awoken) Messages.Call(c, "OnDestroy");
				foreach (var c in all) Forget(c);
				foreach (var x in tree) x.destroyed = true;
				var p = g.transform._parent;
				if ((object)p != null) p.kids.Remove(g.transform); else roots.Remove(g);
				return;
			}
			var comp = o as Component;
			if (comp != null)
			{
				if (comp is Transform) { Debug.LogError("Destroying the transform component is not permitted"); return; }
				comp.dying = true;
				if (comp.enabledCalled) { comp.enabledCalled = false; Messages.Call(comp, "OnDisable"); }
				if (comp.awoken) Messages.Call(comp, "OnDestroy");
				Forget(comp);
				comp.go.comps.Remove(comp);
				return;
			}
			o.destroyed = true;
		}
		static void Forget(Component c)
		{
			c.destroyed = true;
			var m = c as MonoBehaviour;
			if (m != null) { StopCo(m); invokes.RemoveAll(i => i.owner == (object)m); }
		}

		// ---- coroutines and invokes ----
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal class Invocation { public MonoBehaviour owner; public string method; public float due, rate; }
		internal static List<Invocation> invokes = new List<Invocation>();

		internal static Coroutine StartCo(MonoBehaviour owner, IEnumerator routine)
		{
			var co = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(co);
			Step(co);
			return co;
		}
		internal static void StopCo(MonoBehaviour owner)
		{
			foreach (var co in coroutines.Where(c => c.owner == (object)owner).ToArray()) { co.done = true; coroutines.Remove(co); }
		}
		static void Step(Coroutine co)
		{
			bool more;
			try { more = co.routine.MoveNext(); }
			catch (Exception e) { Report(e); more = false; }
			if (co.done) return;
			if (!more) { co.done = true; coroutines.Remove(co); return; }
			co.frame = Time.frameCount;
			co.wait = co.routine.Current;
			if (co.wait is WaitForSeconds) co.until = Time.time + ((WaitForSeconds)co.wait).seconds;
			else if (co.wait is IEnumerator) co.wait = StartCo(co.owner, (IEnumerator)co.wait);
		}
		enum Phase { Update, Fixed, EndOfFrame }
		static void RunCoroutines(Phase phase)
		{
			foreach (var co in coroutines.ToArray())
			{
				if (co.done) continue;
				var w = co.wait;
				bool ready;
				if (w is WaitForEndOfFrame) ready = phase == Phase.EndOfFrame;
				else if (w is WaitForFixedUpdate) ready = phase == Phase.Fixed;
				else if (phase != Phase.Update || co.frame >= Time.frameCount) ready = false;
				else if (w is WaitForSeconds) ready = Time.time >= co.until;
				else if (w is Coroutine) ready = ((Coroutine)w).done;
				else ready = true;
				if (ready) Step(co);
			}
		}
		static void RunInvokes()
		{
			foreach (var i in invokes.ToArray())
			{
				if (Time.time < i.due || !invokes.Contains(i)) continue;
				if (i.rate > 0f) i.due += i.rate; else invokes.Remove(i);
				if (!i.owner.destroyed && !Messages.Call(i.owner, i.method))
					Debug.LogError("Trying to Invoke method: " + i.owner.GetType().Name + "." + i.method + " couldn't be called.");
			}
		}

		// ---- frames ----
		public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }
		public static void RunSeconds(float seconds) { RunFrames(Mathf.CeilToInt(seconds / frameStep)); }

		static float fixedAccum;
		public static void RunFrame()
		{
			inFrame = true;
			try
			{
				Time.Advance(frameStep);
				foreach (var k in queuedPress) { down.Add(k); up.Add(k); }
				queuedPress.Clear();

				foreach (var c in Live()) EnsureStarted(c);
				fixedAccum += Time.deltaTime;
				int steps = 0;
				// No more than ten fixed steps run in one frame, and the rest of the time stays in
				// fixedAccum for later frames; Unity bounds catching up through
				// Time.maximumDeltaTime instead.
				while (fixedAccum >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f && steps++ < 10)
				{
					fixedAccum -= Time.fixedDeltaTime;
					Time.inFixed = true;
					foreach (var c in Live()) if (IsLive(c) && EnsureStarted(c)) Messages.Call(c, "FixedUpdate");
					Time.inFixed = false;
					RunCoroutines(Phase.Fixed);
				}
				foreach (var c in Live()) if (IsLive(c) && EnsureStarted(c)) Messages.Call(c, "Update");
				RunInvokes();
				RunCoroutines(Phase.Update);
				foreach (var c in Live()) if (IsLive(c) && c.started) Messages.Call(c, "LateUpdate");
				RunCoroutines(Phase.EndOfFrame);

				foreach (var p in pendingDestroy.ToArray())
					if (Time.time >= p.due) { pendingDestroy.Remove(p); DestroyNow(p.obj); }
				if (pendingLevel != null) { var l = pendingLevel; pendingLevel = null; LoadLevelNow(l); }
				if (quitRequested) ApplicationQuit();
			}
			finally
			{
				inFrame = false;
				down.Clear();
				up.Clear();
			}
		}
		static bool EnsureStarted(Component c)
		{
			if (!c.started && IsLive(c)) { c.started = true; Messages.Call(c, "Start"); }
			return IsLive(c);
		}

		// ---- levels ----
		internal static string pendingLevel;
		internal static void LoadLevel(string name)
		{
			if (sceneNames.Count > 0 && !sceneNames.Contains(name))
			{
				Debug.LogError("Level '" + name + "' (-1) couldn't be loaded because it has not been added to the build settings.");
				return;
			}
			if (inFrame || loading) pendingLevel = name; else LoadLevelNow(name);
		}
		static bool loading;
		static void LoadLevelNow(string name)
		{
			loading = true;
			try { LoadLevelInner(name); }
			finally { loading = false; }
		}
		static void LoadLevelInner(string name)
		{
			foreach (var r in roots.ToArray()) if (!r.keep) DestroyNow(r);
			pendingDestroy.RemoveAll(p => p.obj.destroyed);
			Application.loadedLevelName = name;
			Application.loadedLevel = sceneNames.IndexOf(name);
			Time.timeSinceLevelLoad = 0f;
			if (sceneBuilder != null) sceneBuilder(name);
			SendAll("OnLevelWasLoaded", Application.loadedLevel, true);
		}

		// ---- errors ----
		internal static void Report(Exception e)
		{
			exceptions.Add(e);
			Debug.LogException(e);
		}

		internal static object NewAsset(Type t)
		{
			try { return Activator.CreateInstance(t, true); }
			catch (MissingMethodException) { var o = RuntimeHelpers.GetUninitializedObject(t); ((Object)o).id = Cloner.NewId(); return o; }
		}

		/// <summary>Destroys every object and clears the stand-in's state (time, input, prefs, scene, resources).</summary>
		public static void Reset()
		{
			foreach (var r in roots.ToArray()) DestroyNow(r);
			roots.Clear();
			coroutines.Clear();
			invokes.Clear();
			pendingDestroy.Clear();
			pendingLevel = null;
			down.Clear(); up.Clear(); queuedPress.Clear();
			exceptions.Clear();
			openedUrls.Clear();
			quitRequested = quitSent = false;
			fixedAccum = 0f;
			Time.Reset();
			Application.loadedLevelName = "";
			Application.loadedLevel = -1;
			reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
			Screen.orientation = ScreenOrientation.LandscapeLeft;
			Input.deviceOrientation = DeviceOrientation.LandscapeLeft;
			QualitySettings.level = 0;
			QualitySettings.antiAliasing = 0;
			PlayerPrefs.Unload();
			Resources.cache.Clear();
		}
	}
}
