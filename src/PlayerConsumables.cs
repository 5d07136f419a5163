using UnityEngine;

// What the player uses up during a mission, taken one at a time from the counts of the save: a
// medkit heals fully, a drone is launched to fight beside the player, a revive gets the player back
// up, an ammo pack refills the weapons; scans and point shootings are the HUD's modes. With none
// left, nothing is used. Every use is counted in the mission statistics.
public class PlayerConsumables : MonoBehaviour
{
	private Player _player;

	void Awake()
	{
		_player = GetComponent<Player>();
	}

	public bool Consume(string itemName)
	{
		var owned = Singleton.playerInfo.consumables;
		if (owned.GetConsumableCount(itemName) <= 0)
		{
			return false;
		}

		switch (itemName)
		{
			case "medkit":
			case "revive":
				_player.health = _player.healthTotal;
				break;
			case "drone":
				if (!Drone.Launch(1, null))
				{
					return false;
				}
				break;
			case "ammo":
				ResupplyAmmo.ResupplyAll(_player.inventory);
				break;
		}
		owned.AddConsumable(itemName, -1);

		var used = Singleton.statistics.missionStatistics.numConsumablesUsed;
		int count;
		used.TryGetValue(itemName, out count);
		used[itemName] = count + 1;
		return true;
	}
}
