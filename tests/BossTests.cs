using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>Story bosses (the mech, the tank, the helicopter) and hostages: their missions from the map, the
/// cut scene, the fight and its end; a hostage mission's rescue.</summary>
public class BossTests : IDisposable
{
	readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
	readonly List<string> _shots = new List<string>();

	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(_data)) Directory.Delete(_data, true);
	}

	// the mission as the map offers it once the missions before it are won, then what START and the
	// briefing lead to (tier 2 asks for a better loadout first); a boss comes alone, in a single stage
	// without soldiers; the fight's chances are seeded; the weapons fired are recorded
	Character StartMission(string id, params string[] before)
	{
		Host.Start(_data);
		foreach (var m in before) Singleton.data.missions[m].Complete();
		var mission = Singleton.data.missions[id];
		if (!string.IsNullOrEmpty(mission.storyBoss)) { mission.stages = "1"; mission.enemiesPerStage = 0; }
		// hostage missions come on the map after five story missions
		if (id.StartsWith("hostage")) Singleton.statistics.globalStatistics.missionsCompletedByClass["story"] = 5;
		Play.OpenMission(_data, id);
		UnityEngine.Random.seed = 14;
		Singleton.game.GoToGameLevel(Singleton.data.missions[id], false, Mission.Difficulty.Normal);
		Engine.RunFrames(30);
		Singleton.events.onWeaponShot += (c, w) => _shots.Add(w.name);
		return Scene.Enemies.FirstOrDefault(e => e.IsBoss());
	}

	// the boss's cut scene popup: its name, portrait and the poster's text; the boss cannot be hurt meanwhile
	static void SeeCutScene(Character boss, string name, string image)
	{
		for (int i = 0; i < 300 && !Host.Screen().Contains("NameLabel: " + name); i++) Engine.RunFrame();
		Assert.Contains("[BossCutscenePopup(Clone)]\n  Title/Label: WANTED\n  NameLabel: " + name, Host.Screen());
		Assert.Equal(image, Singleton.nui.windowManager.FindActiveWindowOfType<BossCutscenePopup>().transform.Find("Portrait").GetComponent<UITexture>().mainTexture.name);
		Assert.True(boss.isInvulnerable);
		Engine.RunSeconds(6);
		Assert.DoesNotContain("BossCutscenePopup", Host.Screen());
		Assert.False(boss.isInvulnerable);
	}

	// the player holds the HUD's fire button, out of cover, with the sight up in the air until the done
	// test passes, then on the boss's hit box until the mission ends; the kill camera is seen when it runs
	static bool ShootUntilWon(Character boss, string hitBox, Func<bool> done = null)
	{
		bool killCam = false;
		Assert.True(Host.Press("FireButton"));
		for (int i = 0; i < 60 * 30 && done != null && !done(); i++)
		{
			Singleton.nui.hud.sightViewportPosition = new Vector2(0.5f, 0.95f);
			Engine.RunFrame();
		}
		for (int i = 0; i < 3000 && !Scene.Mission.IsFinished(); i++)
		{
			Singleton.nui.hud.sightViewportPosition = Scene.MainCamera.WorldToViewportPoint(boss.transform.Find(hitBox).position);
			Engine.RunFrame();
			killCam |= BulletCamera.isBulletCameraExists;
		}
		Host.Release("FireButton");
		Assert.Equal(Mission.ExitReason.Success, Singleton.game.lastMissionResult);
		Assert.False(boss.IsAlive());
		// the slow motion of the kill camera ends
		Engine.RunSeconds(5);
		return killCam;
	}

	[Fact]
	public void TheMechBossShowsItsCutSceneAndDiesToTheKillCamera()
	{
		var boss = StartMission("story_1_2", "story_1_1");
		Assert.Equal("mech_boss", boss.data.id);
		SeeCutScene(boss, "Heavy Mech", "mech");
		Assert.True(ShootUntilWon(boss, "Hitbox"));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheTankWalksItsPlacesFiresAndHurtsThePlayerAndItsDeathWinsTheMission()
	{
		var tank = StartMission("story_2_2", "story_1_1", "story_1_2", "story_2_1");
		var places = Scene.Mission.GetCurrentTask().GetComponentsInChildren<ChickenPlace>().Select(p => p.transform.position).ToList();
		var reached = new HashSet<Vector3>();
		bool hurt = false;
		SeeCutScene(tank, "Factory Guardian", "tank");
		// (no kill camera: Character gives it to bots and drones only)
		Assert.False(ShootUntilWon(tank, "Chassis/MainTurret", () =>
		{
			reached.UnionWith(places.Where(p => Vector3.Distance(p, tank.transform.position) <= 2.5f));
			hurt |= Scene.Player.health < Scene.Player.healthTotal;
			return reached.Count > 1 && hurt && _shots.Contains("TankMachinegun") && _shots.Contains("TankCannon");
		}));
		// the tank moves on between its places
		Assert.True(reached.Count > 1 && hurt);
		Assert.Contains("TankCannon", _shots);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheHelicopterShowsItsCutSceneFliesToAttackAndItsDeathWinsTheMission()
	{
		var helicopter = StartMission("story_2_3", "story_1_1", "story_1_2", "story_2_1", "story_2_2");
		SeeCutScene(helicopter, "Gunship", "helicopter");
		for (int i = 0; i < 60 * 30 && Scene.Player.health == Scene.Player.healthTotal; i++) Engine.RunFrame();
		Assert.True(helicopter.transform.position.y > 3);
		Assert.Contains(_shots, s => s.StartsWith("Helicopter"));
		Assert.True(Scene.Player.health < Scene.Player.healthTotal);
		// climbing at 2 m/s, it lets go the bank that turning asks for
		var velocity = helicopter.rigidbody.velocity;
		helicopter.rigidbody.velocity = new Vector3(0, 2, 0);
		Assert.Equal(5f, (float)typeof(Helicopter).GetMethod("YawRollCorrection", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(helicopter, new object[] { 5f, 40f }));
		helicopter.rigidbody.velocity = velocity;
		ShootUntilWon(helicopter, "Body");
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void WarehouseBringsItsSoldiersFirstAndTheMechInItsSecondStageAfterThePlayerMovedOn()
	{
		Host.Start(_data);
		Singleton.data.missions["story_1_1"].Complete();
		Play.StartMission(_data, "story_1_2");
		var first = Scene.Mission.GetCurrentTask();
		Assert.NotEmpty(Scene.Enemies);
		Assert.DoesNotContain(Scene.Enemies, e => e.IsBoss());

		Play.ShootEverything(() => Scene.Enemies.Any(e => e.IsBoss()));
		var boss = Scene.Enemies.Single(e => e.IsBoss());
		// the player walks on to the second task's covers
		for (int i = 0; i < 30 * 30 && Scene.Player.GetCoverAny() == null; i++) Engine.RunFrame();

		var second = Scene.Mission.GetCurrentTask();
		Assert.NotEqual(first, second);
		Assert.Equal(second.transform, boss.transform.parent);
		Assert.Contains(Scene.Player.GetCoverAny(), second.GetPlayerCovers());
		Assert.False(Scene.Mission.IsFinished());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AHostageMissionBringsItsHostagesAndWinningTheStageRescuesThem()
	{
		StartMission("hostage_1_1");
		var hostages = Scene.CharsAll.OfType<Hostage>().ToList();
		Assert.Equal(2, hostages.Count);
		Assert.All(hostages, h => Assert.True(h.IsFriend()));

		Play.ShootEverything();

		Assert.Equal(Mission.ExitReason.Success, Singleton.game.lastMissionResult);
		Assert.Equal(2, Scene.Score.GetScoreHistory().Count(r => r.message == "hostage rescued" && r.score == 150));
		Assert.Empty(Engine.exceptions);
	}
}
