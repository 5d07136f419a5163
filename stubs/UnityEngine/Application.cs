// Stand-in for Unity's Application, NetworkReachability and RuntimePlatform (engine not rebuilt).
// LoadLevel destroys what DontDestroyOnLoad did not keep, lets the host build the scene
// (UnityStandIn.Engine.sceneBuilder), then sends OnLevelWasLoaded; inside a frame it happens at its end.
using System;
using System.IO;
using UnityStandIn;

namespace UnityEngine
{
	public enum NetworkReachability { NotReachable = 0, ReachableViaLocalAreaNetwork = 2 }

	public enum RuntimePlatform { IPhonePlayer = 8, Android = 11 }

	public static class Application
	{
		static string _dataPath = Path.Combine(Path.GetTempPath(), "unity-standin");

		public static string loadedLevelName { get; internal set; } = "";
		public static int loadedLevel { get; internal set; } = -1;
		public static void LoadLevel(string name) { Engine.LoadLevel(name); }
		public static void LoadLevel(int index) { LoadLevel(Engine.sceneNames[index]); }

		/// <summary>Settable by the host and tests (Unity's is read-only).</summary>
		public static string persistentDataPath
		{
			get { Directory.CreateDirectory(_dataPath); return _dataPath; }
			set { _dataPath = value; PlayerPrefs.Unload(); }
		}

		public static NetworkReachability internetReachability { get { return Engine.reachability; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static bool isPlaying { get { return true; } }
		public static string unityVersion { get { return "4.6.9f1"; } }
		public static int targetFrameRate { get; set; } = -1;

		public static void OpenURL(string url) { Engine.openedUrls.Add(url); }
		public static void Quit() { Engine.RequestQuit(); }
	}
}
