using System;
using UnityEngine;

/// <summary>
/// Counts the label on this object from one number to another, written through format.
/// </summary>
public class UIAnimationCountText : UIAnimation
{
	public float from;
	public float to;
	/// <summary>
	/// Shows whole numbers only.
	/// </summary>
	public bool round;

	private Func<float, string> _format = v => v.ToString();
	private UILabel _label;

	public UIAnimationCountText Setup(float from, float to, float delay, float duration, Interpolators.EasingType easingType, Func<float, string> format)
	{
		this.from = from;
		this.to = to;
		_format = format;
		return Setup(delay, duration, easingType) as UIAnimationCountText;
	}

	protected override void OnPlay()
	{
		_label = GetComponent<UILabel>();
	}

	protected override void OnUpdate(float factor)
	{
		float value = Mathf.Lerp(from, to, factor);
		_label.text = _format(round ? Mathf.Round(value) : value);
	}
}
