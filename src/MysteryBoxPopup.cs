using System.Linq;
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Mystery box opened from the shop. A spin already paid for (the stats' spin count for this box)
/// starts at once; otherwise the popup shows the valuables the box may hold that the player lacks
/// and sells a spin for its rp or hard currency price. The spin itself is the BoxPopup.
/// </summary>
public class MysteryBoxPopup : BasePopup
{
	private string _boxId;
	private int _rpPrice;
	private int _hcPrice;

	private UIPopupTitle _title;
	private UILabel _textLabel;
	private UIMainButton _spinButton;

	public static MysteryBoxPopup Open()
	{
		return NUIWindow.Open<MysteryBoxPopup>();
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

		_textLabel = AttachLabel(34, 900);
		SetZOrder(_textLabel, -1);
		LayoutAbsolute(_textLabel, UIAnchorCustom.Side.Center, 0, 30, _background);

		_spinButton = AttachPrefab<UIMainButton>("MainButton", transform);
		SetZOrder(_spinButton, -1);
		LayoutAbsolute(_spinButton, UIAnchorCustom.Side.Bottom, 0, 100, _background);
		_spinButton.SetStyle(UIMainButton.Style.Positive);
		_spinButton.pressSound = "menu_upgrade_purchased";
		_spinButton.onClick = BuySpin;
	}

	/// <summary>
	/// Exactly one of rpPrice and hcPrice is above 0: the currency a further spin costs.
	/// </summary>
	public void Init(string boxId, string boxName, int rpPrice, int hcPrice)
	{
		_boxId = boxId;
		_rpPrice = rpPrice;
		_hcPrice = hcPrice;
		_title.SetText(boxName);

		if (Singleton.playerInfo.stats.GetMysteryBoxSpinCount(_boxId) > 0)
		{
			StartSpin();
		}
		else
		{
			_textLabel.text = GetContentText();
			ShowSpinButton(Strings.GetString("SPIN"));
		}
	}

	private string GetContentText()
	{
		var valuables = BoxData.AllInBox(_boxId).Where(b => b.IsValuable() && !Singleton.playerInfo.weapons.HasWeapon(b.GetItem())).Select(b => b.GetItemName()).Distinct();
		return valuables.Any() ? Strings.GetStringFormat("You can get {0}", string.Join(", ", valuables.ToArray())) : string.Empty;
	}

	private void ShowSpinButton(string text)
	{
		_spinButton.gameObject.SetActive(true);
		_spinButton.SetText(text, _hcPrice > 0 ? UIUtil.FormatHcCurrencyString(_hcPrice) : UIUtil.FormatRpCurrencyString(_rpPrice));
	}

	private void BuySpin()
	{
		var stats = Singleton.playerInfo.stats;
		if (_hcPrice > 0)
		{
			if (!stats.IsEnoughMoney("hard", _hcPrice))
			{
				Singleton.nui.ShowNotEnoughMoney("hard", _hcPrice);
				return;
			}
			stats.SpendMoney("hard", _hcPrice, "OneSpin", "MysteryBox", "DEBIT_IN_APP_PURCHASE");
		}
		else
		{
			if (!stats.IsEnoughMoney("rp", _rpPrice))
			{
				Singleton.nui.ShowNotEnoughMoney("rp", _rpPrice);
				return;
			}
			stats.SpendRP(_rpPrice, "OneSpin", "MysteryBox");
		}
		stats.AddMysteryBoxSpinCount(_boxId, 1);
		StartSpin();
	}

	/// <summary>
	/// Uses one paid spin: the box popup draws the reward from the spin's stored seed and grants it.
	/// </summary>
	private void StartSpin()
	{
		var stats = Singleton.playerInfo.stats;
		Random.seed = stats.GetMysteryBoxSpinSeed(_boxId);
		stats.SubMysteryBoxSpinCount(_boxId, 1);
		Singleton.playerInfo.Save();
		Close();
		BoxPopup.Open().Init(_boxId);
	}
}
