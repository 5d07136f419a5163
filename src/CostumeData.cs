/*
 * The getters read their ability values from the cached _upgradeSumNode. They therefore show the
 * player's upgrades as of the last RefreshUpgrades call, not as of the current moment. The boolean
 * abilities are sums turned into flags: any total above zero switches the ability on.
 */
using Zenmetor.Localization;

/// <summary>
/// A suit row. Its abilities come from the completed nodes of its upgrade tree, summed into
/// upgradeSumNode by RefreshUpgrades.
/// </summary>
public class CostumeData : BaseDataWithDLC {
	public int level;
	public string upgradeTreeId;
	/// <summary>
	/// Above 0: the suit is not sold but comes with this suit level of the stats tree.
	/// </summary>
	public int statsSuitLevelToUnlock;
	public string description1;
	public string description2;

	/// <summary>
	/// The node starts empty, so the getters return zeros and false before the first refresh.
	/// </summary>
	UpgradeTreeData.CostumeNodeData _upgradeSumNode = new UpgradeTreeData.CostumeNodeData();

	public UpgradeTreeData.CostumeNodeData upgradeSumNode { get { return _upgradeSumNode; } }

	public void RefreshUpgrades() {
		// Replaces the cached sum with a new one from the player's upgrade progress, keyed by this
		// suit's id.
		_upgradeSumNode = Singleton.playerInfo.upgrades.GetSummaryCostumeUpgrade(id);
	}

	public bool IsUnlockedThroughStatsUpgrades() {
		return statsSuitLevelToUnlock > 0;
	}

	public bool HasUpgrades() {
		// Both a tree id and that tree in the data are needed; an id missing from the data counts
		// as no upgrades.
		return !string.IsNullOrEmpty(upgradeTreeId) && Singleton.data.upgradeTrees.ContainsKey(upgradeTreeId);
	}

	/// <summary>
	/// The description keys go through localization on every read.
	/// </summary>
	public string localizedDescription1 { get { return Strings.GetString(description1); } }
	public string localizedDescription2 { get { return Strings.GetString(description2); } }

	public bool chargeElectroShot { get { return _upgradeSumNode.chargeElectroShot > 0; } }
	public bool chargeCryoShot { get { return _upgradeSumNode.chargeCryoShot > 0; } }
	/// <summary>
	/// True if the suit has either the electro or the cryo charge shot.
	/// </summary>
	public bool chargeShot { get { return chargeElectroShot || chargeCryoShot; } }
	public bool chargeShotChainDamage { get { return _upgradeSumNode.chargeShotChainDamage > 0; } }
	public float chargeShotProbability { get { return _upgradeSumNode.chargeShotProbability; } }
	public float chargeShotDamage { get { return _upgradeSumNode.chargeShotDamage; } }
	public float chargeShotRadius { get { return _upgradeSumNode.chargeShotRadius; } }
	public bool weaponPowerupUnlock { get { return _upgradeSumNode.weaponPowerupUnlock > 0; } }
	public float weaponPowerupHeatReduction { get { return _upgradeSumNode.weaponPowerupHeatReduction; } }
	public float weaponPowerupDamage { get { return _upgradeSumNode.weaponPowerupDamage; } }
	public float weaponPowerupAccuracy { get { return _upgradeSumNode.weaponPowerupAccuracy; } }
	public float weaponPowerupRateOfFire { get { return _upgradeSumNode.weaponPowerupRateOfFire; } }
	public float regenerationRate { get { return _upgradeSumNode.regenerationRate; } }
	public float rocketStrikeDamage { get { return _upgradeSumNode.rocketStrikeDamage; } }
	public int rocketStrikeRocketsCount { get { return _upgradeSumNode.rocketStrikeRocketsCount; } }
	public int rocketStrikeTargetsCount { get { return _upgradeSumNode.rocketStrikeTargetsCount; } }
}
