/*
 * Shows the reward from the last mission. Init reads Singleton.game.lastMissionReward, sets the
 * titles and a hint chosen by the reward's item type, and attaches a glowing reward plate.
 * Activation switches Home to the map view with dragging off, deactivation turns dragging back on,
 * and Ok opens the home screen.
 */
using Zenmetor.Localization;
using UnityEngine;

public class EventMissionRewardScreen : BaseHomeScreen
{
	[SerializeField]
	private UILabel _title2;

	[SerializeField]
	private UILabel _title;

	[SerializeField]
	private UILabel _info;

	[SerializeField]
	private UIMainButton _okButton;

	public static EventMissionRewardScreen Open()
	{
		return NUIWindow.Open<EventMissionRewardScreen>();
	}

	protected override bool IsWithHomeOverlay()
	{
		return false;
	}

	private void Start()
	{
		_okButton.onClick = delegate
		{
			Singleton.nui.OpenHomeScreen();
		};
		_okButton.SetText(Strings.GetString("Ok"));
	}

	public void Init()
	{
		MissionReward mr = Singleton.game.lastMissionReward;
		_title.text = Strings.GetString("CONGRATULATIONS");
		_title2.text = Strings.GetString("YOU HAVE WON:");
		// Weapons and consumables get their own hints; any other item, or a reward with no item,
		// gets the upgrade hint.
		if (mr.item != null && mr.item is WeaponShopItem)
		{
			_info.text = Strings.GetString("YOU CAN FIND & EQUIP NEW ITEM IN THE STORE!");
		}
		else if (mr.item != null && mr.item is ConsumableShopItem)
		{
			_info.text = Strings.GetString("USE CONSUMABLES TO COMPLETE HARD MISSIONS.");
		}
		else
		{
			_info.text = Strings.GetString("UPGRADE YOUR WEAPONS AND SUIT TO INCREASE POWER.");
		}
		EventMissionRewardPlate eventMissionRewardPlate = this.AttachElement<EventMissionRewardPlate>(cachedTransform);
		// The plate is placed 80 units above the screen's origin.
		Util.SetLocal(eventMissionRewardPlate.cachedTransform, 0f, 80f, 0f);
		eventMissionRewardPlate.Init(mr, true);
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		Home.instance.SwitchView(Home.Views.Map);
		Home.instance.mapView.mapCamera.dragEnabled = false;
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		if (null != Home.instance)
		{
			Home.instance.mapView.mapCamera.dragEnabled = true;
		}
	}
}
