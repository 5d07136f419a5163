// Stand-in for Unity's Input and DeviceOrientation (engine not rebuilt): keys are fed by the
// host (UnityStandIn.Engine.PressKey); it has no touch screen.
using UnityStandIn;

namespace UnityEngine
{
	public enum DeviceOrientation { LandscapeLeft = 3, LandscapeRight = 4 }

	public static class Input
	{
		public static bool GetKey(KeyCode key) { return Engine.down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return Engine.up.Contains(key); }

		public static int touchCount { get { return 0; } }

		public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.LandscapeLeft;
	}
}
