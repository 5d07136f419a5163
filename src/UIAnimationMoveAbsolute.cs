using UnityEngine;

/// <summary>
/// Moves this object's local position between two points; set up with only a target, it starts
/// from wherever the object is when the move begins.
/// </summary>
public class UIAnimationMoveAbsolute : UIAnimation
{
	public Vector3 from;
	public Vector3 to;
	public bool fromCurrent;

	private Transform _transform;

	public UIAnimationMoveAbsolute Setup(Vector3 from, Vector3 to)
	{
		this.from = from;
		this.to = to;
		fromCurrent = false;
		return this;
	}

	public UIAnimationMoveAbsolute Setup(Vector3 from, Vector3 to, float delay, float duration, Interpolators.EasingType easingType)
	{
		Setup(from, to);
		return Setup(delay, duration, easingType) as UIAnimationMoveAbsolute;
	}

	public UIAnimationMoveAbsolute Setup(Vector3 to, float delay, float duration, Interpolators.EasingType easingType)
	{
		this.to = to;
		fromCurrent = true;
		return Setup(delay, duration, easingType) as UIAnimationMoveAbsolute;
	}

	protected override void OnPlay()
	{
		_transform = transform;
		if (fromCurrent)
			from = _transform.localPosition;
	}

	protected override void OnUpdate(float factor)
	{
		_transform.localPosition = Vector3.Lerp(from, to, factor);
	}
}
