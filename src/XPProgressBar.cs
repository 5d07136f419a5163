/*
 * Progress bar with an arrow that follows the end of the bar. The arrow is placed from the bar's
 * scaled pivot offset plus its width and arrowOffset, in front at z -5.
 */
using UnityEngine;

public class XPProgressBar : UIProgressBarWithBack
{
	[Compact]
	public Vector2 arrowOffset = Vector2.zero;

	private UISprite _arrow;

	protected override void Awake()
	{
		Util.GetComponent(this, ref _arrow, "Arrow");
		base.Awake();
	}

	protected override void UpdateState()
	{
		base.UpdateState();
		Vector2 vector = bar.cachedTransform.localScale;
		Vector2 vector2 = Vector2.Scale(bar.pivotOffset, vector);
		Vector2 vector3 = vector2 + new Vector2(GetBarWidth(), 0f) + arrowOffset;
		_arrow.cachedTransform.localPosition = bar.cachedTransform.localPosition + new Vector3(vector3.x, vector3.y, -5f);
	}

	public override float GetBarWidth()
	{
		// The width is at least 20, so the arrow never sits at the bar's start.
		return Mathf.Max(base.GetBarWidth(), 20f);
	}
}
