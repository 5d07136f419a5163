using UnityEngine;

/// <summary>
/// Bottom strip of the home-area screens, attached at the bottom edge of the screen. PlayAppear
/// slides it up into place, or shows it there at once.
/// </summary>
public class HomeBottomMenu : NUIElement
{
	private const float AppearShift = 200f;

	public void PlayAppear(bool animated)
	{
		PlayAppear(animated, 0.4f);
	}

	public void PlayAppear(bool animated, float duration)
	{
		var move = Util.GetOrAddComponent<UIAnimationMoveHere>(gameObject);
		move.Stop();
		if (animated)
		{
			move.Setup(0, -AppearShift, 0, duration, Interpolators.EasingType.QuinticOut).Play();
		}
	}
}
