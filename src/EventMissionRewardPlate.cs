/*
 * Reusable reward display. Awake caches the named child widgets and the image's starting scale.
 * Each Init first resets the image scale, crop, info text and tier icon, then fills in either an
 * item reward or the first positive currency amount.
 */
using Zenmetor.Localization;
using UnityEngine;

public class EventMissionRewardPlate : NUIElement
{
	private UISprite _back;

	private UITexture _image;

	private UILabel _nameLabel;

	private UILabel _infoLabel;

	private UISprite _tierIcon;

	private Vector3 _imageSizeOriginal;

	public static EventMissionRewardPlate Create()
	{
		return NUIElement.Create<EventMissionRewardPlate>();
	}

	private void Awake()
	{
		this.GetComponent(ref _back, "Back");
		this.GetComponent(ref _image, "Image");
		this.GetComponent(ref _nameLabel, "Name");
		this.GetComponent(ref _infoLabel, "Info");
		this.GetComponent(ref _tierIcon, "TierIcon");
		_imageSizeOriginal = _image.cachedTransform.localScale;
	}

	public void Init(MissionReward reward, bool glow)
	{
		// The reset comes first so that a plate initialised again keeps no crop, scale or tier
		// icon from a previous reward.
		_image.cachedTransform.localScale = _imageSizeOriginal;
		UIUtil.SetCrop(_image, 1f, 1f);
		_infoLabel.text = string.Empty;
		UIUtil.SetActive(_tierIcon, false);
		if (reward.item != null)
		{
			Util.SetLocalY(_image.cachedTransform, -16f);
			UIUtil.SetTexture(_image, reward.item.imageTexture);
			_nameLabel.text = reward.item.name;
			if (reward.item is WeaponShopItem)
			{
				// Weapons show their power, prefixed by UIUtil.FpSymbol, along with a tier icon.
				_infoLabel.text = Strings.GetStringFormat("Power: {0}", UIUtil.FpSymbol + (reward.item as WeaponShopItem).power);
				UIUtil.SetActive(_tierIcon, true);
				UIUtil.SetupTierIcon(_tierIcon, (reward.item as WeaponShopItem).tier);
			}
			else if (reward.item is CostumeShopItem)
			{
				UIUtil.SetCrop(_image, 1f, 0.7f);
			}
		}
		else
		{
			Util.SetLocalY(_image.cachedTransform, 0f);
			// Currencies are checked in the order sc, rp, hc, so only the first positive one is
			// shown; if none is positive, the image and name keep their earlier values.
			if (reward.sc > 0)
			{
				_nameLabel.text = UIUtil.FormatScCurrencyString(reward.sc, true);
				UIUtil.SetTexture(_image, Resources.Load("IAPs/cash_mistery_box") as Texture2D);
			}
			else if (reward.rp > 0)
			{
				_nameLabel.text = UIUtil.FormatRpCurrencyString(reward.rp, true);
				UIUtil.SetTexture(_image, Resources.Load("IAPs/rp_mistery_box") as Texture2D);
			}
			else if (reward.hc > 0)
			{
				_nameLabel.text = UIUtil.FormatHcCurrencyString(reward.hc, true);
				UIUtil.SetTexture(_image, Resources.Load("IAPs/gold_01") as Texture2D);
			}
		}
		// With a tier icon, the name is left-pivoted at x -117 to sit beside it; otherwise it is
		// centred at x 0.
		_nameLabel.pivot = (UIUtil.IsActive(_tierIcon) ? UIWidget.Pivot.Left : UIWidget.Pivot.Center);
		Util.SetLocalX(_nameLabel.cachedTransform, UIUtil.IsActive(_tierIcon) ? (-117) : 0);
		UIUtil.SetGlowOutline(_image, glow, Util.ColorFromBytes(101, 179, 255, 255), 3.5f);
	}
}
