/// <summary>
/// Easing curves. The Penner forms take (t, b, c, d): time, start value, change and duration.
/// UIAnimation evaluates the easing types.
/// </summary>
public static class Interpolators
{
	public enum EasingType
	{
		Linear,
		SinusoidalOut,
		ExponentialIn,
		ExponentialOut,
		QuinticOut,
		BackIn,
	}

	public static float cubicOut(float t, float b, float c, float d)
	{
		t = t / d - 1f;
		return c * (t * t * t + 1f) + b;
	}
}
