/*
 * Each test drives a seeded mission frame by frame through the Host and Engine helpers and checks
 * what the soldiers' fire does to the player, the player's cover and the mission's result. Each
 * test has its own data folder. Dispose resets the engine's shared state and deletes that folder,
 * so no test inherits another's save or scene. LeanOut is the shared way to put the player in the
 * line of fire without hurting anyone.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>The soldiers' fire: their cycle from cover, the player's cover and the player's death, the difficulty.</summary>
public class EnemyFireTests : IDisposable
{
	/// <summary>
	/// The GUID keeps the folder unique, and xUnit builds a new instance for each test, so each
	/// test gets a folder of its own.
	/// </summary>
	readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(_data)) Directory.Delete(_data, true);
	}

	// the player leans out, holding the HUD's fire button with the sight on the sky
	static void LeanOut()
	{
		// The sight at the top centre of the viewport (0.5, 0.95) sends the player's shots into
		// the sky, so no soldier is hit and only incoming fire is measured.
		Singleton.nui.hud.sightViewportPosition = new Vector3(0.5f, 0.95f, 0);
		Assert.True(Host.Press("FireButton"));
	}

	[Fact]
	public void SoldiersFireInCyclesFromCoverAndWearThePlayersCoverAwayBeforeHittingHim()
	{
		Play.StartMission(_data, seed: 12);
		var bot = (Bot)Scene.Enemies.First();
		while (!Scene.Player.IsCoveredIn()) Engine.RunFrame();
		Engine.RunFrame();
		// Single() also asserts that the player's cover has exactly one destructible; the test
		// fails on none or several.
		var wall = Scene.Player.GetCover().GetDestructibles().Single();
		bool coverLost = false;
		Scene.Player.onCurrentCoverDestroyed += h => coverLost = true;
		float health = Scene.Player.health;

		// a frame a letter: c covered in, s shooting, o out of cover otherwise
		var cycle = new StringBuilder();
		for (int i = 0; i < 15 * 30; i++)
		{
			Engine.RunFrame();
			cycle.Append(bot.IsCoveredIn() ? 'c' : bot.isShooting ? 's' : 'o');
			// A shooting soldier must aim at the wall's centre, not at the player, while the
			// player stays covered.
			Assert.True(!bot.isShooting || bot.shootingTo == wall.center);
		}
		// Matches finds the pattern anywhere in the 450 letters, so 15 seconds must hold one full
		// cycle and the start of the next.
		Assert.Matches("s+o+c+o+s+o+c+", cycle.ToString());
		Assert.True(Scene.Player.IsCoveredIn());
		Assert.Equal(health, Scene.Player.health);
		// The wall has been hit but still stands, with 1 to 90 hit points left.
		Assert.InRange(wall.hitPoints, 1, 90);

		for (int i = 0; i < 60 * 30 && !wall.IsDestroyed(); i++) Engine.RunFrame();
		Assert.True(coverLost);
		Engine.RunSeconds(10);
		Assert.True(Scene.Player.IsCoveredIn());
		// Ten seconds after the wall falls, the player has been hurt by at least 1 point but is
		// still alive.
		Assert.InRange(Scene.Player.health, 1, health - 1);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ThePlayerLeftOutOfCoverIsShotDeadAndTheMissionFails()
	{
		Play.StartMission(_data, seed: 12);
		int soft = Singleton.playerInfo.stats.softCurrency;
		LeanOut();

		Engine.RunSeconds(5);
		// Five seconds in the open hurt the player without killing him.
		Assert.InRange(Scene.Player.health, 1, 99);
		for (int i = 0; i < 60 * 30 && !Host.Screen().Contains("[MissionResultPopup(Clone)]"); i++) Engine.RunFrame();

		Assert.Contains("Label2: FAILED", Host.Screen());
		Assert.Equal(Mission.ExitReason.FailurePlayerKilled, Singleton.game.lastMissionResult);
		Assert.True(Scene.Player.health <= 0);
		// With the sight in the sky, the player kills no one.
		Assert.Equal(0, Singleton.statistics.missionStatistics.totalEnemyKills);
		for (int i = 0; i < 10 * 30 && !Host.Screen().Contains("[MissionFinalPopup(Clone)]"); i++) Engine.RunFrame();
		Engine.RunSeconds(6);
		// A failed mission still pays 34 soft currency, shown in the format UIUtil gives it, and
		// the balance rises by that amount on the way home.
		Assert.Contains("All/RewardsBlock/Reward1Label: " + UIUtil.FormatScCurrencyString(34, true), Host.Screen());
		Assert.True(Host.Tap("CONTINUE"));
		Engine.RunFrames(60);
		Assert.Equal("Home", Application.loadedLevelName);
		Assert.Equal(soft + 34, Singleton.playerInfo.stats.softCurrency);
		Assert.False(Singleton.playerInfo.missions.IsMissionCompleted("story_1_1"));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void HeaviesNowAndThenThrowAGrenadeThatExplodesAtThePlayersCover()
	{
		// the daily mission (grunts and heavies) starts from the map without a briefing
		Play.OpenMission(_data, "daily_1");
		// The seed is set after the map opens but before START, so the fight's random draws repeat
		// on every run.
		UnityEngine.Random.seed = 5;
		Assert.True(Host.Tap("Right/InfoPanel/StartButton"));
		int thrown = 0;
		Singleton.events.onWeaponShot += (c, w) => thrown += w.name == "GrenadeLauncher" ? 1 : 0;
		DamageInfo blast = null;
		// This keeps the latest explosion that hurt the player; any other damage leaves blast as
		// it was.
		Singleton.events.onDamage += (from, to, info) => blast = to is Player && info is ExplosionInfo ? info : blast;
		// the grenade flies off its aim by the launcher's spread: across it, not only up
		float spread = -1;
		for (int i = 0; i < 30 * 30 && blast == null; i++)
		{
			Engine.RunFrame();
			var grenade = UnityEngine.Object.FindObjectOfType<ExplosiveProjectile>();
			// The spread is measured once, on the first frame a grenade exists, in the horizontal
			// plane only.
			if (spread < 0 && grenade) spread = Vector3.Angle(Util.ZeroY(grenade.rigidbody.velocity), Util.ZeroY(grenade.transform.forward));
		}

		Assert.Equal(1, thrown);
		// The grenade is off its aim by 0.01 to 1 degree.
		Assert.InRange(spread, 0.01f, 1);
		Assert.True(blast.source.IsGrenadier());
		// The blast's centre lies within 1 m of the centre of the player's cover.
		Assert.InRange(Vector3.Distance((blast as ExplosionInfo).epicenter, Scene.Player.GetCover().GetDestructibles().Single().center), 0, 1);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AtHardTheSoldiersAreTougherAndHurtMoreAndTheHardRewardIsPaid()
	{
		// Each call resets the engine and starts the host again with seed 12, so both difficulties
		// begin from the same state. Health lost is counted from 100.
		float HealthLost(Mission.Difficulty difficulty)
		{
			Engine.Reset();
			Host.Start(_data);
			UnityEngine.Random.seed = 12;
			// what the difficulty selector and START lead to
			Singleton.game.GoToGameLevel(Singleton.data.missions["training_1_a"], false, difficulty);
			Engine.RunFrames(60);
			LeanOut();
			Engine.RunSeconds(12);
			Host.Release("FireButton");
			return 100 - Scene.Player.health;
		}

		float normal = HealthLost(Mission.Difficulty.Normal);
		// Hard must cost the player more than 1.2 times Normal's loss, and Normal must cost
		// something.
		Assert.True(HealthLost(Mission.Difficulty.Hard) > normal * 1.2f);
		Assert.True(normal > 0);
		// Scene.Enemies is now the Hard run's scene: each soldier has 40 × 1.5 = 60 health.
		Assert.All(Scene.Enemies, e => Assert.Equal(40 * 1.5f, e.healthTotal));
		int soft = Singleton.playerInfo.stats.softCurrency;

		Play.ShootEverything();

		Assert.Equal(Mission.ExitReason.Success, Singleton.game.lastMissionResult);
		// Hard's reward is 30 xp and 200 soft currency.
		Assert.Equal(30, Singleton.game.lastMissionReward.xp);
		Assert.Equal(soft + 200, Singleton.playerInfo.stats.softCurrency);
		Assert.Empty(Engine.exceptions);
	}
}
