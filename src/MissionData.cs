/*
 * Holds one mission's configuration row and turns its text fields into typed values on demand.
 * Process must run after loading: it maps the missionClass text to a private enum that every Is*
 * check reads, and fills an empty type with KillAll. Reward, requirement and power-ratio
 * properties reparse their strings on each access. The mastery string is parsed once into cached
 * lists on first use. Playability, completion and mastery progress are handed to
 * Singleton.playerInfo.missions, passing this mission.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using UnityEngine;

public class MissionData : BaseDataWithDLC
{
  	/// <summary>
  	/// Parsed form of missionClass; Unknown covers any text that Process does not recognise.
  	/// </summary>
  	private enum MissionClass {
	  	Story,
	 	Escalation,
		Training,
		Daily,
		Onslaught,
		Hostage,
		Survival,
		Special,
		Event,
		Unknown
  	}

	public string missionClass;
	public int tier;
	public int n;
	public string name;
	public int analyticsN;
	public string type;
	public string scene;
	public string description;
	public float power;
	public float suit;
	public string diffMod;
	public string powerRatios;
	public float energy;
	public float duration;
	public string intensity;
	public string rewardXp;
	public string rewardSc;
	public string rewardHc;
	public string rewardRp;
	public string rewardItem;
	public string rewardItem2;
	public string mastery;
	public string giveWeapon;
	public string needWeapons;
	public string needWeaponType;
	public bool isNeedWeaponsStrict = true;
	public string needCostumes;
	public bool isNeedCostumeStrict = true;
	public int needCostumeLevel;
	public string stages;
	public int enemiesPerStage;
	public int enemiesOnScreen;
	public string enemiesVariety;
	public float informantsPercent;
	public int hostagesPerStage;
	public float durationTotal;
	public string storyBoss;

	/// <summary>
	/// Stays Unknown until Process runs, so every Is* check returns false before then.
	/// </summary>
	MissionClass _missionClass = MissionClass.Unknown;

	public bool IsStory() { return _missionClass == MissionClass.Story; }
	public bool IsEscalation() { return _missionClass == MissionClass.Escalation; }
	public bool IsTraining() { return _missionClass == MissionClass.Training; }
	public bool IsDaily() { return _missionClass == MissionClass.Daily; }
	public bool IsOnslaught() { return _missionClass == MissionClass.Onslaught; }
	public bool IsHostage() { return _missionClass == MissionClass.Hostage; }
	public bool IsSurvival() { return _missionClass == MissionClass.Survival; }
	public bool IsSpecial() { return _missionClass == MissionClass.Special; }
	public bool IsEvent() { return _missionClass == MissionClass.Event; }

	public bool IsLocked() { return !IsPlayable(); }
	public bool IsPlayable() { return Singleton.playerInfo.missions.IsPlayable(this); }
	public void Complete() { Singleton.playerInfo.missions.Complete(this); }

	/// <summary>
	/// A null or empty reward becomes "0", so the result is [0] rather than an empty list. Each
	/// element goes through int.Parse, which throws on non-numeric text.
	/// </summary>
	static List<int> ParseReward(string reward) {
		return Util.HumanListToList(!string.IsNullOrEmpty(reward)?reward:"0").Select(s => int.Parse(s)).ToList();
	}

	/// <summary>
	/// Keeps the text before the first underscore, so "event_a" gives "event". Text without an
	/// underscore comes back whole, and null or empty gives null.
	/// </summary>
	public static string GetPureMissionClass(string missionClass) {
		if (string.IsNullOrEmpty(missionClass)) return null;
		return missionClass.Split('_')[0];
	}

	public List<int> rewardXp_ { get { return ParseReward(rewardXp); } }
	public List<int> rewardSc_ { get { return ParseReward(rewardSc); } }
	public List<int> rewardHc_ { get { return ParseReward(rewardHc); } }
	public List<int> rewardRp_ { get { return ParseReward(rewardRp); } }

	public List<string> needWeaponsList { get {
			return Util.HumanListToList(needWeapons);
		} }

	public string[] needWeaponsNamesList { get {
			return needWeaponsList.Select(w => Singleton.shopData.GetWeaponShopItemByWeapon(w).name).ToArray();
		} }

	public List<string> needCostumesList { get {
			return Util.HumanListToList(needCostumes);
		} }

	public string[] needCostumesNamesList { get {
			return needCostumesList.Select(w => Singleton.shopData.GetCostumeShopItemByCostume(w).name).ToArray();
		} }

	/// <summary>
	/// Without its own ratios, the mission returns the shared MissionOption.powerRatios list.
	/// Otherwise the values parse with the invariant culture, so "0.5" reads the same under any
	/// device locale.
	/// </summary>
	public List<float> powerRatiosList { get {
			if (string.IsNullOrEmpty(powerRatios)) return MissionOption.powerRatios;
			return Util.HumanListToList(powerRatios).Select(s => float.Parse(s, System.Globalization.CultureInfo.InvariantCulture)).ToList();
		} }

	public float killPercent=100, robotShootingDistance=4;

	public override void Process() {
		// Only the empty string is replaced; a null type stays null.
		if (type == string.Empty) {
			type = "KillAll";
		}

		switch (missionClass) {
		case "story":			_missionClass = MissionClass.Story; break;
		case "escalation":		_missionClass = MissionClass.Escalation; break;
		case "training":		_missionClass = MissionClass.Training; break;
		case "daily":			_missionClass = MissionClass.Daily; break;
		case "onslaught":		_missionClass = MissionClass.Onslaught; break;
		case "hostage":			_missionClass = MissionClass.Hostage; break;
		case "survival":		_missionClass = MissionClass.Survival; break;
		case "special":			_missionClass = MissionClass.Special; break;
		// Any class whose part before the first underscore is "event" maps to Event, for example
		// "event_a". Every other unmatched text maps to Unknown.
		default:				_missionClass = GetPureMissionClass(missionClass) == "event"?MissionClass.Event:MissionClass.Unknown; break;
		}
		base.Process();
	}

	public override void Check() {
	
	}

	public static void CheckAll(IEnumerable<MissionData> data) {
	}

	/// <summary>
	/// Parses mastery once into condition names and their arguments. The null check on
	/// _masteryConditions guards the cache, so later changes to mastery are not picked up. For
	/// "kills(5;head), clean" it yields the conditions kills and clean, with kills mapped to
	/// ["5","head"] and clean mapped to an empty list.
	/// </summary>
	private void UnfoldMastery() {
		if (_masteryConditions != null) return;

		_masteryConditions = new List<string>();
		_masteryUnfolded = new Dictionary<string, List<string>>();

		foreach (string mc in Util.Split(mastery, ",")) {
			string[] parts = Util.Split(mc, "(");
			string condition = parts[0].Trim();

			// A repeated name is logged, and the dictionary Add below then throws for that key.
			if (_masteryConditions.Exists(x => x == condition)) {
				Debug.LogError("Duplicated mastery condition: \"" + condition + "\" in " + id + " (forbidden, wont work)");
			}

			List<string> arguments = new List<string>();

			if (parts.Length > 1) {
				string[] args = Util.Split(parts[1], ";");

				// Only the last argument carries the closing parenthesis, so only that one is cut
				// at ")".
				args[args.Length - 1] = Util.Split(args[args.Length - 1], ")")[0]; // remove ")"

				foreach(string arg in args) {
					arguments.Add(arg.Trim());
				}
			}

			_masteryConditions.Add(condition);
			_masteryUnfolded.Add(condition, arguments);
		}
	}

	public List<string> masteryConditions { get { UnfoldMastery(); return _masteryConditions; } }
	public int masteryConditionsCount { get { return masteryConditions.Count; } }
	/// <summary>
	/// Asks the player's mission progress about each condition on every access; nothing is cached.
	/// </summary>
	public int fullfilledMasteryConditionsCount { get {
			int count = 0;
			foreach (string condition in masteryConditions) {
				if (Singleton.playerInfo.missions.IsMasteryConditionFulfilled(this, condition))
					count++;
			}
			return count;
		} }

	/// <summary>
	/// Throws KeyNotFoundException for a condition this mission lacks, so check with
	/// HasMasteryCondition first.
	/// </summary>
	public List<string> GetMasteryConditionArguments(string condition) {
		UnfoldMastery();
		return _masteryUnfolded[condition];
	}

	public bool HasMasteryCondition(string condition) {
		UnfoldMastery();
		return _masteryUnfolded.ContainsKey(condition);
	}

	/// <summary>
	/// Both stay null until UnfoldMastery first runs, and then they are filled together.
	/// </summary>
	List<string> _masteryConditions;
	Dictionary<string, List<string>> _masteryUnfolded;
}
