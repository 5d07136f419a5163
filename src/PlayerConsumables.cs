using UnityEngine;

// What the player uses up during a mission: a medkit heals fully, an ammo pack refills the
// weapons; every use is counted in the mission statistics.
public class PlayerConsumables : MonoBehaviour
{
	private Player _player;

	void Awake()
	{
		_player = GetComponent<Player>();
	}

	public void Consume(string itemName)
	{
		var used = Singleton.statistics.missionStatistics.numConsumablesUsed;
		int count;
		used.TryGetValue(itemName, out count);
		used[itemName] = count + 1;

		switch (itemName)
		{
			case "medkit":
				_player.health = _player.healthTotal;
				break;
			case "ammo":
				ResupplyAmmo.ResupplyAll(_player.inventory);
				break;
		}
	}
}
