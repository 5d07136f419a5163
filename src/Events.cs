using System;
using UnityEngine;

/// <summary>
/// The game's event hub. Every event starts with an empty handler, so raising one never fails
/// even when nobody listens.
/// </summary>
public class Events : MonoBehaviour
{
	/// <summary>
	/// Features that get a one-time side tutorial the first time they appear.
	/// </summary>
	public enum GameFeature
	{
		DailyMission,
		EasyChallengeMission,
		MediumChallengeMission,
		HardChallengeMission,
		HostageMission,
		OnslaughtMission,
		SurvivalMission,
		BreakthroughPopup,
	}

	public Action onAppSuspended = delegate { };
	public Action onAppRestored = delegate { };
	public Action onCameraLateUpdate = delegate { };

	public Action<MissionData> onMissionStarted = delegate { };
	public Action<Mission.ExitReason, MissionData, Mission.Difficulty> onMissionFinished = delegate { };
	public Action<int> onStageCompleted = delegate { };
	public Action<Task> onTaskChanged = delegate { };

	/// <summary>(source, victim, damage); the source may be null.</summary>
	public Action<Character, Character, DamageInfo> onDamage = delegate { };
	/// <summary>(killer, victim, last damage); killer and damage may be null.</summary>
	public Action<Character, Character, DamageInfo> onKill = delegate { };
	public Action<Character, Weapon> onWeaponShot = delegate { };

	/// <summary>(old value, new value)</summary>
	public Action<int, int> onHardCurrencyChanged = delegate { };
	public Action<int, int> onSoftCurrencyChanged = delegate { };
	public Action<int, int> onRpChanged = delegate { };
	public Action<float, float> onEnergyChanged = delegate { };

	/// <summary>(hard currency?, amount, price)</summary>
	public Action<bool, int, decimal> onIapPurchased = delegate { };
	/// <summary>The shop item id.</summary>
	public Action<string> onItemPurchased = delegate { };
	/// <summary>(upgraded entity id, upgrade)</summary>
	public Action<string, UpgradesSave.Upgrade> onUpgradeCompleted = delegate { };
	public Action<GameFeature> onGameFeatureAppeared = delegate { };
}
