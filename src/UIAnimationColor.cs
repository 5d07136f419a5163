/*
 * Tweens the UIWidget's colour: Setup stores both colours, OnPlay finds the widget, and each
 * OnUpdate blends every channel, alpha included.
 */
using UnityEngine;

/// <summary>
/// Tweens the colour of the widget on this object.
/// </summary>
public class UIAnimationColor : UIAnimation
{
	public Color from = Color.white;
	public Color to = Color.white;

	private UIWidget _widget;

	public UIAnimationColor Setup(Color from, Color to, float delay, float duration, Interpolators.EasingType easingType)
	{
		this.from = from;
		this.to = to;
		return Setup(delay, duration, easingType) as UIAnimationColor;
	}

	protected override void OnPlay()
	{
		_widget = GetComponent<UIWidget>();
	}

	protected override void OnUpdate(float factor)
	{
		// Color.Lerp clamps factor; white to black at 0.5 gives grey (0.5, 0.5, 0.5, 1).
		_widget.color = Color.Lerp(from, to, factor);
	}
}
