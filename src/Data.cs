/*
 * Holds data-row classes built on BaseData, BaseOption and WeaponData. Process turns the text
 * fields of a row into structured fields, and Check verifies that listed asset paths resolve. The
 * static CheckAll methods cross-check references between rows once all rows are loaded.
 * EnemyOption differs from the others: it writes shared static tuning values keyed by the row's
 * name. FirearmData and LauncherData build their runtime weapon objects from their own data.
 */
using UnityEngine;

using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;

public class ColorData : BaseData {
	public string name;
	public string colorA;
	public float multA;
	public string colorB;
	public float multB;
	public string colorC;
	public float multC;
	public string material;

	public override void Check() {
		CheckPathInResourcesOrBundles("Assets/Characters/Models/Materials/Bundles", material);
	}
}

public class CustomModifierData : BaseData {

	public string modifierName = string.Empty;
	public string weaponName = string.Empty;
	public string ammunitionModifier = string.Empty;
	public float reloadingTimeModifier = 1;
	public float criticalMultiplierModifier = 1;
	public float accuracyModifier = 1;
	public float numPelletsModifier = 1;
	public float muzzleVelocityModifier = 1;
	public float damageToHumansModifier = 1;
	public float damageToCoversModifier = 1;
	public float damageToRobotsModifier = 1;
	public float shockChanceModifier = 1;
	public float shockDPSModifier = 1;
	public float shockDurationModifier = 1;
	public float rateOfFireModifier = 1;
	public float burstNumShotsModifier = 1;
	public float burstRateOfFireModifier = 1;
	public float maxAmmoModifier = 1;
	public float ammoClipModifier = 1;
	public float heatReduceSpeedModifier = 1;
	public float heatPerShotModifier = 1;
	public string shotSound = string.Empty;

	/// <summary>
	/// Returns null when no ammunition modifier is set, so callers can tell "no change" apart from
	/// a parsed type. The parse ignores case, and an unknown name makes Enum.Parse throw
	/// ArgumentException.
	/// </summary>
	public WeaponData.AmmoType? GetAmmoType() {
		if(string.IsNullOrEmpty(ammunitionModifier)) {
			return null;
		}

		return (WeaponData.AmmoType)Enum.Parse(typeof(WeaponData.AmmoType), ammunitionModifier, true);
	}
}

public class CoverTierData : BaseData {

	// Id for which this tier is defined.
	public string coverName = string.Empty;

	// Data.
	// Called "Tier" to avoid collisions with "Level".
	public int tier = 1;
	public float maxHitPoints = -1;
	public float explosionDamageCenter = -1f;
	public float explosionDamageBorders = -1f;
	public float explosionRadius = -1f;
	public float explosionImpulse = -1f;
}

public class EnemyData: BaseData {
	public string name;
	public int tier;
	public float speed;
	public float health;
	public float dps;
	public string weapons;
	public string models;
	public string colors;
	public string morph;
	public float score;
	public float close;
	public float medium;
	public float far;
	public float sniper;
	public float boss;
	public float sit;
	public float stand;
	public float sitUnc;
	public float standUnc;
	public string mods;
	public float tBeforeShoot;
	public float rBeforeShoot;
	public float tPreShoot;
	public float rPreShoot;
	public float tShoot;
	public float rShoot;
	public float tPostShoot;
	public float rPostShoot;
	public float tAfterShoot;
	public float rAfterShoot;
	public float tCovered;
	public float rCovered;
	public float recoverChance;
	public string uiName;
	public float damageToCoversFactor;
	public float explosiveDamageToCoversFactor;

	/// <summary>
	/// Filled only by Process from mods. HasMod, HasParam, GetParam, DoWithParam and RemoveMod all
	/// read it, so calling any of them before Process throws NullReferenceException.
	/// </summary>
	protected Dictionary<string, List<string>> xmods; // Processed!!!

	// Processed!
	public string morphTo;
	public string morphCond;
	public float morphValue;

	public override void Process() {
		xmods = Util.HumanModsToDictionary(mods);

		// Only an empty string skips this; a null morph gets past the check. The list must hold at
		// least three entries (target, condition, number), or indexing throws; the number is
		// written with a decimal point, whatever the device's culture.
		if(morph != string.Empty) {
			var morphInfo = Util.HumanListToList(morph);
			morphTo = morphInfo[0];
			morphCond = morphInfo[1];
			morphValue = float.Parse(morphInfo[2], System.Globalization.CultureInfo.InvariantCulture);
		}
	}

	public override void Check() {
		// Every model in the list must resolve under the character prefab bundle folder.
		var theModels = Util.HumanListToList(models);
		foreach(var theModel in theModels) {
			CheckPathInResourcesOrBundles("Assets/Characters/Prefabs/Bundles", theModel);
		}
	}

	public static void CheckAll(IEnumerable<EnemyData> data) {
		// These queries are lazy and run only in the foreach loops below. A weapon key counts as
		// known when it equals a weapon's type name lowercased or a weapon id, and empty keys are
		// skipped. Only the type name is lowercased, so a key written "Rifle" would match by id
		// only, while "rifle" matches a weapon whose type prints as Rifle.
		var q1 = data.Where(e => Util.HumanListToDict(e.weapons).Keys.Where(w => w != string.Empty).Any(w => !Singleton.data.weapons.Values.Any(ww => ww.type.ToString().ToLower() == w) && !Singleton.data.weapons.Values.Any(ww => ww.id == w)));
		// Every non-empty color key must be a key of the loaded color table.
		var q2 = data.Where(e => Util.HumanListToDict(e.colors).Keys.Where(c => c != string.Empty).Any(c => !Singleton.data.colors.Keys.Contains(c)));
		// Searches only the rows passed in for the morph target. A null morph passes the
		// empty-string test, as it does in Process.
		var q3 = data.Where(e => e.morph != string.Empty && !data.Any(ee => ee.id == e.morphTo));
		foreach(var e in q1) Debug.LogError("EnemyData " + e.id + ": unknown weapon in " + e.weapons);
		foreach(var e in q2) Debug.LogError("EnemyData " + e.id + ": unknown color in " + e.colors);
		foreach(var e in q3) Debug.LogError("EnemyData " + e.id + ": unknown morph target " + e.morphTo);
	}

	public bool HasMod(string mod) {
		return xmods.Keys.Contains(mod);
	}

	public void RemoveMod(string mod) {
		// The lookup makes removing an absent mod a no-op.
		if(xmods.Keys.Contains(mod)) {
			xmods.Remove(mod);
		}
	}

	public bool HasParam(string mod, int index) {
		// The index is checked against the upper bound only. For a mod with parameters [a, b],
		// index 1 gives true and index 2 gives false.
		return HasMod(mod) && index < xmods[mod].Count;
	}

	public T GetParam<T>(string mod, int index, T @default) {
		// Falls back to the supplied default when the mod or index is missing; otherwise
		// Util.ConvertGeneric converts the stored string to T.
		return HasParam(mod, index) ? Util.ConvertGeneric<T>(xmods[mod][index]) : @default;
	}

	public T GetParam<T>(string mod, int index) {
		// When the parameter is missing, returns default(T), such as 0 for numbers or null for
		// references.
		return GetParam(mod, index, default(T));
	}

	public void DoWithParam<T>(string mod, int index, Action<T> action) {
		// The action runs only when the parameter exists. A missing parameter is silently skipped,
		// and no default is passed.
		if(HasParam(mod, index)) {
			action(GetParam<T>(mod, index));
		}
	}

	public bool CanBeInformant() {
		// Any one of the boss, sniper or robot mods rules the enemy out.
		return !HasMod("boss") && !HasMod("sniper") && !HasMod("robot");
	}
}

public class EnemyOption : BaseOption {
	// STATIC
	public static float damageToMovingRatio { get; private set; }
	public static float damageToMovingRatioRobot { get; private set; }
	public static float shootOnMoveAccuracyPenalty { get; private set; }
	public static float shootOnMoveAccuracyPenaltyRobot { get; private set; }
	public static float damageOnMoveTime { get; private set; }
	public static float damageOnMoveTimeRobot { get; private set; }
	public static float droneToBossDamageRatio { get; private set; }

	private static Dictionary<string, int> enemiesCountForTitan;

	public override void Process() {
		// Each option row sets at most one static. Names not listed are ignored, and a later row
		// with the same name overwrites the value.
		switch (name){
		case "damageToMovingRatio": 				damageToMovingRatio 			= Util.ConvertGeneric<float>(value); 		break;
		case "damageToMovingRatioRobot": 			damageToMovingRatioRobot 		= Util.ConvertGeneric<float>(value); 		break;
		case "shootOnMoveAccuracyPenalty": 			shootOnMoveAccuracyPenalty 		= Util.ConvertGeneric<float>(value); 		break;
		case "shootOnMoveAccuracyPenaltyRobot": 	shootOnMoveAccuracyPenaltyRobot = Util.ConvertGeneric<float>(value); 		break;
		case "damageOnMoveTime": 					damageOnMoveTime 				= Util.ConvertGeneric<float>(value); 		break;
		case "damageOnMoveTimeRobot": 				damageOnMoveTimeRobot 			= Util.ConvertGeneric<float>(value); 		break;
		case "droneToBossDamageRatio": 				droneToBossDamageRatio 			= Util.ConvertGeneric<float>(value); 		break;
		}
	}
}

public class FirearmData : WeaponData {
	public float tracerWidth = 1;
	public float tracerLengthScale = 1;
	public float tracerProgressiveWidth = 2;
	public float tracerProgressiveDistance = 100;
	public float bulletMass = 0.02f;

	public override Weapon Create() {
		// Creates a new GameObject named after this id, adds a Firearm component and returns
		// whatever Init returns for this data.
		return new GameObject(this.id).AddComponent<Firearm>().Init(this);
	}
}

public class IntensityData : BaseData {

	public string type = null;
	public float time = 0;
	public int @base = 0;
	public int move = 0;
	public int shoot = 0;
	public int shootOnMove = 0;
	public int grenade = 0;
	public int rocket = 0;
	public int sniper = 0;
	public int drone = 0;
}

public class LauncherData : WeaponData  {
	public float speed = 5;
	public float damage = 100;
	public float radius = 1;
	public float innerRadius = 1;
	public string explosionEffect = String.Empty;
	public string explosionSound = String.Empty;

	public override Weapon Create() {
		// Same pattern as FirearmData, but adds a Launcher component configured from this row.
		return new GameObject(this.id).AddComponent<Launcher>().Init(this);
	}
}

public class LevelData : BaseData {
	public int level;
	public int nextLevelXP;
	public int rewardSoft;
	public int rewardHard;
	public int rewardRp;
}

public class LoadingTipData : BaseData {
	public int tipIndex;
	public string tipTextId;
	public string tipTextParams;
}
