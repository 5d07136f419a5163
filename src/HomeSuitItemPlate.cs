using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Home plate of the equipped suit: picture, name and upgrade count. button1 opens the suit's
/// upgrade tree, or the stats tree for a suit without one. Refreshed each time it is shown.
/// </summary>
public class HomeSuitItemPlate : MonoBehaviour
{
	public UITexture image;
	public UILabel nameLabel;
	public UILabel upgradesLabel;
	public UIMainButton button1;

	void Start()
	{
		button1.SetText(Strings.GetString("UPGRADE"));
		button1.pressSound = "menu_upgrade_item";
		button1.onClick = () =>
		{
			var item = GetItem();
			if (item != null && item.CanBeUpgraded())
			{
				Singleton.nui.OpenUpgradeScreenForCurrentCostume(Singleton.nui.OpenHomeScreen);
			}
			else
			{
				Singleton.nui.OpenStatsUpgradeScreen(Singleton.nui.OpenHomeScreen);
			}
		};
	}

	private CostumeShopItem GetItem()
	{
		var costume = Singleton.playerInfo.costumes.GetEquippedCostumeData();
		return costume != null ? Singleton.shopData.GetCostumeShopItemByCostume(costume.id) : null;
	}

	void OnEnable()
	{
		var item = GetItem();
		if (item == null)
		{
			return;
		}
		UIUtil.SetTexture(image, item.imageTexture);
		nameLabel.text = item.name;
		upgradesLabel.text = item.CanBeUpgraded() ? Strings.GetStringFormat("UPGRADES: {0}", item.formattedUpgrades) : string.Empty;
	}

	public void PlayAppearAnimation(float delay)
	{
		gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, delay, 0.2f, Interpolators.EasingType.Linear).Play();
		button1.PlayAppearAnimation(delay);
	}
}
