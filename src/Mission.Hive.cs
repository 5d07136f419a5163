using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public partial class Mission
{
	// The enemy side of a mission: spawns the enemies of the current task from the mission's enemy
	// data, picks targets, keeps the covers they hold and counts the damage planned, dealt and taken.
	public class Hive : MonoBehaviour
	{
		public class EnemyInfo
		{
			public EnemyData data;

			// A character placed in the scene rather than spawned: its data row has its object's name.
			public static EnemyInfo PrePlaced(GameObject gameObject)
			{
				EnemyData data;
				if (!Singleton.data.enemies.TryGetValue(gameObject.name, out data))
				{
					data = Singleton.data.enemies.Values.First(e => e.name == gameObject.name);
				}
				return new EnemyInfo { data = data };
			}
		}

		// damage taken by the player's side and dealt by it, to characters and to covers
		public float realDamage;
		public float dealtDamage;
		public float realDamageCover;
		public float dealtDamageCover;
		// damage the enemies planned to deal
		public float plannedDamage;

		private readonly Dictionary<Character, Cover> _covers = new Dictionary<Character, Cover>();
		private readonly Dictionary<Character, float> _snipers = new Dictionary<Character, float>();
		private Task _task;
		private int _toSpawn;

		// The nearest living character of the other side. Enemies go for a friendly drone first,
		// then the player.
		public static Character GetTarget(Character character)
		{
			if (!Scene.Exists())
			{
				return null;
			}

			var opponents = Scene.CharsAll.Where(c => c && c != character && c.IsAlive() && !c.IsSameGroupAs(character)).ToList();
			if (character.IsEnemy())
			{
				Character drone = opponents.FirstOrDefault(c => c is Drone);
				if (drone) return drone;
				if (Scene.Player && Scene.Player.IsAlive()) return Scene.Player;
			}
			return opponents.OrderBy(c => (c.transform.position - character.transform.position).sqrMagnitude).FirstOrDefault();
		}

		public bool IsCoverOccupied(Cover cover)
		{
			return _covers.Any(kv => kv.Key && kv.Key.IsAlive() && kv.Value == cover);
		}

		public void StartSnipering(Character sniper, float duration)
		{
			_snipers[sniper] = Time.time + duration;
		}

		public void StopSnipering(Character sniper)
		{
			_snipers.Remove(sniper);
		}

		// Starts the enemies of a task: count of them in all, at most the mission's enemiesOnScreen
		// alive at once.
		public void StartTask(Task task, int count)
		{
			_task = task;
			_toSpawn = count;
			// the story boss comes in the last stage, hostagesPerStage hostages in every stage
			MissionData mission = Scene.Mission.mission;
			if (!string.IsNullOrEmpty(mission.storyBoss) && Scene.Mission._taskIndex == Scene.Mission._tasks.Count - 1)
			{
				Spawn(mission.storyBoss, task.gameObject);
			}
			var hostages = Singleton.data.enemies.Values.Where(e => e.HasMod("hostage")).Select(e => e.id).ToList();
			for (int i = 0; i < mission.hostagesPerStage; i++)
			{
				Spawn(Util.RandomFrom(hostages), task.gameObject);
			}
			SpawnMore();
		}

		// No enemy of the task is left to spawn or alive.
		public bool IsTaskCleared()
		{
			return _toSpawn <= 0 && Scene.Enemies.Count == 0;
		}

		void Update()
		{
			if (_task != null && !Scene.Mission.IsFinished() && Util.DoRarely(this, "spawn", 1f))
			{
				SpawnMore();
			}
		}

		// Enemies come while the task has a free enemy cover for them (or has no enemy covers).
		private void SpawnMore()
		{
			MissionData mission = Scene.Mission.mission;
			int onScreen = mission.enemiesOnScreen > 0 ? mission.enemiesOnScreen : 3;
			List<Cover> covers = _task.GetEnemyCovers();
			while (_toSpawn > 0 && Scene.Enemies.Count < onScreen && (covers.Count == 0 || covers.Any(c => !IsCoverOccupied(c))))
			{
				_toSpawn--;
				Spawn(PickEnemy(mission), _task.gameObject);
			}
		}

		private string PickEnemy(MissionData mission)
		{
			var ids = Util.HumanListToList(mission.enemiesVariety ?? string.Empty)
				.Where(id => Singleton.data.enemies.ContainsKey(id)).ToList();
			if (ids.Count == 0)
			{
				ids = Singleton.data.enemies.Values.Where(e => !e.HasMod("hostage") && !e.HasMod("boss") && e.models != null && e.models != string.Empty && e.id != "Player")
					.Select(e => e.id).ToList();
			}
			return Util.RandomFrom(ids);
		}

		// Spawns an enemy by its data id under parent, in a free enemy cover of the current task, else
		// in any of its enemy covers, else where parent is.
		public Character Spawn(string enemyId, GameObject parent)
		{
			EnemyData data = Singleton.data.enemies[enemyId];
			string model = Util.RandomFrom(Util.HumanListToList(data.models));
			GameObject prefab = Resources.Load<GameObject>("Enemies/" + model);

			Task task = Scene.Mission.GetCurrentTask();
			List<Cover> covers = task != null ? task.GetEnemyCovers() : new List<Cover>();
			// a hostage takes no cover: it is held 2 m behind one of the enemies' covers
			bool hostage = data.HasMod("hostage");
			Cover cover = (hostage ? null : covers.FirstOrDefault(c => !IsCoverOccupied(c))) ?? Util.RandomFrom(covers);
			Vector3 position = cover != null ? cover.inside.position - (hostage ? 2 * cover.transform.forward : Vector3.zero) : parent.transform.position;
			Quaternion rotation = cover != null ? cover.inside.rotation : parent.transform.rotation;

			GameObject go = Instantiate(prefab, position, rotation) as GameObject;
			go.transform.parent = parent.transform;
			go.name = enemyId;
			Character character = go.GetComponent<Character>();
			character.Init(new EnemyInfo { data = data });

			if (cover != null && !hostage && character is Human)
			{
				_covers[character] = cover;
				(character as Human).TeleportIntoCover(cover);
			}
			return character;
		}
	}
}
