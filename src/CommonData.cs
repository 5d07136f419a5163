using System;

/// <summary>
/// The single row of general settings: the new player's start, energy, and the video reward
/// multiplier, which applies only between its two dates.
/// </summary>
public class CommonData : BaseData {
	public int startHard;
	public int startSoft;
	public int startRp;
	public int tutorialSCReward;
	public string startWeapon;
	public string startCostume;
	public int startMedkits;
	public int startDrones;
	public float maxEnergy;
	public float energyIncreasePerMin;
	public int countBannerMissions = 1;
	public int videoRewardMultiplier = 1;
	public DateTime videoRewardMultiplierStartUtc = DateTime.MinValue;
	public DateTime videoRewardMultiplierEndUtc = DateTime.MinValue;

	public int GetCurrentVideoRewardMultiplier() {
		DateTime now = Util.UnReliableUtcNow;
		return now >= videoRewardMultiplierStartUtc && now < videoRewardMultiplierEndUtc ? videoRewardMultiplier : 1;
	}
}
