// Stand-in for Unity's Random (engine not rebuilt): seedable, one generator for the whole engine.
namespace UnityEngine
{
	public static class Random
	{
		static int _seed = System.Environment.TickCount;
		static System.Random _rng = new System.Random(_seed);

		public static int seed
		{
			get { return _seed; }
			set { InitState(value); }
		}

		/// <summary>
		/// A given seed gives other numbers here than in Unity, whose generator differs.
		/// </summary>
		public static void InitState(int s)
		{
			_seed = s;
			_rng = new System.Random(s);
		}

		// [0, 1], both ends included
		public static float value { get { return (float)(_rng.Next(0, 16777217) / 16777216.0); } }

		public static float Range(float min, float max) { return min + (max - min) * value; }

		// max excluded; returns min when the range is empty
		public static int Range(int min, int max)
		{
			if (min == max) return min;
			if (min < max) return (int)(min + (long)(_rng.NextDouble() * ((long)max - min)));
			return (int)(max + 1 + (long)(_rng.NextDouble() * ((long)min - max)));
		}

		public static Vector3 onUnitSphere
		{
			get
			{
				double z = _rng.NextDouble() * 2.0 - 1.0, a = _rng.NextDouble() * 2.0 * System.Math.PI, r = System.Math.Sqrt(1.0 - z * z);
				return new Vector3((float)(r * System.Math.Cos(a)), (float)(r * System.Math.Sin(a)), (float)z);
			}
		}

		public static Vector2 insideUnitCircle
		{
			get
			{
				double a = _rng.NextDouble() * 2.0 * System.Math.PI, r = System.Math.Sqrt(_rng.NextDouble());
				return new Vector2((float)(r * System.Math.Cos(a)), (float)(r * System.Math.Sin(a)));
			}
		}
	}
}
