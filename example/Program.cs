// The start: does Unity's part and no more. It sets the engine stand-in up, loads scene 0, builds
// each scene's objects when it loads (scenes are not written), runs frames and reads commands.
using System;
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
				case "back": Host.Back(); break;
				case "frames": Engine.RunFrames(int.Parse(arg, CultureInfo.InvariantCulture)); break;
				case "quit": Host.Quit(); return 0;
				default: Console.WriteLine("commands: screen | tap PATH | back | frames N | quit"); break;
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

	/// <summary>A mission scene: the Scene (it opens the HUD), the camera, the projectiles, the mission
	/// with its task (the player's start cover and one on each side, three enemy covers 15 m ahead, two drone spawns), then the player.</summary>
	static void BuildMission()
	{
		Add<Scene>("Scene", null);
		var camera = new GameObject("Main Camera", typeof(Camera));
		camera.transform.position = new Vector3(0.5f, 1.8f, -2.5f);
		camera.AddComponent<GameCamera>();
		new GameObject("ProjectileManager").AddComponent<ProjectileManager>();
		var mission = new GameObject("Mission");
		mission.SetActive(false);
		var task = Child(mission, "Task", typeof(Task));
		Child(task, "PlayerCover").AddComponent<PlayerCover>().missionStartsHere = true;
		// a cover on each side of it, to move to
		Child(task, "PlayerCoverLeft", typeof(PlayerCover)).transform.position = new Vector3(-3, 0, 0);
		Child(task, "PlayerCoverRight", typeof(PlayerCover)).transform.position = new Vector3(3, 0, 0);
		for (int i = 0; i < 3; i++)
		{
			var cover = Child(task, "EnemyCover" + (i + 1), typeof(EnemyCover));
			cover.transform.position = new Vector3(i * 3 - 3, 0, 15);
			cover.transform.forward = Vector3.back;
		}
		// the player's drone spawns, above and to the sides of the player, out of the sight's way
		foreach (var x in new[] { -4f, 5f })
			Child(task, "PlayerDroneSpawn", typeof(PlayerDroneSpawn)).transform.position = new Vector3(x, 3, 1);
		mission.AddComponent<Mission>();
		mission.SetActive(true);
		var player = new GameObject("Player", typeof(CapsuleCollider), typeof(Animator));
		player.layer = Const.LayerHitable;
		foreach (var aim in new[] { "aim1", "aim2" })
			Child(player, aim, typeof(AimRig)).transform.localPosition = new Vector3(aim == "aim1" ? 0.3f : -0.3f, 1.4f, 0.3f);
		player.AddComponent<Player>();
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
		{
			sb.AppendLine("[" + w.name + "]");
			foreach (var t in w.GetComponentsInChildren<Transform>())
			{
				if (!t.gameObject.activeInHierarchy) continue;
				var label = t.GetComponent<UILabel>();
				if (label != null && label.enabled && !string.IsNullOrEmpty(label.text))
					sb.AppendLine("  " + PathOf(t, w.transform) + ": " + label.text.Replace("\n", " / "));
				if (t != w.transform && IsButton(t.gameObject))
					sb.AppendLine("  (button) " + PathOf(t, w.transform));
			}
		}
		return sb.ToString().TrimEnd();
	}

	static bool IsButton(GameObject go)
	{
		return go.GetComponent<Collider>() != null && go.GetComponents<MonoBehaviour>().Any(m =>
			m.GetType().GetMethod("OnClick", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic) != null);
	}

	static string PathOf(Transform t, Transform root)
	{
		string path = t.name;
		for (var p = t.parent; p != null && p != root; p = p.parent) path = p.name + "/" + path;
		return t == root ? "." : path;
	}

	/// <summary>Taps the object at the path (or the label showing the text) under the topmost open window that has it, then runs a few frames.</summary>
	public static bool Tap(string target)
	{
		foreach (var w in Windows().Reverse())
		{
			var t = w.transform.Find(target) ?? w.GetComponentsInChildren<UILabel>()
				.Where(l => l.gameObject.activeInHierarchy && l.text == target).Select(l => l.transform).FirstOrDefault();
			if (t != null && t.gameObject.activeInHierarchy)
			{
				// The touch hits the collider under the point: a label's is its button's.
				while (t.parent != null && t.GetComponent<Collider>() == null) t = t.parent;
				bool tapped = UICamera.Tap(t.gameObject);
				RunAndSettle();
				return tapped;
			}
		}
		return false;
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
