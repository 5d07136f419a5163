using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A weapon row. The stat fields hold the weapon as the player has upgraded it: Process keeps the
/// values read from the table, and RefreshUpgrades adds the completed upgrade nodes onto them.
/// </summary>
public abstract class WeaponData : BaseDataWithDLC {
	public enum Type {
		Smg,
		Shotgun,
		Railgun,
		Plasma,
		Machinegun,
		Launcher
	}

	public enum AmmoType {
		Normal,
		Jacketed,
		ArmorPiercing,
		Cryo,
		Electric,
		Explosive,
		Incendiary,
		Plasma,
		Railgun,
		Grenade
	}

	public enum CartridgeType {
		Standard,
		SniperRifleCartridge,
		ShotgunShell
	}

	public enum OperationType {
		OneHanded,
		TwoHanded,
		DualWield
	}

	public string name;
	public Type type;
	public int tier;
	public int power;
	public string upgradeTreeId;
	public string modelPath;
	public string modelTextures;
	public string modelNormalMaps;
	public string modelGlowMasks;
	public string modelGlowColor;
	public float bluedFactor;
	public CartridgeType cartridge;
	public OperationType operation;
	public AmmoType ammunition;
	public bool isAutomatic;
	public float accuracy;
	public float reloadingTime;
	public float criticalMultiplier = 1;
	public int numPellets = 1;
	public float muzzleVelocity;
	public float damageToHumans;
	public float damageToCovers;
	public float damageToRobots;
	public float shockChance;
	public float shockDPS;
	public float shockDuration;
	public float rateOfFire;
	public int burstNumShots;
	public float burstRateOfFire;
	public int maxAmmo = -1;
	public int ammoClip = -1;
	public float maxAutofireDistance;
	public float heatPerShot;
	public float heatReduceSpeedUsual;
	public float heatReduceSpeedOverheat;
	public float heatReduceSpeedInCoverMultiplier = 1;
	public float stunChance;
	public float stunTime;
	public float painChance;
	public float weakSpotDistance;
	public string shotSound;
	public string reloadingSound;

	WeaponData _base;

	/// <summary>
	/// The sum of the completed nodes of this weapon's tree, as last applied.
	/// </summary>
	public UpgradeTreeData.WeaponNodeData upgradeSumNode { get; private set; }

	public abstract Weapon Create();

	public override void Process() {
		_base = (WeaponData)MemberwiseClone();
		upgradeSumNode = new UpgradeTreeData.WeaponNodeData();
		base.Process();
	}

	public void RefreshUpgrades() {
		ApplyUpgrade(Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade(id));
	}

	/// <summary>
	/// Gives the weapon every node of its tree, completed or not; RefreshUpgrades goes back to the
	/// player's own upgrades.
	/// </summary>
	public void SetupFullUpgradedWeapon() {
		UpgradeTreeData tree;
		Singleton.data.upgradeTrees.TryGetValue(upgradeTreeId, out tree);
		ApplyUpgrade(tree != null ? tree.GetMaxUpgrade<UpgradeTreeData.WeaponNodeData>() : new UpgradeTreeData.WeaponNodeData());
	}

	void ApplyUpgrade(UpgradeTreeData.WeaponNodeData n) {
		WeaponData b = _base;
		upgradeSumNode = n;
		AmmoType? ammo = n.GetAmmoType();
		ammunition = ammo.HasValue ? ammo.Value : b.ammunition;
		power = b.power + n.powerAdd;
		reloadingTime = b.reloadingTime + n.reloadingTimeAdd;
		criticalMultiplier = b.criticalMultiplier + n.criticalMultiplierAdd;
		accuracy = b.accuracy + n.accuracyAdd;
		numPellets = b.numPellets + n.numPelletsAdd;
		muzzleVelocity = b.muzzleVelocity + n.muzzleVelocityAdd;
		damageToHumans = b.damageToHumans + n.damageToHumansAdd;
		damageToCovers = b.damageToCovers + n.damageToCoversAdd;
		damageToRobots = b.damageToRobots + n.damageToRobotsAdd;
		shockChance = b.shockChance + n.shockChanceAdd;
		shockDPS = b.shockDPS + n.shockDPSAdd;
		shockDuration = b.shockDuration + n.shockDurationAdd;
		rateOfFire = b.rateOfFire + n.rateOfFireAdd;
		burstNumShots = b.burstNumShots + n.burstNumShotsAdd;
		burstRateOfFire = b.burstRateOfFire + n.burstRateOfFireAdd;
		maxAmmo = b.maxAmmo < 0 ? b.maxAmmo : b.maxAmmo + n.maxAmmoAdd;
		ammoClip = b.ammoClip < 0 ? b.ammoClip : b.ammoClip + n.ammoClipAdd;
		heatReduceSpeedOverheat = b.heatReduceSpeedOverheat + n.heatReduceSpeedAdd;
		heatPerShot = b.heatPerShot + n.heatPerShotAdd;
		stunChance = b.stunChance + n.stunChance;
		stunTime = b.stunTime + n.stunTime;
		painChance = b.painChance + n.painChance;
	}

	/// <summary>
	/// Seconds of continuous fire from cold until the weapon overheats; 0 for a weapon that does
	/// not heat up.
	/// </summary>
	public float overheatTime {
		get { return heatPerShot > 0 && rateOfFire > 0 ? 1f / (heatPerShot * rateOfFire) : 0; }
	}

	public Texture2D GetModelTexture(int index) {
		return LoadTexture(modelTextures, index);
	}

	public Texture2D GetModelTextureNormalMap(int index) {
		return LoadTexture(modelNormalMaps, index);
	}

	public Texture2D GetModelTextureGlowMask(int index) {
		return LoadTexture(modelGlowMasks, index);
	}

	/// <summary>
	/// The list holds one texture per model part; a part without an entry gets null.
	/// </summary>
	static Texture2D LoadTexture(string list, int index) {
		List<string> names = Util.HumanListToList(list);
		if (index >= names.Count || string.IsNullOrEmpty(names[index])) return null;
		return Util.LoadFromResourcesOrBundles<Texture2D>("Assets/Weapons/Models/Textures/Bundles", names[index]);
	}
}
