using System;
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// One-time offer after a full daily tier: the mission's weapon at the given discount (a fraction
/// of its base price). Button 1 is the purchase and closes the popup itself only when it succeeds;
/// button 2 runs its action and closes.
/// </summary>
public class DailyHuntPopup : NUIPopup
{
	public static DailyHuntPopup Open()
	{
		return NUIWindow.Open<DailyHuntPopup>();
	}

	private UIPopupTitle _title;
	private UILabel _textLabel;
	private UITexture _itemTexture;
	private UILabel _nameLabel;
	private UILabel _priceLabel;
	private UILabel _oldPriceLabel;
	private UILabel _discountLabel;
	private UIMainButton _button1;
	private UIMainButton _button2;

	void Awake()
	{
		GetComponent(ref _title, "Title");
		GetComponent(ref _textLabel, "TextLabel");
		GetComponent(ref _itemTexture, "ItemTexture");
		GetComponent(ref _nameLabel, "NameLabel");
		GetComponent(ref _priceLabel, "PriceLabel");
		GetComponent(ref _oldPriceLabel, "OldPriceLabel");
		GetComponent(ref _discountLabel, "DiscountLabel");
		GetComponent(ref _button1, "Button1");
		GetComponent(ref _button2, "Button2");
	}

	public void Init(string title, string text, WeaponShopItem item,
		string buttonText1, UIMainButton.Style buttonStyle1, Action onClick1,
		string buttonText2, UIMainButton.Style buttonStyle2, Action onClick2,
		float discount)
	{
		_title.SetText(title);
		_textLabel.text = text;

		UIUtil.SetTextureAndResize(_itemTexture, item.imageTexture, 0.6f);
		_nameLabel.text = item.tier > 0 ? Strings.GetStringFormat("TIER {0}: {1}", item.tier, item.name) : item.name;

		// Same price as the purchase: the discount taken off the base price, cut to a whole number.
		var price = (int)(item.basePrice * (1f - discount));
		_priceLabel.text = UIUtil.FormatCurrencyString(price, item.currency, true);
		bool hasDiscount = discount > 0f;
		_oldPriceLabel.gameObject.SetActive(hasDiscount);
		_oldPriceLabel.text = UIUtil.FormatCurrencyString(item.basePrice, item.currency, true);
		_discountLabel.gameObject.SetActive(hasDiscount);
		_discountLabel.text = Strings.GetStringFormat("{0}% OFF", (int)(100 * discount));

		_button1.SetText(buttonText1);
		_button1.SetStyle(buttonStyle1);
		_button1.pressSound = "menu_upgrade_purchased";
		_button1.onClick = onClick1;

		_button2.SetText(buttonText2);
		_button2.SetStyle(buttonStyle2);
		_button2.onClick = onClick2;
		_button2.onClick += Close;
	}
}
