/// <summary>
/// Lifetime statistics of the player, saved inside StatisticsSave.
/// </summary>
public class GlobalStatistics
{
	public int sessionId;
	public int iapsPurchased;
	public XmlDictionary<string, int> iapsPurchasedById = new XmlDictionary<string, int>();
	/// <summary>Highest tutorial step logged; -1 before the first.</summary>
	public int lastTutorialStepId = -1;
	public int missionsCompleted;
	public XmlDictionary<string, int> missionsCompletedByClass = new XmlDictionary<string, int>();
	public string lastMissionId = string.Empty;
	/// <summary>Upgraded entity ("player" for the suit, else the weapon id) to its last node id.</summary>
	public XmlDictionary<string, string> lastUpgrade = new XmlDictionary<string, string>();
	public XmlDictionary<string, int> numConsumablesUsed = new XmlDictionary<string, int>();
	public XmlDictionary<string, int> adCountByType = new XmlDictionary<string, int>();
	public int accumulatedTotalScore;
	public int previousMaximumTotalScore;
	public int dailyMissionWeapon;
	public int numRateMePrompts;
	public int numRateMeAcceptances;

	public void ReportIAPPurchased(IAPShopItem item)
	{
		iapsPurchased++;
		Add(iapsPurchasedById, item.id, 1);
	}

	public void AddAdCountByType(string adType, int count)
	{
		Add(adCountByType, adType, count);
	}

	/// <summary>
	/// How many ads of this type were shown so far.
	/// </summary>
	public int GetAdFreqByType(string adType)
	{
		int count;
		adCountByType.TryGetValue(adType, out count);
		return count;
	}

	public void Merge(MissionStatistics missionStatistics)
	{
		lastMissionId = missionStatistics.missionId;
		if (missionStatistics.completed)
		{
			missionsCompleted++;
			Add(missionsCompletedByClass, missionStatistics.missionClass, 1);
		}
		foreach (var used in missionStatistics.numConsumablesUsed)
		{
			Add(numConsumablesUsed, used.Key, used.Value);
		}
	}

	private static void Add(XmlDictionary<string, int> counts, string key, int count)
	{
		int old;
		counts.TryGetValue(key, out old);
		counts[key] = old + count;
	}
}
