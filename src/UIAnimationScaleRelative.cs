using UnityEngine;

/// <summary>
/// Scales this object's x and y by a factor of the scale it has when the run begins; z is kept.
/// </summary>
public class UIAnimationScaleRelative : UIAnimation
{
	public Vector2 from = Vector2.one;
	public Vector2 to = Vector2.one;

	private Vector3 _originalScale;

	public UIAnimationScaleRelative Setup(Vector2 from, Vector2 to, float delay, float duration, Interpolators.EasingType easingType = Interpolators.EasingType.Linear)
	{
		this.from = from;
		this.to = to;
		return Setup(delay, duration, easingType) as UIAnimationScaleRelative;
	}

	public UIAnimationScaleRelative Setup(float from, float to, float delay, float duration, Interpolators.EasingType easingType = Interpolators.EasingType.Linear)
	{
		return Setup(new Vector2(from, from), new Vector2(to, to), delay, duration, easingType);
	}

	protected override void OnPlay()
	{
		_originalScale = transform.localScale;
	}

	protected override void OnUpdate(float factor)
	{
		Vector2 scale = Vector2.Lerp(from, to, factor);
		transform.localScale = new Vector3(_originalScale.x * scale.x, _originalScale.y * scale.y, _originalScale.z);
	}
}
