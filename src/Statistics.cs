using UnityEngine;

/// <summary>
/// Counts what happens in a mission and merges it into the player's saved global statistics when
/// the mission ends.
/// </summary>
public class Statistics : MonoBehaviour
{
	public MissionStatistics missionStatistics { get; private set; }

	/// <summary>
	/// The saved object inside the player's profile, read on each use, so every write lands in the
	/// save whichever way it is reached.
	/// </summary>
	public GlobalStatistics globalStatistics
	{
		get { return Singleton.playerInfo.statistics.globalStatistics; }
	}

	void Awake()
	{
		missionStatistics = new MissionStatistics();
	}

	/// <summary>
	/// Runs while the Singleton is built: it only subscribes and reads no Singleton accessor.
	/// </summary>
	public void Init(Events events)
	{
		events.onMissionStarted += OnMissionStarted;
		events.onKill += OnKill;
		events.onMissionFinished += OnMissionFinished;
		events.onUpgradeCompleted += OnUpgradeCompleted;
	}

	void OnMissionStarted(MissionData mission)
	{
		missionStatistics = new MissionStatistics();
		missionStatistics.missionId = mission.id;
		missionStatistics.missionClass = mission.missionClass;
	}

	void OnKill(Character killer, Character victim, DamageInfo info)
	{
		if (victim == null || !victim.IsEnemy())
			return;

		var bot = victim as Bot;
		// A scanned informant is captured; every other enemy counts as neutralized.
		if (bot != null && bot.IsInformant() && bot.IsScanned())
			missionStatistics.informantKills++;
		else
			missionStatistics.totalEnemyKills++;

		if (killer is Drone)
			missionStatistics.killsByDrone++;
		if (Scene.Exists() && Scene.Player != null && Scene.Player.isPointShooting)
			missionStatistics.pointShootingKills++;
	}

	void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
	{
		missionStatistics.missionId = mission.id;
		missionStatistics.missionClass = mission.missionClass;
		missionStatistics.completed = Mission.IsSuccess(reason);
		Singleton.playerInfo.statistics.Merge(missionStatistics);
	}

	void OnUpgradeCompleted(string entityId, UpgradesSave.Upgrade upgrade)
	{
		// The whole profile is written with the upgrade save that flushes this completion.
		globalStatistics.lastUpgrade[entityId] = upgrade.nodeId;
	}
}
