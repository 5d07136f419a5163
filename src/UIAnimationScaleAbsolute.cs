/*
 * Tweens this object's local scale from one vector to the other on each update, reading transform
 * directly, so no OnPlay step is needed.
 */
using UnityEngine;

/// <summary>
/// Tweens this object's local scale between two values.
/// </summary>
public class UIAnimationScaleAbsolute : UIAnimation
{
	public Vector3 from = Vector3.one;
	public Vector3 to = Vector3.one;

	public UIAnimationScaleAbsolute Setup(Vector3 from, Vector3 to, float delay, float duration, Interpolators.EasingType easingType)
	{
		this.from = from;
		this.to = to;
		return Setup(delay, duration, easingType) as UIAnimationScaleAbsolute;
	}

	protected override void OnUpdate(float factor)
	{
		// All three axes move: from (1,1,1) to (2,2,1) at factor 0.5 gives (1.5,1.5,1).
		transform.localScale = Vector3.Lerp(from, to, factor);
	}
}
