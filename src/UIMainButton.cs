using UnityEngine;
using Zenmetor.SoundManager;

/// <summary>
/// The main text button: one or two labels on a background coloured by its style, a press sound,
/// and a pop-in appear animation during which IsPlaying is true.
/// </summary>
public class UIMainButton : UIBaseButton
{
	public enum Style
	{
		Normal,
		Positive,
		Negative,
		Blue,
		Red,
		Good,
		Misc,
		Swap,
		Disabled
	}

	public UILabel label1;
	public UILabel label2;
	public UISprite background;
	public string pressSound = "generic_button_tap";

	private UIAnimationScaleRelative _appearAnimation;

	public float width
	{
		get { return UIUtil.GetWidth(background); }
	}

	public float height
	{
		get { return UIUtil.GetHeight(background); }
	}

	protected virtual void Awake()
	{
		_appearAnimation = gameObject.AddComponent<UIAnimationScaleRelative>();
		_appearAnimation.destroyOnFinish = false;
	}

	public void SetText(string text)
	{
		SetText(text, null);
	}

	/// <summary>
	/// text2 goes to the second label, when the view has one.
	/// </summary>
	public virtual void SetText(string text1, string text2)
	{
		label1.text = text1;
		if (label2 != null)
			label2.text = text2 ?? string.Empty;
	}

	public void SetStyle(Style style)
	{
		UIColors colors = Singleton.nui.colors;
		switch (style)
		{
			case Style.Positive: background.color = colors.mainButtonPositive; break;
			case Style.Negative: background.color = colors.mainButtonNegative; break;
			case Style.Blue: background.color = colors.mainButtonBlue; break;
			case Style.Red: background.color = colors.mainButtonRed; break;
			case Style.Good: background.color = colors.mainButtonGood; break;
			case Style.Misc: background.color = colors.mainButtonMisc; break;
			case Style.Swap: background.color = colors.mainButtonSwap; break;
			case Style.Disabled: background.color = colors.mainButtonDisabled; break;
			default: background.color = colors.mainButtonNormal; break;
		}
	}

	public void SetWidth(float width)
	{
		SetSize(width, height);
	}

	/// <summary>
	/// The touch area follows the background.
	/// </summary>
	public void SetSize(float width, float height)
	{
		UIUtil.SetSize(background, width, height);
		boxCollider.size = new Vector3(width, height, boxCollider.size.z);
	}

	public void FitSizeToText()
	{
		float textWidth = UIUtil.GetTextSize(label1).x;
		if (label2 != null)
			textWidth = Mathf.Max(textWidth, UIUtil.GetTextSize(label2).x);
		SetWidth(textWidth + 80f);
	}

	/// <summary>
	/// The button is shrunk at once and grows back after delay.
	/// </summary>
	public void PlayAppearAnimation(float delay)
	{
		_appearAnimation.Setup(new Vector2(0.001f, 0.001f), Vector2.one, delay, 0.3f, Interpolators.EasingType.ExponentialOut).ForcePlay();
	}

	public bool IsPlaying()
	{
		return _appearAnimation.isPlaying;
	}

	protected override void OnClick()
	{
		if (!isDisabled)
		{
			using (ISoundEffect effect = SoundManager.Instance.GetEffect(pressSound))
			{
				if (effect != null)
					effect.Play();
			}
		}
		base.OnClick();
	}
}
