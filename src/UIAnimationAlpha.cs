using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Fades the widgets of this object (and of its children when animateChildren is set) plus any
/// added with AddWidget. With multiplyOriginal the value scales each widget's alpha at the start.
/// </summary>
public class UIAnimationAlpha : UIAnimation
{
	public float from;
	public float to = 1f;
	public bool animateChildren = true;
	public bool includeInactive;
	public bool multiplyOriginal;

	private List<UIWidget> _addedWidgets = new List<UIWidget>();
	private List<UIWidget> _widgets;
	private List<float> _originalAlphas;

	public UIAnimationAlpha Setup(float from, float to, float delay, float duration, Interpolators.EasingType easingType = Interpolators.EasingType.Linear)
	{
		this.from = from;
		this.to = to;
		return Setup(delay, duration, easingType) as UIAnimationAlpha;
	}

	public void AddWidget(UIWidget widget)
	{
		_addedWidgets.Add(widget);
	}

	protected override void OnPlay()
	{
		_widgets = new List<UIWidget>(animateChildren ? GetComponentsInChildren<UIWidget>(includeInactive) : GetComponents<UIWidget>());
		_widgets.AddRange(_addedWidgets);
		_originalAlphas = _widgets.ConvertAll(w => w.alpha);
	}

	protected override void OnUpdate(float factor)
	{
		float alpha = Mathf.Lerp(from, to, factor);
		for (int i = 0; i < _widgets.Count; i++)
			_widgets[i].alpha = multiplyOriginal ? alpha * _originalAlphas[i] : alpha;
	}
}
