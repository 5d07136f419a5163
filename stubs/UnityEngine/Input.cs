// Stand-in for Unity's Input, Touch, TouchPhase and DeviceOrientation (engine not rebuilt):
// keys and touches are fed by the host (UnityStandIn.Engine.PressKey/HoldKey/AddTouch).
using UnityStandIn;

namespace UnityEngine
{
	public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }

	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}

	public enum DeviceOrientation { Unknown = 0, Portrait = 1, PortraitUpsideDown = 2, LandscapeLeft = 3, LandscapeRight = 4, FaceUp = 5, FaceDown = 6 }

	public static class Input
	{
		public static bool GetKey(KeyCode key) { return Engine.held.Contains(key) || Engine.down.Contains(key); }
		public static bool GetKeyDown(KeyCode key) { return Engine.down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return Engine.up.Contains(key); }

		public static int touchCount { get { return Engine.touches.Count; } }
		public static Touch GetTouch(int index) { return Engine.touches[index]; }
		public static Touch[] touches { get { return Engine.touches.ToArray(); } }

		public static DeviceOrientation deviceOrientation { get; set; } = DeviceOrientation.LandscapeLeft;
	}
}
