using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// The mission of a game scene: its data and difficulty, its tasks (child Task objects, fought in
// order), the covers of the current task and the time limit. It counts the dead the characters
// report, moves on from task to task, completes or fails the mission and raises the mission
// events.
public partial class Mission : MonoBehaviour
{
	public enum Difficulty
	{
		Easy,
		Normal,
		Hard
	}

	public enum ExitReason
	{
		Success,
		FailurePlayerKilled,
		FailureFriendKilled,
		FailureOutOfTime,
		UserQuit
	}

	public enum CoverFilter
	{
		Friendly,
		Enemy,
		Player
	}

	public float introDuration = 1.5f;

	public MissionData mission { get; private set; }
	public Difficulty difficulty { get; private set; }
	public float timeLimit { get; set; }
	public float startTime { get; private set; }
	public float spentTime { get; private set; }
	public bool canQuit { get; private set; }

	private List<Task> _tasks;
	private int _taskIndex = -1;
	private bool _finished;

	public static bool IsSuccess(ExitReason reason)
	{
		return reason == ExitReason.Success;
	}

	public static bool IsFailure(ExitReason reason)
	{
		return reason == ExitReason.FailurePlayerKilled || reason == ExitReason.FailureFriendKilled || reason == ExitReason.FailureOutOfTime;
	}

	void Awake()
	{
		mission = Singleton.game.lastMission;
		difficulty = Singleton.game.lastDifficulty;
		timeLimit = mission.durationTotal;
		canQuit = !Tutorial.IsRunning();
		_tasks = GetComponentsInChildren<Task>(true).ToList();
	}

	IEnumerator Start()
	{
		startTime = Time.time;

		// characters placed in the scene are started here; spawned ones are started by the hive
		foreach (var character in FindObjectsOfType<Character>())
		{
			if (!Scene.CharsAll.Contains(character))
			{
				character.Init(null);
			}
		}

		GameAnalytics.LogMissionStarted(mission);
		Singleton.events.onMissionStarted(mission);
		NextTask();

		// the intro: the player poses in the starting cover, then the fight begins
		if (Scene.Player)
		{
			Scene.Player.PlayWin(true);
			yield return new WaitForSeconds(introDuration);
			if (Scene.Player && Scene.Player.IsPosing())
			{
				Scene.Player.StopWin();
			}
		}
	}

	void Update()
	{
		if (_finished)
		{
			return;
		}

		spentTime = Time.time - startTime;
		if (timeLimit > 0 && spentTime > timeLimit)
		{
			if (mission.IsSurvival())
				MissionCompleted();
			else
				MissionFailed(ExitReason.FailureOutOfTime);
		}
	}

	public bool IsFinished()
	{
		return _finished;
	}

	public bool IsRobotMission()
	{
		var ids = Util.HumanListToList(mission.enemiesVariety ?? string.Empty).Where(id => Singleton.data.enemies.ContainsKey(id)).ToList();
		return ids.Count > 0 && ids.All(id => Singleton.data.enemies[id].HasMod("robot"));
	}

	// difficulty modifiers

	public float HealthMod()
	{
		return difficulty == Difficulty.Easy ? 0.75f : difficulty == Difficulty.Hard ? 1.5f : 1;
	}

	public float PainMod()
	{
		return difficulty == Difficulty.Easy ? 1.5f : difficulty == Difficulty.Hard ? 0.5f : 1;
	}

	// the share added to the enemies' aiming time; snipers get twice the change
	public float PreShootTimeMod(bool sniper)
	{
		float mod = difficulty == Difficulty.Easy ? 0.25f : difficulty == Difficulty.Hard ? -0.25f : 0;
		return sniper ? mod * 2 : mod;
	}

	// Scales enemy damage by the difficulty and by how the player's firepower compares with the
	// firepower the mission asks for.
	public float AutoBalance(float damage)
	{
		float mod = difficulty == Difficulty.Easy ? 0.75f : difficulty == Difficulty.Hard ? 1.25f : 1;
		WeaponData weapon = Singleton.playerInfo.weapons.GetEquippedWeaponData();
		if (weapon != null && weapon.power > 0 && mission.power > 0)
		{
			mod *= Mathf.Clamp(mission.power / weapon.power, 0.5f, 2f);
		}
		return damage * mod;
	}

	// tasks and waves

	public Task GetCurrentTask()
	{
		return _taskIndex >= 0 && _taskIndex < _tasks.Count ? _tasks[_taskIndex] : null;
	}

	public WaveData GetCurrentWave()
	{
		int stage = Mathf.Max(_taskIndex, 0) + 1;
		var waves = Singleton.data.waves.Values;
		return waves.FirstOrDefault(w => w.stage == stage) ?? waves.First();
	}

	public List<Cover> GetCovers(CoverFilter filter)
	{
		Task task = GetCurrentTask();
		if (task == null)
		{
			return new List<Cover>();
		}
		switch (filter)
		{
			case CoverFilter.Player: return task.GetPlayerCovers();
			case CoverFilter.Enemy: return task.GetEnemyCovers();
			default: return task.GetCovers().Where(c => !(c is EnemyCover)).ToList();
		}
	}

	// From the player's covers towards the enemies' ones, flat.
	public Vector3 FightingDir()
	{
		var own = GetCovers(CoverFilter.Player);
		var enemy = GetCovers(CoverFilter.Enemy);
		if (own.Count > 0 && enemy.Count > 0)
		{
			Vector3 from = own.Aggregate(Vector3.zero, (s, c) => s + c.transform.position) / own.Count;
			Vector3 to = enemy.Aggregate(Vector3.zero, (s, c) => s + c.transform.position) / enemy.Count;
			Vector3 dir = Util.ZeroY(to - from);
			if (dir.sqrMagnitude > 0.0001f)
			{
				return dir.normalized;
			}
		}
		Task task = GetCurrentTask();
		return Util.ZeroY(task != null ? task.transform.forward : transform.forward).normalized;
	}

	private void NextTask()
	{
		_taskIndex++;
		Task task = GetCurrentTask();
		if (task == null)
		{
			MissionCompleted();
			return;
		}

		int count = task.enemies > 0 ? task.enemies : mission.enemiesPerStage;
		Scene.Hive.StartTask(task, count);
		Singleton.events.onTaskChanged(task);
	}

	// messages

	// A task is done once its enemies are all dead; the cheat sends this to skip one.
	void OnTaskCompleted()
	{
		if (_finished)
		{
			return;
		}
		Singleton.events.onStageCompleted(_taskIndex + 1);
		NextTask();
	}

	void OnCharacterDead(Character character)
	{
		if (_finished)
		{
			return;
		}

		if (character is Player)
		{
			MissionFailed(ExitReason.FailurePlayerKilled);
		}
		else if (character is Hostage || (character.IsFriend() && !(character is Drone)))
		{
			MissionFailed(ExitReason.FailureFriendKilled);
		}
		else if (character.IsEnemy())
		{
			if (Scene.Hive.IsTaskCleared())
			{
				OnTaskCompleted();
			}
		}
	}

	void MissionCompleted()
	{
		if (Scene.Player && Scene.Player.IsAlive())
		{
			Scene.Player.PlayWin(false);
		}
		Finish(ExitReason.Success);
	}

	void MissionFailed(ExitReason reason)
	{
		Finish(reason);
	}

	public void QuitMission()
	{
		Finish(ExitReason.UserQuit);
	}

	private void Finish(ExitReason reason)
	{
		if (_finished)
		{
			return;
		}
		_finished = true;
		spentTime = Time.time - startTime;
		GameAnalytics.LogMissionExit(mission, reason);
		Singleton.events.onMissionFinished(reason, mission, difficulty);

		if (reason == ExitReason.UserQuit)
		{
			Singleton.game.GoToHome();
		}
		else
		{
			StartCoroutine(ShowResult(IsFailure(reason)));
		}
	}

	// "MISSION COMPLETE/FAILED", then the final popup; closing it goes home.
	private IEnumerator ShowResult(bool fail)
	{
		MissionResultPopup result = MissionResultPopup.Open();
		result.Init(fail);
		while (result && result.IsAnimationPlaying())
		{
			yield return null;
		}
		if (result)
		{
			result.Close();
		}

		MissionFinalPopup final = MissionFinalPopup.Open();
		final.onClose = () => Singleton.game.GoToHome();
		final.Init(fail);
	}
}
