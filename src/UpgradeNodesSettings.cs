using System;
using UnityEngine;

/// <summary>
/// Look of the upgrade-tree plates, set on the upgrade screen's view: the plate scale per upgrade
/// type (types not listed use defaultSetting) and the colours of breakthrough plates.
/// </summary>
public class UpgradeNodesSettings : MonoBehaviour
{
	[Serializable]
	public class UpgradeTypeSetting
	{
		public UpgradeTreeData.UpgradeType type;
		public float scale = 1f;
	}

	public UpgradeTypeSetting[] settings = new UpgradeTypeSetting[0];
	public UpgradeTypeSetting defaultSetting = new UpgradeTypeSetting();

	public Color btUpgradedColor = Color.white;
	public Color btLockedColor = Color.gray;
	public Color btUpgradedOutlineColor = Color.white;
	public Color btAvailableOutlineColor = Color.yellow;
	public Color btFailedColor = Color.red;

	public UpgradeTypeSetting GetSetting(UpgradeTreeData.UpgradeType type)
	{
		foreach (var setting in settings)
		{
			if (setting.type == type)
			{
				return setting;
			}
		}
		return defaultSetting;
	}
}
