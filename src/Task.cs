using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// A stage of a mission: a child of the Mission holding the covers, spawn points and waypoints the
// stage is fought with. The hive spawns its enemies under it.
public class Task : MonoBehaviour
{
	// enemies to spawn for this task; when empty the mission's enemiesPerStage is used
	public int enemies;

	public List<Cover> GetPlayerCovers()
	{
		return GetComponentsInChildren<PlayerCover>(true).Cast<Cover>().ToList();
	}

	public List<Cover> GetEnemyCovers()
	{
		return GetComponentsInChildren<EnemyCover>(true).Cast<Cover>().ToList();
	}

	public List<Cover> GetCovers()
	{
		return GetComponentsInChildren<Cover>(true).ToList();
	}

	public List<PlayerDroneSpawn> GetPlayerDroneSpawns()
	{
		return GetComponentsInChildren<PlayerDroneSpawn>(true).ToList();
	}
}
