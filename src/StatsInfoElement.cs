/*
 * One stat row showing a name, an animated value label, an optional second value label and a
 * two-value StatsProgressBar. SetInfo sets the labels through counting animations and stores bar
 * targets normalised by the maximum. Update then eases the bar toward those targets each frame.
 * SetSubstituteValues must be called before SetInfo, because SetVals reads the substitute range.
 */
using UnityEngine;

public class StatsInfoElement : NUIElement
{
	public enum Mode
	{
		Compare,
		Override
	}

	private UIAnimationList _anims = new UIAnimationList(16);
	private StatsProgressBar _progressBar;
	private UISprite _statBack;
	private UISprite _line;
	private UILabel _statLabel;
	private UILabel _valLabel;
	private UILabel _alternativeValLabel;
	private UISprite _icon;
	private float _maxValue;
	private float _val;
	/// <summary>
	/// The smoothed values are what the bar currently shows, while _val and _alternativeVal are its
	/// normalised targets.
	/// </summary>
	private float _valSmoothed;
	private float _alternativeVal;
	private float _alternativeValSmoothed;
	/// <summary>
	/// The last value shown by each label, which becomes the starting point of the next count
	/// animation.
	/// </summary>
	private float _prevVal;
	private float _prevAlternativeVal;
	private float _minValSubstitute;
	private float _maxValSubstitute;

	private void Awake()
	{
		this.GetComponent(ref _progressBar, "StatsProgressBar");
		this.GetComponent(ref _statBack, "StatBack");
		this.GetComponent(ref _statLabel, "StatLabel");
		this.GetComponent(ref _valLabel, "ValLabel");
		this.GetComponent(ref _alternativeValLabel, "AlternativeValLabel");
		this.GetComponent(ref _line, "Line");
		this.GetComponent(ref _icon, "Icon");
		_icon.gameObject.SetActive(false);
	}

	public void SetInfo(string name, float val, float alternativeVal, float maxVal, Mode mode, bool blueMinus)
	{
		SetInfo(name, val, alternativeVal, maxVal, mode, null, Color.white, blueMinus);
	}

	public void SetInfo(string name, float val, float alternativeVal, float maxVal, Mode mode, string iconSprite, Color iconColor, bool blueMinus)
	{
		_anims.StopAndClear();
		_statLabel.text = name;
		// Values that match at one decimal count as equal: 2.96 and 3.04 both round to 30, so val
		// takes alternativeVal and no difference is shown.
		bool flag = Mathf.RoundToInt(10f * val) == Mathf.RoundToInt(10f * alternativeVal);
		if (flag)
		{
			val = alternativeVal;
		}
		_maxValue = maxVal;
		switch (mode)
		{
		case Mode.Override:
			// Override shows only the alternative value, coloured positive if it rises, blue or
			// negative if it falls, and white if it is unchanged.
			_valLabel.color = (flag ? Color.white : ((alternativeVal > val) ? Singleton.nui.colors.statsPositive : (blueMinus ? Singleton.nui.colors.statsBlue : Singleton.nui.colors.statsNegative)));
			_alternativeValLabel.gameObject.SetActive(false);
			SetVals((!flag) ? alternativeVal : val, null);
			break;
		case Mode.Compare:
			_valLabel.color = Color.white;
			// Compare keeps val in white, colours the second label by direction, and hides that
			// label when the values match.
			_alternativeValLabel.color = ((alternativeVal > val) ? Singleton.nui.colors.statsPositive : Singleton.nui.colors.statsNegative);
			SetVals(val, alternativeVal);
			_alternativeValLabel.gameObject.SetActive(!flag);
			break;
		}
		bool flag2 = iconSprite != null;
		_icon.gameObject.SetActive(flag2);
		if (flag2)
		{
			_icon.spriteName = iconSprite;
			UIUtil.ResizeToSpriteSize(_icon, 0.7f);
			_icon.color = iconColor;
		}
		_val = val / maxVal;
		_alternativeVal = alternativeVal / maxVal;
		// Keeps a visible gap of at least 0.02 between differing bars: 0.50 against 0.51 moves the
		// alternative to 0.52.
		if (!flag && Mathf.Abs(_val - _alternativeVal) < 0.02f)
		{
			_alternativeVal = _val + Mathf.Sign(_alternativeVal - _val) * 0.02f;
		}
		_progressBar.blueMinus = blueMinus;
	}

	public void SetSubstituteValues(float min, float max)
	{
		_minValSubstitute = min;
		_maxValSubstitute = max;
	}

	private void SetVals(float val, float? alternativeVal)
	{
		// When both substitutes are non-zero, 0..maxValue maps onto min..max: maxValue 100, a
		// range of 10 to 20 and val 50 give 15.
		if (_minValSubstitute != 0f && _maxValSubstitute != 0f)
		{
			val = val * (_maxValSubstitute - _minValSubstitute) / _maxValue + _minValSubstitute;
		}
		UIAnimationCountText orAddComponent = Util.GetOrAddComponent<UIAnimationCountText>(_valLabel.gameObject);
		orAddComponent.destroyOnFinish = false;
		// Whole numbers count as integers; other values are formatted with one optional decimal.
		orAddComponent.round = Mathf.Ceil(val) == val;
		orAddComponent.Setup(_prevVal, val, 0f, 0.33f, Interpolators.EasingType.SinusoidalOut, (float v) => v.ToString("0.#"));
		orAddComponent.Play();
		_prevVal = val;
		if (!alternativeVal.HasValue)
		{
			return;
		}
		float value = alternativeVal.Value;
		if (_minValSubstitute != 0f && _maxValSubstitute != 0f)
		{
			value = value * (_maxValSubstitute - _minValSubstitute) / _maxValue + _minValSubstitute;
		}
		UIAnimationCountText orAddComponent2 = Util.GetOrAddComponent<UIAnimationCountText>(_alternativeValLabel.gameObject);
		orAddComponent2.destroyOnFinish = false;
		orAddComponent2.round = Mathf.Ceil(value) == value;
		orAddComponent2.Setup(_prevAlternativeVal, value, 0f, 0.33f, Interpolators.EasingType.SinusoidalOut, (float v) => v.ToString("0.#"));
		orAddComponent2.Play();
		_prevAlternativeVal = value;
	}

	public void ResetSmooth()
	{
		// -1 lies outside the normalised targets, so Update resumes easing the bar from there.
		_valSmoothed = -1f;
		_alternativeValSmoothed = -1f;
	}

	private float smoothDamping
	{
		get
		{
			// Without advanced animations, the huge factor makes Lerp reach its target in a single
			// frame.
			return (!Singleton.quality.AdvancedUIAnimations) ? 1000000 : 10;
		}
	}

	private void Update()
	{
		// The bar is written only while the smoothed value is more than 0.001 from its target.
		if (Mathf.Abs(_valSmoothed - _val) > 0.001f)
		{
			_valSmoothed = Mathf.Lerp(_valSmoothed, _val, Time.deltaTime * smoothDamping);
			_progressBar.progressValue = _valSmoothed;
		}
		if (Mathf.Abs(_alternativeValSmoothed - _alternativeVal) > 0.001f)
		{
			_alternativeValSmoothed = Mathf.Lerp(_alternativeValSmoothed, _alternativeVal, Time.deltaTime * smoothDamping);
			_progressBar.alternativeProgressValue = _alternativeValSmoothed;
		}
	}

	public void PlayAppearAnimation(float delay)
	{
		// An appear animation that is already running is left alone rather than restarted.
		if (_anims.IsPlaying())
		{
			return;
		}
		_anims.StopAndClear();
		ResetSmooth();
		// Fades the whole row in and grows the background sideways and the line vertically. The
		// name is then typed and distorted after 0.3 and 0.4 of extra delay.
		UIAnimationAlpha uIAnimationAlpha = gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, delay, 0.3f, Interpolators.EasingType.BackIn);
		uIAnimationAlpha.animateChildren = true;
		uIAnimationAlpha.includeInactive = true;
		_anims.Add(uIAnimationAlpha);
		_anims.Add(_statBack.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 1f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
		_anims.Add(_statLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
		_anims.Add(AnimationPresets.SetupPresetForText(_statLabel.gameObject.AddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.4f, 0.3f, Interpolators.EasingType.Linear));
		_anims.Add(_line.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(1f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
		_anims.ForEach(delegate(UIAnimation a)
		{
			a.Play();
		});
	}
}
