// The start: does Unity's part and no more. It sets the engine stand-in up, loads scene 0, builds
// each scene's objects when it loads (scenes are not written), runs frames and reads commands.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using UnityEngine;
using UnityStandIn;

public static class Program
{
	public static int Main(string[] args)
	{
		string data = args.Length > 1 && args[0] == "--data" ? args[1] : Path.GetFullPath("data");
		Host.Start(data);
		Console.WriteLine(Host.Screen());
		string line;
		while (!Engine.quitRequested && (line = Console.ReadLine()) != null)
		{
			string[] parts = line.Trim().Split(new[] { ' ' }, 2);
			string arg = parts.Length > 1 ? parts[1].Trim() : "";
			switch (parts[0])
			{
				case "": break;
				case "screen": Console.WriteLine(Host.Screen()); break;
				case "tap": Console.WriteLine(Host.Tap(arg) ? "tapped " + arg : "nothing to tap at " + arg); break;
				case "press": Console.WriteLine(Host.Press(arg) ? "pressed " + arg : "nothing to press at " + arg); break;
				case "release": Console.WriteLine(Host.Release(arg) ? "released " + arg : "nothing held at " + arg); break;
				case "drag":
					string[] d = arg.Split(' ');
					bool dragged = d.Length == 3 && Host.Drag(d[0], float.Parse(d[1], CultureInfo.InvariantCulture), float.Parse(d[2], CultureInfo.InvariantCulture));
					Console.WriteLine(dragged ? "dragged " + arg : "nothing to drag at " + arg);
					break;
				case "type": Console.WriteLine(Host.Type(arg) ? "typed " + arg : "no input field"); break;
				case "pause": Console.WriteLine(Host.Pause()); break;
				case "resume": Host.Resume(); Console.WriteLine(Host.Screen()); break;
				case "back": Host.Back(); break;
				case "frames": Engine.RunFrames(int.Parse(arg, CultureInfo.InvariantCulture)); break;
				case "quit": Host.Quit(); return 0;
				default: Console.WriteLine("commands: screen | tap PATH | press PATH | release PATH | drag PATH DX DY | type TEXT | pause | resume | back | frames N | quit"); break;
			}
		}
		Host.Quit();
		return 0;
	}
}

/// <summary>
/// The host part of the start, also used by the tests: the scenes' contents and the commands.
/// </summary>
public static class Host
{
	public const float FrameStep = 1f / 30f;

	public static void Start(string dataFolder)
	{
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
		Directory.CreateDirectory(dataFolder);
		Engine.Reset();
		Engine.Configure(dataFolder, null, 1280, 720, FrameStep);
		Engine.sceneNames.Clear();
		Engine.sceneNames.AddRange(new[] { "Boot", "Home" });
		// the mission scenes, as the missions table names them
		var missions = XDocument.Parse(Resources.Load<TextAsset>("Data/missions").text).Root.Elements();
		Engine.sceneNames.AddRange(missions.SelectMany(m => Util.HumanListToList((string)m.Attribute("scene") ?? "")).Distinct());
		Engine.sceneBuilder = BuildScene;
		Application.LoadLevel(0);
		RunAndSettle();
	}

	/// <summary>
	/// Runs 10 frames and then a long one: in Unity the frame after loading or opening a view is long,
	/// its step capped at 1/3 s, and eased displays (the top bar's energy) settle on it instead of
	/// creeping up forever just below their value.
	/// </summary>
	static void RunAndSettle()
	{
		Engine.RunFrames(10);
		Engine.frameStep = 1f / 3f;
		Engine.RunFrame();
		Engine.frameStep = FrameStep;
	}

	/// <summary>Builds what a loaded scene must hold for the code to run.</summary>
	static void BuildScene(string scene)
	{
		if (scene == "Boot")
		{
			Add<AutoLoader>("AutoLoader", a => a.LoadOtherScene = "Home");
			return;
		}
		Add<AutoLoader>("AutoLoader", null);
		if (scene == "Home") BuildHome();
		else BuildMission();
	}

	/// <summary>A mission scene: the Scene (it opens the HUD), the camera, the projectiles, the mission with a task
	/// per stage of the mission loaded (the player's start cover and one on each side, three enemy covers 15 m ahead,
	/// each with a wall, two drone spawns), each next one 20 m further along the fighting direction; then the player.</summary>
	static void BuildMission()
	{
		Add<Scene>("Scene", null);
		var camera = new GameObject("Main Camera", typeof(Camera));
		camera.transform.position = new Vector3(0.5f, 1.8f, -2.5f);
		camera.AddComponent<GameCamera>();
		// the projectiles' explosive round (a tank's shells, a helicopter's rockets) and a grenadier's grenade
		new GameObject("ProjectileManager").AddComponent<ProjectileManager>().AmmoObjects = new[]
			{ new ProjectileManager.AmmoObject { type = WeaponData.AmmoType.Explosive, prefab = Resources.Load<GameObject>("Projectiles/Shell") },
			new ProjectileManager.AmmoObject { type = WeaponData.AmmoType.Grenade, prefab = Resources.Load<GameObject>("Projectiles/Grenade") } };
		var mission = new GameObject("Mission");
		mission.SetActive(false);
		int stages = int.Parse(Singleton.game.lastMission.stages);
		for (int stage = 0; stage < stages; stage++)
		{
			var task = Child(mission, "Task" + (stage + 1), typeof(Task));
			Wall(Child(task, "PlayerCover")).AddComponent<PlayerCover>().missionStartsHere = stage == 0;
			// a cover on each side of it, to move to
			Wall(Child(task, "PlayerCoverLeft", typeof(PlayerCover))).transform.position = new Vector3(-3, 0, 0);
			Wall(Child(task, "PlayerCoverRight", typeof(PlayerCover))).transform.position = new Vector3(3, 0, 0);
			for (int i = 0; i < 3; i++)
			{
				var cover = Child(task, "EnemyCover" + (i + 1), typeof(EnemyCover));
				cover.transform.position = new Vector3(i * 3 - 3, 0, 15);
				cover.transform.forward = Vector3.back;
				Wall(cover);
			}
			// the player's drone spawns, above and to the sides of the player, out of the sight's way
			foreach (var x in new[] { -3f, 4f })
				Child(task, "PlayerDroneSpawn", typeof(PlayerDroneSpawn)).transform.position = new Vector3(x, 3.5f, 3);
			// the boss's places in the last task, where the hive brings the story boss
			if (stage == stages - 1) BuildBossPlaces(task);
			task.transform.position = new Vector3(0, 0, 20 * stage);
		}
		mission.AddComponent<Mission>();
		mission.SetActive(true);
		var player = new GameObject("Player", typeof(CapsuleCollider), typeof(Animator));
		player.layer = Const.LayerHitable;
		var body = player.GetComponent<CapsuleCollider>();
		body.center = new Vector3(0, 0.9f, 0);
		body.height = 1.8f;
		body.radius = 0.4f;
		foreach (var aim in new[] { "aim1", "aim2" })
			Child(player, aim, typeof(AimRig)).transform.localPosition = new Vector3(aim == "aim1" ? 0.3f : -0.3f, 1.4f, 0.3f);
		player.AddComponent<Player>();
	}

	/// <summary>What the mission's boss needs of the scene: the places under the task it moves between, where its
	/// code looks them up: a ChickenPlace ring beyond the enemy covers for a tank, a HelicopterPlace route for a helicopter.</summary>
	static void BuildBossPlaces(GameObject task)
	{
		EnemyData boss;
		if (!Singleton.data.enemies.TryGetValue(Singleton.game.lastMission.storyBoss ?? "", out boss)) return;
		var model = Resources.Load<GameObject>("Enemies/" + boss.models);
		if (model.GetComponent<Tank>() != null)
		{
			var ring = new[] { new Vector3(-6, 0, 18), new Vector3(6, 0, 18), new Vector3(6, 0, 26), new Vector3(-6, 0, 26) }
				.Select((p, i) => Place<ChickenPlace>(task, "ChickenPlace" + (i + 1), p)).ToArray();
			for (int i = 0; i < ring.Length; i++)
				ring[i].AdjacentPoints = new[] { ring[(i + 1) % ring.Length], ring[(i + ring.Length - 1) % ring.Length] };
		}
		else if (model.GetComponent<Helicopter>() != null)
		{
			// in from afar, an attack point 22 m ahead of the player, away to the side, then round again
			var start = Place<HelicopterPlace>(task, "HelicopterPlace", new Vector3(0, 10, 40));
			var attack = Place<HelicopterPlace>(start.gameObject, "Attack", new Vector3(0, 7, 22));
			attack.attackPoint = true;
			attack.precision = 2;
			Place<HelicopterPlace>(attack.gameObject, "Away", new Vector3(15, 10, 30));
			start.loopPlace = start;
		}
	}

	static T Place<T>(GameObject parent, string name, Vector3 position) where T : Component
	{
		var place = Child(parent, name);
		place.transform.position = position;
		return place.AddComponent<T>();
	}

	/// <summary>A cover's wall: a destructible box, lower than a standing man, in front of the spot behind it.</summary>
	static GameObject Wall(GameObject cover)
	{
		var wall = Child(cover, "Wall", typeof(BoxCollider), typeof(Destructible));
		wall.transform.localPosition = new Vector3(0, 0.4f, 0.8f);
		wall.transform.localRotation = Quaternion.identity;
		wall.GetComponent<BoxCollider>().size = new Vector3(1.5f, 0.8f, 0.3f);
		return cover;
	}

	/// <summary>"Home": the character view and the map view (a "Tier&lt;n&gt;" per tier, with its camera
	/// anchor, its label area and an area per mission class), as Home, HomeScreen and MissionsScreen look them up.</summary>
	static void BuildHome()
	{
		var home = new GameObject("Home");
		home.SetActive(false);
		var view = Child(home, "CharacterView").AddComponent<HomeRobocopView>();
		view.robocopCamera = Child(view.gameObject, "Camera", typeof(Camera)).AddComponent<HomeRobocopView.RobocopCamera>();
		view.backPanel = Child(view.gameObject, "BackPanel").AddComponent<UIPanel>();
		view.model = Child(view.gameObject, "Model");
		view.normalCameraAnchor = Child(view.gameObject, "NormalCameraAnchor").transform;
		view.fullCameraAnchor = Child(view.gameObject, "FullCameraAnchor").transform;
		var map = Child(home, "MapView").AddComponent<HomeMapView>();
		map.mapCamera = Child(map.gameObject, "MapCamera", typeof(Camera), typeof(PostProcessManager)).AddComponent<HomeMapCamera>();
		for (int tier = Singleton.data.tierMin; tier <= Singleton.data.tierMax; tier++)
		{
			var area = Child(map.gameObject, "Tier" + tier);
			Child(area, "Camera");
			Child(area, "Text");
			foreach (var c in Singleton.data.missions.Values.Where(m => m.tier == tier).Select(m => MissionData.GetPureMissionClass(m.missionClass)).Distinct())
				Child(area, c);
		}
		var h = home.AddComponent<Home>();
		h.robocopView = view;
		h.mapView = map;
		home.SetActive(true);
	}

	static GameObject Child(GameObject parent, string name, params Type[] components)
	{
		var go = new GameObject(name, components);
		go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>A scene object: its fields are set before Awake, as a loaded scene's are.</summary>
	static T Add<T>(string name, Action<T> setUp) where T : Component
	{
		var go = new GameObject(name);
		go.SetActive(false);
		T c = go.AddComponent<T>();
		if (setUp != null) setUp(c);
		go.SetActive(true);
		return c;
	}

	static NUIWindow[] Windows()
	{
		if (!Singleton.Exists() || Singleton.nui == null) return new NUIWindow[0];
		return Singleton.nui.windowManager.activeWindows.Where(w => w != null && w.gameObject.activeInHierarchy).ToArray();
	}

	/// <summary>The renderer's stand-in: the open windows, their active labels' texts and buttons' paths.</summary>
	public static string Screen()
	{
		var sb = new StringBuilder();
		foreach (var w in Windows())
			AppendView(sb, "[" + w.name + "]", w.transform);
		// the map's icons and labels, while the map camera shows them
		if (MapShown())
			AppendView(sb, "[Map]", Home.instance.mapView.transform);
		// in a mission, what the main camera sees: the living characters and the HUD's sight
		if (Loader.IsGameScene() && Scene.Exists() && Scene.MainCamera != null)
		{
			sb.AppendLine("[Camera]");
			foreach (var c in Scene.CharsAll.Where(c => c != null && c.IsAlive()))
			{
				// what the models show: a scanned enemy's marker, the player's weapon and its overheat effect
				Weapon weapon = c is Player ? (c as Player).inventory.weapon : null;
				string shown = (c.IsScanned() ? " scanned" : "") + (weapon != null ? " with " + weapon.name + (weapon.IsOverheat() ? " (overheated)" : "") : "");
				sb.AppendLine("  " + c.name + " (health " + Mathf.CeilToInt(c.health) + "/" + Mathf.CeilToInt(c.healthTotal) + ")" + shown + " at " + Viewport(c.transform.position));
				foreach (var col in c.GetComponentsInChildren<Collider>().Where(col => col.gameObject != c.gameObject && col.enabled))
					sb.AppendLine("    " + PathOf(col.transform, c.transform) + " at " + Viewport(col.bounds.center));
			}
			if (Singleton.nui.hud != null && Singleton.nui.hud.gameObject.activeInHierarchy)
				sb.AppendLine("  sight at " + Viewport(Singleton.nui.hud.GetSightViewportPosition(), false));
		}
		return sb.ToString().TrimEnd();
	}

	/// <summary>The missions map with its icons, while the map camera shows it (no popup over it).</summary>
	static bool MapShown()
	{
		return Home.instance != null && Home.instance.mapView.mapCamera.enabled && Home.instance.mapView.GetComponentInChildren<MapIcon>() != null;
	}

	static string Viewport(Vector3 p, bool world = true)
	{
		if (world) p = Scene.MainCamera.WorldToViewportPoint(p);
		return p.z < 0 ? "(behind the camera)" : string.Format(CultureInfo.InvariantCulture, "{0:0.000}, {1:0.000}", p.x, p.y);
	}

	static void AppendView(StringBuilder sb, string title, Transform root)
	{
		sb.AppendLine(title);
		foreach (var t in root.GetComponentsInChildren<Transform>())
		{
			if (!t.gameObject.activeInHierarchy) continue;
			var label = t.GetComponent<UILabel>();
			if (label != null && label.enabled && !string.IsNullOrEmpty(label.text))
				sb.AppendLine("  " + PathOf(t, root) + ": " + label.text.Replace("\n", " / "));
			string kind = t != root ? TouchKind(t.gameObject) : null;
			if (kind != null)
				sb.AppendLine("  (" + kind + ") " + PathOf(t, root));
		}
	}

	/// <summary>What a touch does on the object: "button" (a click), "drag" (only a drag) or nothing.</summary>
	static string TouchKind(GameObject go)
	{
		if (go.GetComponent<Collider>() == null) return null;
		var flags = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic;
		var types = go.GetComponents<MonoBehaviour>().Select(m => m.GetType()).ToList();
		return types.Any(t => t.GetMethod("OnClick", flags) != null) ? "button" : types.Any(t => t.GetMethod("OnDrag", flags) != null) ? "drag" : null;
	}

	static string PathOf(Transform t, Transform root)
	{
		string path = t.name;
		for (var p = t.parent; p != null && p != root; p = p.parent) path = p.name + "/" + path;
		return t == root ? "." : path;
	}

	/// <summary>The views a touch can reach, the topmost first: the open windows, then the map while its camera shows it.</summary>
	static Transform[] TouchRoots()
	{
		var roots = Windows().Reverse().Select(w => w.transform).ToList();
		if (MapShown())
			roots.Add(Home.instance.mapView.transform);
		return roots.ToArray();
	}

	/// <summary>The first active object at the path (or showing the text) under the topmost view that has
	/// it; the touch hits the collider under that point, so a label's is its button's.</summary>
	static GameObject Target(string target)
	{
		foreach (var root in TouchRoots())
		{
			var t = FindActive(root, target.Split('/'), 0) ?? root.GetComponentsInChildren<UILabel>()
				.Where(l => l.gameObject.activeInHierarchy && (l.text == target || l.text.Replace("\n", " / ") == target)).Select(l => l.transform).FirstOrDefault();
			if (t == null) continue;
			while (t.parent != null && t.GetComponent<Collider>() == null) t = t.parent;
			return t.gameObject;
		}
		return null;
	}

	static Transform FindActive(Transform parent, string[] path, int i)
	{
		if (i == path.Length) return parent;
		foreach (Transform child in parent)
		{
			Transform found = child.name == path[i] && child.gameObject.activeInHierarchy ? FindActive(child, path, i + 1) : null;
			if (found != null) return found;
		}
		return null;
	}

	/// <summary>Taps the object at the path (or the label showing the text), then runs a few frames.</summary>
	public static bool Tap(string target)
	{
		var go = Target(target);
		if (go == null) return false;
		bool tapped = UICamera.Tap(go);
		RunAndSettle();
		return tapped;
	}

	/// <summary>Puts a touch down on the object at the path and holds it (no click), then runs a few frames.</summary>
	public static bool Press(string target)
	{
		var go = Target(target);
		bool pressed = go != null && UICamera.Press(go, true);
		if (pressed) held[target] = go;
		RunAndSettle();
		return pressed;
	}

	static readonly Dictionary<string, GameObject> held = new Dictionary<string, GameObject>();

	/// <summary>Lifts the touch held on the object at the path (also when the object was hidden since), then runs a few frames.</summary>
	public static bool Release(string target)
	{
		GameObject go;
		if (!held.TryGetValue(target, out go)) go = Target(target);
		held.Remove(target);
		bool released = go != null && UICamera.Press(go, false);
		RunAndSettle();
		return released;
	}

	/// <summary>Drags a touch across the object at the path by dx, dy screen pixels (a held touch moves on;
	/// else one is put down, moved and lifted), then runs a few frames.</summary>
	public static bool Drag(string target, float dx, float dy)
	{
		var go = Target(target);
		bool dragged = go != null && UICamera.Drag(go, new Vector2(dx, dy));
		RunAndSettle();
		return dragged;
	}

	/// <summary>Types the text into the input field of the topmost window that has one.</summary>
	public static bool Type(string text)
	{
		var input = Windows().Reverse().Select(w => w.GetComponentsInChildren<UIInput>().FirstOrDefault(i => i.gameObject.activeInHierarchy)).FirstOrDefault(i => i != null);
		if (input == null) return false;
		input.text = text;
		RunAndSettle();
		return true;
	}

	/// <summary>The application sent to the background, as a phone does; returns what the phone then
	/// shows: the notifications the game scheduled.</summary>
	public static string Pause()
	{
		Engine.ApplicationPause(true);
		return "in the background; notifications scheduled:" + string.Concat(ANotificationManager.Scheduled
			.Select(n => "\n  in " + TimeSpan.FromSeconds(n.seconds) + ": " + n.message));
	}

	/// <summary>The application brought back from the background, then a few frames.</summary>
	public static void Resume()
	{
		Engine.ApplicationPause(false);
		RunAndSettle();
	}

	public static void Back()
	{
		Engine.PressKey(KeyCode.Escape);
		RunAndSettle();
	}

	public static void Quit()
	{
		Engine.ApplicationQuit();
	}
}

/// <summary>
/// Stands in for the aim animation that the missing rig plays: the player's aim dummy (aim1, aim2)
/// is turned each frame so that its up axis points where the player aims, as the look blend would.
/// </summary>
public class AimRig : MonoBehaviour
{
	void LateUpdate()
	{
		var player = GetComponentInParent<Player>();
		if (player != null && player.shootingTo != transform.position)
			transform.rotation = Quaternion.FromToRotation(Vector3.up, player.shootingTo - transform.position);
	}
}
