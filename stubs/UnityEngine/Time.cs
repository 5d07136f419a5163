// Stand-in for Unity's Time (engine not rebuilt): time moves only when the host runs a frame,
// by the host's fixed step (UnityStandIn.Engine.frameStep); deltaTime is scaled by timeScale.
namespace UnityEngine
{
	public static class Time
	{
		static float _fixedDeltaTime = 0.02f, _deltaTime, _unscaledDeltaTime;
		internal static bool inFixed;

		public static float time { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get; internal set; }
		public static int frameCount { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float deltaTime { get { return inFixed ? _fixedDeltaTime : _deltaTime; } }
		public static float unscaledDeltaTime { get { return _unscaledDeltaTime; } }
		public static float fixedDeltaTime { get { return _fixedDeltaTime; } set { _fixedDeltaTime = value; } }

		internal static void Advance(float step)
		{
			frameCount++;
			_unscaledDeltaTime = step;
			_deltaTime = step * timeScale;
			time += _deltaTime;
			timeSinceLevelLoad += _deltaTime;
			realtimeSinceStartup += step;
		}

		internal static void Reset()
		{
			time = realtimeSinceStartup = timeSinceLevelLoad = 0f;
			_deltaTime = _unscaledDeltaTime = 0f;
			frameCount = 0;
			timeScale = 1f;
			_fixedDeltaTime = 0.02f;
			inFixed = false;
		}
	}
}
