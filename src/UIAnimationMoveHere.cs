using UnityEngine;

/// <summary>
/// Moves this object in from an offset to the position it has when the move begins.
/// </summary>
public class UIAnimationMoveHere : UIAnimation
{
	public Vector3 offset;

	private Transform _transform;
	private Vector3 _here;

	public UIAnimationMoveHere Setup(float offsetX, float offsetY, float delay, float duration, Interpolators.EasingType easingType)
	{
		offset = new Vector3(offsetX, offsetY, 0f);
		return Setup(delay, duration, easingType) as UIAnimationMoveHere;
	}

	protected override void OnPlay()
	{
		_transform = transform;
		_here = _transform.localPosition;
	}

	protected override void OnUpdate(float factor)
	{
		_transform.localPosition = _here + offset * (1f - factor);
	}
}
