using System;
using UnityEngine;

/// <summary>
/// Banner after some missions: the player can afford a new weapon or an upgrade. OK runs the
/// offer's action (shop or upgrade screen), NO only closes; both close the popup.
/// </summary>
public class EnoughCurrencyPopup : NUIPopup
{
	public static EnoughCurrencyPopup Open()
	{
		return NUIWindow.Open<EnoughCurrencyPopup>();
	}

	private UIPopupTitle _title;
	private UILabel _subtitleLabel;
	private UITexture _itemTexture;
	private UILabel _tierLabel;
	private UITexture _miniIcon;
	private UILabel _descriptionLabel;
	private UIMainButton _okButton;
	private UIMainButton _noButton;
	private UIBaseButton _closeButton;

	void Awake()
	{
		GetComponent(ref _title, "Title");
		GetComponent(ref _subtitleLabel, "SubtitleLabel");
		GetComponent(ref _itemTexture, "ItemTexture");
		GetComponent(ref _tierLabel, "TierLabel");
		GetComponent(ref _miniIcon, "MiniIcon");
		GetComponent(ref _descriptionLabel, "DescriptionLabel");
		GetComponent(ref _okButton, "OkButton");
		GetComponent(ref _noButton, "NoButton");
		GetComponent(ref _closeButton, "CloseButton");

		_closeButton.onClick = Close;
	}

	/// <summary>
	/// imagePath is a shop image name (empty shows none); a tier below 0 and a null miniIcon hide
	/// those parts.
	/// </summary>
	public void Init(string title, string subtitle, string imagePath, int tier, Texture miniIcon,
		string description, Action onOk, string noText, string okText)
	{
		_title.SetText(title);
		_subtitleLabel.text = subtitle;

		var image = string.IsNullOrEmpty(imagePath) ? null : Util.LoadFromResourcesOrBundles<Texture>("Assets/UI/Shop/Textures/Bundles", imagePath);
		_itemTexture.gameObject.SetActive(image != null);
		UIUtil.SetTextureAndResize(_itemTexture, image, 0.6f);

		_tierLabel.gameObject.SetActive(tier >= 0);
		_tierLabel.text = Zenmetor.Localization.Strings.GetStringFormat("TIER {0}", tier);

		_miniIcon.gameObject.SetActive(miniIcon != null);
		UIUtil.SetTexture(_miniIcon, miniIcon);

		_descriptionLabel.text = description;

		_okButton.SetText(okText);
		_okButton.SetStyle(UIMainButton.Style.Positive);
		_okButton.onClick = () =>
		{
			Close();
			if (onOk != null)
			{
				onOk();
			}
		};

		_noButton.SetText(noText);
		_noButton.SetStyle(UIMainButton.Style.Negative);
		_noButton.onClick = Close;
	}
}
