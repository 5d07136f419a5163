using UnityEngine;

/// <summary>
/// Moves this object by an offset from where it is when the move begins.
/// </summary>
public class UIAnimationMoveDelta : UIAnimation
{
	public Vector3 delta;

	private Transform _transform;
	private Vector3 _start;

	public UIAnimationMoveDelta Setup(float deltaX, float deltaY, float delay, float duration, Interpolators.EasingType easingType)
	{
		delta = new Vector3(deltaX, deltaY, 0f);
		return Setup(delay, duration, easingType) as UIAnimationMoveDelta;
	}

	protected override void OnPlay()
	{
		_transform = transform;
		_start = _transform.localPosition;
	}

	protected override void OnUpdate(float factor)
	{
		_transform.localPosition = _start + delta * factor;
	}
}
