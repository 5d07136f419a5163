/*
 * OnActivate builds the title, a fixed currency picture, the text label and the OK button each
 * time the popup opens, because the popup is not cached. Init then fills in the title and text, so
 * it must be called after Open.
 */
using System;
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Reward notice with the hard currency picture and one button that closes it; onClose runs when
/// the popup goes away, whichever way it is closed.
/// </summary>
public class CurrencyRewardPopup : BasePopup
{
	public Action onClose;

	private UIPopupTitle _title;
	private UILabel _textLabel;
	private UITexture _icon;
	private UIMainButton _button;

	public static CurrencyRewardPopup Open()
	{
		return NUIWindow.Open<CurrencyRewardPopup>();
	}

	public override bool IsCached()
	{
		return false;
	}

	protected override void OnActivate()
	{
		base.OnActivate();

		_title = AttachElement<UIPopupTitle>("PopupTitle");
		SetZOrder(_title, -1);
		LayoutAbsolute(_title, UIAnchorCustom.Side.Top, 0, -70, _background);

		_icon = (new GameObject("Icon")).AddComponent<UITexture>();
		Util.SetParentAndReset(_icon.cachedTransform, transform);
		SetZOrder(_icon, -1);
		// The picture is loaded from Resources and keeps its own size at a scale of 1.
		UIUtil.SetTextureAndResize(_icon, Resources.Load("IAPs/gold_01") as Texture, 1f);
		LayoutAbsolute(_icon, UIAnchorCustom.Side.Left, 200, 0, _background);

		_textLabel = AttachLabel(34, 650);
		SetZOrder(_textLabel, -1);
		LayoutAbsolute(_textLabel, UIAnchorCustom.Side.Center, 120, 30, _background);

		_button = AttachPrefab<UIMainButton>("MainButton", transform);
		SetZOrder(_button, -1);
		LayoutAbsolute(_button, UIAnchorCustom.Side.Bottom, 0, 100, _background);
		_button.SetStyle(UIMainButton.Style.Positive);
		_button.SetText(Strings.GetString("Ok"));
		_button.onClick = Close;
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		// onClose runs after the base deactivation; if it is null, nothing is notified.
		if (onClose != null)
		{
			onClose();
		}
	}

	/// <summary>
	/// Hard currency credited for a watched video.
	/// </summary>
	public void Init(int amount)
	{
		// The amount fills {0} of the localized format, so 50 gives "You received 50 OCR credits."
		// with the default text.
		Init(Strings.GetString("VideoAds"), Strings.GetStringFormat("You received {0} OCR credits.", amount));
	}

	public void Init(string title, string text)
	{
		_title.SetText(title);
		_textLabel.text = text;
	}

	public void SetButtonText(string text, int fontSize)
	{
		_button.SetText(text);
		// The font size is changed on the button's first label only.
		UIUtil.SetFontSize(_button.label1, fontSize);
	}
}
