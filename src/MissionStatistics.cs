using System.Collections.Generic;

/// <summary>
/// Counters of the mission being played; Statistics starts a fresh set at each mission start and
/// merges it into the saved GlobalStatistics when the mission ends.
/// </summary>
public class MissionStatistics
{
	public string missionId = string.Empty;
	public string missionClass = string.Empty;
	public bool completed;

	public int totalEnemyKills;
	public int informantKills;
	public int pointShootingKills;
	public int killsByDrone;
	public int weakSpotHits;
	/// <summary>Consumable id to the number used.</summary>
	public Dictionary<string, int> numConsumablesUsed = new Dictionary<string, int>();
}
