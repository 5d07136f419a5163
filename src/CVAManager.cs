/*
 * Maps how a mission ended to a placement trigger, then offers that trigger to each placement in
 * turn; the first one that shows ends the search with true.
 */
using UnityEngine;

public class CVAManager : MonoBehaviour
{
	public bool TryShowCVA(Mission.ExitReason exitReason, MissionData mission)
	{
		if (exitReason == Mission.ExitReason.Success)
		{
			return TryShowCVA(CVAPlacementData.Trigger.MissionCompleted, mission);
		}

		if (exitReason == Mission.ExitReason.UserQuit)
		{
			return TryShowCVA(CVAPlacementData.Trigger.MissionQuit, mission);
		}

		// Any exit reason other than success or a user quit counts as a failure.
		return TryShowCVA(CVAPlacementData.Trigger.MissionFailed, mission);
	}

	public bool TryShowCVA(CVAPlacementData.Trigger trigger, MissionData mission = null)
	{
		foreach (CVAPlacementData placementData in Singleton.data.cvaPlacements.Values)
		{
			if (placementData.TryShow(trigger, mission))
			{
				return true;
			}
		}

		// Reached when no placement shows, including when there are none.
		return false;
	}
}
