/*
 * Fades the UIPanel's alpha: Setup stores both ends before the timing setup, OnPlay finds the
 * panel, and each OnUpdate blends between them.
 */
using UnityEngine;

/// <summary>
/// Fades the UIPanel on this object.
/// </summary>
public class UIAnimationAlphaPanel : UIAnimation
{
	public float from;
	public float to = 1f;

	private UIPanel _panel;

	public UIAnimationAlphaPanel Setup(float from, float to, float delay, float duration, Interpolators.EasingType easingType)
	{
		this.from = from;
		this.to = to;
		return Setup(delay, duration, easingType) as UIAnimationAlphaPanel;
	}

	protected override void OnPlay()
	{
		_panel = GetComponent<UIPanel>();
	}

	protected override void OnUpdate(float factor)
	{
		// Mathf.Lerp clamps factor to 0..1; from 0 to 1 at factor 0.25 gives alpha 0.25.
		_panel.alpha = Mathf.Lerp(from, to, factor);
	}
}
