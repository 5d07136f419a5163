using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Home plate of the equipped weapon: picture, name and power. button1 opens the weapon's upgrade
/// tree, button2 the shop of its weapon type to swap it. Refreshed each time it is shown and when an
/// upgrade completes while it is.
/// </summary>
public class HomeWeaponItemPlate : MonoBehaviour
{
	public UISprite back;
	public UITexture image;
	public UILabel nameLabel;
	public UILabel powerLabel;
	public UIMainButton button1;
	public UIMainButton button2;

	void Start()
	{
		button1.SetText(Strings.GetString("UPGRADE"));
		button1.pressSound = "menu_upgrade_item";
		button1.onClick = () => Singleton.nui.OpenUpgradeScreenForCurrentWeapon(Singleton.nui.OpenHomeScreen);

		button2.SetText(Strings.GetString("SWAP"));
		button2.onClick = () => Singleton.nui.OpenShopScreenWeapons(Singleton.playerInfo.weapons.GetEquippedWeaponData().type);
	}

	void OnEnable()
	{
		Singleton.events.onUpgradeCompleted += OnUpgradeCompleted;
		Refresh();
	}

	void OnDisable()
	{
		// During shutdown Singleton may already be gone, so unsubscribing is skipped.
		if (Singleton.Exists())
			Singleton.events.onUpgradeCompleted -= OnUpgradeCompleted;
	}

	void OnUpgradeCompleted(string entityId, UpgradesSave.Upgrade upgrade)
	{
		Refresh();
	}

	void Refresh()
	{
		var weapon = Singleton.playerInfo.weapons.GetEquippedWeaponData();
		var item = weapon != null ? Singleton.shopData.GetWeaponShopItemByWeapon(weapon.id) : null;
		if (item == null)
		{
			return;
		}
		UIUtil.SetTexture(image, item.imageTexture);
		nameLabel.text = item.tier > 0 ? Strings.GetStringFormat("TIER {0}: {1}", item.tier, item.name) : item.name;
		powerLabel.text = Strings.GetStringFormat("POWER: {0}", UIUtil.FpSymbol + item.power);
	}

	public void PlayAppearAnimation(float delay)
	{
		gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, delay, 0.2f, Interpolators.EasingType.Linear).Play();
		button1.PlayAppearAnimation(delay);
		button2.PlayAppearAnimation(delay + 0.1f);
	}
}
