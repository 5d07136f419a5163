/*
 * Plays missions through the HUD and checks each consumable and suit ability. A test starts the
 * game on its own data folder, taps buttons through Host or UICamera, and advances Engine by
 * frames or seconds. It then reads the player, the enemies, the mission statistics, the screen
 * text and the saved counts. Suit tests call WearAssaultSuit, which starts the host itself, before
 * the mission starts. Every test ends by requiring that Engine recorded no exception, and Dispose
 * resets the engine and deletes the folder.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>In a mission: the consumables the HUD uses up, the friendly drone, the revive and the suit's abilities.</summary>
public class AbilityTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so every test gets its own folder under the temp
	/// path and no save from one test reaches another.
	/// </summary>
	readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	/// <summary>
	/// xUnit calls this after each test. The engine is reset first, then the folder is removed with
	/// everything in it.
	/// </summary>
	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(_data)) Directory.Delete(_data, true);
	}

	/// <summary>
	/// The count held in the player's consumables in memory, unlike Play.Saved, which is given the
	/// data folder.
	/// </summary>
	static int Owned(string item) { return Singleton.playerInfo.consumables.GetConsumableCount(item); }

	/// <summary>
	/// Counts every enemy kill of the current mission, whoever made it.
	/// </summary>
	static int Kills() { return Singleton.statistics.missionStatistics.totalEnemyKills; }

	// The player wears the assault suit with the nodes of its tree done (and their notice seen).
	void WearAssaultSuit(params string[] nodes)
	{
		// Starts the host itself, so callers run this before the mission is started, never after.
		Host.Start(_data);
		Singleton.playerInfo.costumes.AddCostume("suit_assault");
		Singleton.playerInfo.costumes.EquipCostume("suit_assault");
		foreach (var id in nodes)
		{
			// Each node id must exist in tree_assault, or the dictionary lookup throws.
			var node = Singleton.data.upgradeTrees["tree_assault"].GetNode(id);
			node.CompleteUpgrade("suit_assault", true);
			Singleton.playerInfo.upgrades.GetUpgrade("suit_assault", node).completePlayed = true;
		}
	}

	[Fact]
	public void TheRepairButtonUsesTheSavedMedkitsAndIsRefusedAtZero()
	{
		// The HUD starts with two medkits on the repair button.
		Play.StartMission(_data, frames: 90);
		Assert.Contains("RepairButton/Count: 2", Host.Screen());
		Play.Hurt(50);

		// Healing from 50 damage back to full takes one medkit: the count goes from 2 to 1, and
		// the saved count follows.
		Assert.True(Host.Tap("RepairButton"));
		Assert.Equal(Scene.Player.healthTotal, Scene.Player.health);
		Assert.Contains("RepairButton/Count: 1", Host.Screen());
		Assert.Equal(1, Play.Saved(_data, "medkit"));
		// This tap at full health still uses a medkit, since the count is 0 three lines on.
		Host.Tap("RepairButton");
		Play.Hurt(50);
		// With no medkit left the tap does nothing, so the 50 damage stays. Only two uses are
		// counted in the mission statistics.
		Host.Tap("RepairButton");
		Assert.Equal(Scene.Player.healthTotal - 50, Scene.Player.health);
		Assert.Contains("RepairButton/Count: 0", Host.Screen());
		Assert.Equal(2, Singleton.statistics.missionStatistics.numConsumablesUsed["medkit"]);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheDroneFightsTheEnemiesAndItsKillsAreCounted()
	{
		Play.StartMission(_data, frames: 90);

		// After this first tap the saved drone count is already 0.
		Assert.True(Host.Tap("DroneButton"));
		Assert.Equal(0, Play.Saved(_data, "drone"));
		// A second tap leaves a single drone in the scene, as Single below requires.
		Host.Tap("DroneButton");
		var drone = Scene.CharsAll.OfType<Drone>().Single();
		Assert.True(drone.IsFriend());
		// The enemies' hive aims the first enemy at the drone.
		Assert.Same(drone, Mission.Hive.GetTarget(Scene.Enemies.First()));

		// Runs at most 900 frames and stops at the first frame on which the drone has a kill.
		for (int i = 0; i < 30 * 30 && Singleton.statistics.missionStatistics.killsByDrone == 0; i++) Engine.RunFrame();
		Assert.Equal(1, Singleton.statistics.missionStatistics.killsByDrone);
		// The 12 seconds give the result screen time to show the drone kill line.
		Cheat.CompleteMission();
		Engine.RunSeconds(12);
		Assert.Contains("Drone Strike Kill", Host.Screen());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AReviveGetsTheKilledPlayerBackUpOnce()
	{
		Play.StartMission(_data, frames: 90);

		// One point more than the player's health kills him.
		Play.Hurt(Scene.Player.health + 1);
		Engine.RunSeconds(3);
		// Three seconds later the revive has brought him back at full health, the saved revive
		// count is 0 and the mission goes on.
		Assert.True(Scene.Player.IsAlive());
		Assert.Equal(Scene.Player.healthTotal, Scene.Player.health);
		Assert.Equal(0, Play.Saved(_data, "revive"));
		Assert.False(Scene.Mission.IsFinished());

		// A second death is final: the mission ends as failed by the player's death.
		Play.Hurt(Scene.Player.health + 1);
		Engine.RunSeconds(3);
		Assert.Equal(Mission.ExitReason.FailurePlayerKilled, Singleton.game.lastMissionResult);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheDefenseFieldAbsorbsTheEnemiesFireAndWaitsOutItsCooldown()
	{
		WearAssaultSuit("shield");
		Play.StartMission(_data, frames: 90);
		string screen = Host.Screen();
		Assert.Contains("(button) DefenseFieldButton", screen);
		Assert.DoesNotContain("PulseWallButton", screen);
		var player = Scene.Player;

		// While the field is up, 20 damage takes nothing off the health. The button shows a
		// cooldown of 20 seconds.
		Assert.True(Host.Tap("DefenseFieldButton"));
		Assert.True(player.IsDefenseFieldActive());
		float health = player.health;
		Play.Hurt(20);
		Assert.Equal(health, player.health);
		Assert.Contains("DefenseFieldButton/Cooldown: 20", Host.Screen());

		// Timing: the field is down after 7 seconds, and a tap then is refused. 14 more seconds
		// make 21 since the first tap, past the 20-second cooldown, so the next tap raises the
		// field again.
		Engine.RunSeconds(7);
		Assert.False(player.IsDefenseFieldActive());
		Host.Tap("DefenseFieldButton");
		Assert.False(player.IsDefenseFieldActive());
		Engine.RunSeconds(14);
		Host.Tap("DefenseFieldButton");
		Assert.True(player.IsDefenseFieldActive());
		// (the field is let run out: destroyed with the game while up, it reaches for the HUD already gone)
		Engine.RunSeconds(7);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ThePulseWallHurtsTheEnemiesAndWaitsOutItsCooldown()
	{
		WearAssaultSuit("shield", "pulse");
		Play.StartMission(_data, frames: 90);
		var enemies = Scene.Enemies;

		// The enemies are captured before the pulse so that the same ones are checked after it.
		// Each loses 25 from its full health.
		Assert.True(Host.Tap("PulseWallButton"));
		Engine.RunSeconds(3);
		Assert.All(enemies, e => Assert.Equal(e.healthTotal - 25, e.health));
		// After 3 seconds the cooldown shows 2, and a tap then is refused: the enemies' summed
		// health does not change.
		Assert.Contains("PulseWallButton/Cooldown: 2", Host.Screen());
		float health = enemies.Sum(e => e.health);
		Host.Tap("PulseWallButton");
		Engine.RunSeconds(3);
		Assert.Equal(health, enemies.Sum(e => e.health));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void HostileResponseRaisesThePlayersDamageForItsDuration()
	{
		WearAssaultSuit("charge", "hostile");
		Play.StartMission(_data, frames: 90);

		Assert.True(Host.Tap("HostileResponseButton"));
		// A damage of 10 becomes 12.5, so the damage is raised by a quarter.
		Assert.Equal(12.5f, Scene.Player.ModifyDamageToEnemies(10));
		// After 9 seconds the effect is over, and the button still refuses a tap.
		Engine.RunSeconds(9);
		Assert.False(Scene.Player.IsHostileResponseActive());
		Host.Tap("HostileResponseButton");
		Assert.False(Scene.Player.IsHostileResponseActive());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheRocketStrikeLaunchesTheSuitsRocketsAtTheEnemies()
	{
		WearAssaultSuit("rockets");
		Play.StartMission(_data, frames: 90);
		// The button is tapped through UICamera on its game object, found under the HUD by name.
		var button = Singleton.nui.hud.transform.Find("RocketStrikeButton").gameObject;

		Assert.True(UICamera.Tap(button));
		// Four rockets fly and kill two enemies within 3 seconds. A second tap launches none, and
		// the kill count stays at 2.
		Assert.Equal(4, UnityEngine.Object.FindObjectsOfType<Rocket>().Length);
		Engine.RunSeconds(3);
		Assert.Equal(2, Kills());
		UICamera.Tap(button);
		Assert.Empty(UnityEngine.Object.FindObjectsOfType<Rocket>());
		Engine.RunSeconds(3);
		Assert.Equal(2, Kills());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ARocketStrikeWithARocketLeftOverWhileEveryEnemyCoverIsHeldLaunchesAtTheEnemies()
	{
		// a suit whose strike takes three targets, a rocket each, and the fourth at a free cover
		WearAssaultSuit("rockets");
		((UpgradeTreeData.CostumeNodeData)Singleton.data.upgradeTrees["tree_assault"].GetNode("rockets")).rocketStrikeTargetsCount = 3;
		// The node's target count was changed in the data, so the suit's upgrades are refreshed to
		// take it up before the mission.
		Singleton.data.RefreshUpgrades("suit_assault");
		Play.OpenMission(_data, "daily_1");
		Assert.True(Host.Tap("Right/InfoPanel/StartButton"));
		Engine.RunFrames(90);
		// Precondition: on daily_1, after 90 frames, every enemy cover is occupied.
		Assert.All(Scene.Mission.GetCovers(Mission.CoverFilter.Enemy), c => Assert.True(Scene.Hive.IsCoverOccupied(c)));

		Assert.True(UICamera.Tap(Singleton.nui.hud.transform.Find("RocketStrikeButton").gameObject));
		// Three rockets fly, one for each target. No rocket goes to a cover, since none is free.
		Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<Rocket>().Length);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void GoldenDronesAreDronesWithTheSuitsDamageAndAmmo()
	{
		WearAssaultSuit("rockets", "drones");
		Play.StartMission(_data, frames: 90);

		// Two taps, as in the plain drone test, give one drone.
		Assert.True(Host.Tap("GoldenDronesButton"));
		Host.Tap("GoldenDronesButton");
		var drone = Scene.CharsAll.OfType<Drone>().Single();
		// The golden drone takes damage modifier 1.5 and electric ammo, and the owned drone count
		// stays at 1, so the plain drone item is not used.
		Assert.Equal(1.5f, drone.damageMod);
		Assert.Equal(WeaponData.AmmoType.Electric, drone.GetComponentInChildren<Firearm>().ammunition);
		Assert.Equal(1, Owned("drone"));
		Assert.Empty(Engine.exceptions);
	}
}
