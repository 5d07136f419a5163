using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Shown when a mission costs more energy than the player has. Closing it, by its buttons or by
/// the back key (App matches this popup by name), offers an energy video if a placement allows.
/// </summary>
public class NotEnoughEnergyPopup : BasePopup
{
	public static NotEnoughEnergyPopup Open()
	{
		var popup = NUIWindow.Open<NotEnoughEnergyPopup>();
		popup.name = "NotEnoughEnergyPopup";
		return popup;
	}

	public override bool IsCached()
	{
		return false;
	}

	protected override void OnActivate()
	{
		base.OnActivate();

		var title = AttachElement<UIPopupTitle>("PopupTitle");
		SetZOrder(title, -1);
		LayoutAbsolute(title, UIAnchorCustom.Side.Top, 0, -70, _background);
		title.SetText(Strings.GetString("INSUFFICIENT ENERGY"));

		var text = AttachLabel(34, 900);
		SetZOrder(text, -1);
		LayoutAbsolute(text, UIAnchorCustom.Side.Center, 0, 30, _background);
		text.text = Strings.GetStringFormat("You need more {0} to start this mission. Energy restores over time.", UIUtil.EnSymbol);

		var button = AttachPrefab<UIMainButton>("MainButton", transform);
		SetZOrder(button, -1);
		LayoutAbsolute(button, UIAnchorCustom.Side.Bottom, 0, 100, _background);
		button.SetStyle(UIMainButton.Style.Positive);
		button.SetText(Strings.GetString("Ok"));
		button.onClick = CloseAndOfferVideo;
		_closeButton.onClick = CloseAndOfferVideo;
	}

	private void CloseAndOfferVideo()
	{
		Close();
		Singleton.cva.TryShowCVA(CVAPlacementData.Trigger.EnergyNeeded);
	}
}
