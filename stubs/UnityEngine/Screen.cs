// Stand-in for Unity's Screen, ScreenOrientation, SystemInfo and QualitySettings (engine not
// rebuilt): a fixed screen the host sizes, a plain Android device, named quality levels
// (UnityStandIn.Engine.qualityNames).
using UnityStandIn;

namespace UnityEngine
{
	public enum ScreenOrientation { LandscapeLeft = 3, LandscapeRight = 4 }

	public static class Screen
	{
		public static int width { get; set; } = 1280;
		public static int height { get; set; } = 720;
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
	}

	public static class SystemInfo
	{
		public static string deviceModel { get; set; } = "Stand-in Android device";
		public static string graphicsDeviceName { get; set; } = "Stand-in GPU";
	}

	public static class QualitySettings
	{
		internal static int level;
		public static string[] names { get { return (string[])Engine.qualityNames.Clone(); } }
		public static int GetQualityLevel() { return level; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges = true)
		{
			if (index >= 0 && index < Engine.qualityNames.Length) level = index;
		}
		public static int antiAliasing { get; set; }
	}
}
