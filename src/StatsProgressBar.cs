/*
 * Progress bar that also shows the gap to a second value. When the second value is higher it adds
 * a plus bar and arrow; when it is lower it adds a minus or blue bar and arrow, with blueMinus
 * choosing which. Setting either property redraws at once through UpdateState.
 */
using UnityEngine;

public class StatsProgressBar : UIProgressBarWithBack
{
	/// <summary>
	/// The narrowest width, in the bar's units, that any bar segment is drawn with.
	/// </summary>
	private const float minBarWidth = 19f;

	[Compact]
	public Vector3 arrowOffset = Vector3.zero;

	private UISprite _arrow;

	private UISprite _arrowPlus;

	private UISprite _arrowMinus;

	private UISprite _arrowBlue;

	private UISprite _barPlus;

	private UISprite _barMinus;

	private UISprite _barBlue;

	private float _alternativeProgressValue;

	private bool _blueMinus;

	public bool blueMinus
	{
		get
		{
			return _blueMinus;
		}
		set
		{
			_blueMinus = value;
			UpdateState();
		}
	}

	public float alternativeProgressValue
	{
		get
		{
			return _alternativeProgressValue;
		}
		set
		{
			_alternativeProgressValue = Mathf.Clamp01(value);
			UpdateState();
		}
	}

	protected override void Awake()
	{
		Util.GetComponent(this, ref _arrow, "Arrow");
		Util.GetComponent(this, ref _arrowPlus, "ArrowPlus");
		Util.GetComponent(this, ref _arrowMinus, "ArrowMinus");
		Util.GetComponent(this, ref _arrowBlue, "ArrowBlue");
		Util.GetComponent(this, ref _barPlus, "BarPlus");
		Util.GetComponent(this, ref _barMinus, "BarMinus");
		Util.GetComponent(this, ref _barBlue, "BarBlue");
		base.Awake();
	}

	protected override void UpdateState()
	{
		base.UpdateState();
		float barWidth = GetBarWidth();
		Vector2 vector = bar.cachedTransform.localScale;
		// The main bar and its arrow are hidden when the bar is 19 wide or less.
		bool flag = barWidth > 19f;
		bar.gameObject.SetActive(flag);
		_arrow.gameObject.SetActive(flag);
		_arrow.cachedTransform.localPosition = bar.cachedTransform.localPosition + new Vector3(barWidth, 0f, 0f) + arrowOffset;
		// A decrease is shown only if it spans at least 19 units of bar; with barMaxWidth 380 the
		// threshold is -0.05.
		float num = -19f / barMaxWidth;
		float num2 = 0.001f;
		float num3 = alternativeProgressValue - progressValue;
		if (num3 > num2)
		{
			// The plus bar starts where the main bar does and reaches the higher value: progress
			// 0.5, alternative 0.7 and width 380 give 266.
			float num4 = Mathf.Max(19f, barMaxWidth * (progressValue + num3));
			UIUtil.SetWidth(_barPlus, num4);
			_barPlus.cachedTransform.localPosition = bar.cachedTransform.localPosition;
			_arrowPlus.cachedTransform.localPosition = bar.cachedTransform.localPosition + new Vector3(num4, 0f, 0f) + arrowOffset;
		}
		else if (num3 <= num)
		{
			// The minus and blue bars are as wide as the drop and anchored at the main bar's end,
			// with the arrow at the far side and its x offset mirrored.
			float num5 = Mathf.Max(19f, barMaxWidth * (0f - num3));
			UIUtil.SetWidth(_barMinus, num5);
			_barMinus.cachedTransform.localPosition = bar.cachedTransform.localPosition + new Vector3(barWidth, 0f, 0f);
			UIUtil.SetWidth(_barBlue, num5);
			_barBlue.cachedTransform.localPosition = bar.cachedTransform.localPosition + new Vector3(barWidth, 0f, 0f);
			Vector3 vector2 = arrowOffset;
			vector2.x = 0f - vector2.x;
			_arrowMinus.cachedTransform.localPosition = bar.cachedTransform.localPosition + new Vector3(barWidth - num5, 0f, 0f) + vector2;
			_arrowBlue.cachedTransform.localPosition = bar.cachedTransform.localPosition + new Vector3(barWidth - num5, 0f, 0f) + vector2;
		}
		_barPlus.gameObject.SetActive(num3 >= num2);
		_arrowPlus.gameObject.SetActive(num3 >= num2);
		_barMinus.gameObject.SetActive(num3 <= num && !blueMinus);
		_arrowMinus.gameObject.SetActive(num3 <= num && !blueMinus);
		_barBlue.gameObject.SetActive(num3 <= num && blueMinus);
		_arrowBlue.gameObject.SetActive(num3 <= num && blueMinus);
	}
}
