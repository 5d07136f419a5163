using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>In a mission: the consumables the HUD uses up, the friendly drone, the revive and the suit's abilities.</summary>
public class AbilityTests : IDisposable
{
	readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(_data)) Directory.Delete(_data, true);
	}

	static int Owned(string item) { return Singleton.playerInfo.consumables.GetConsumableCount(item); }

	// The player wears the assault suit with the nodes of its tree done.
	void WearAssaultSuit(params string[] nodes)
	{
		Host.Start(_data);
		Singleton.playerInfo.costumes.AddCostume("suit_assault");
		Singleton.playerInfo.costumes.EquipCostume("suit_assault");
		foreach (var node in nodes)
			Singleton.data.upgradeTrees["tree_assault"].GetNode(node).CompleteUpgrade("suit_assault", true);
	}

	// Home → MISSIONS → the first story mission, through its briefing; the intro is waited out
	void StartMission()
	{
		if (!Singleton.Exists()) Host.Start(_data);
		Assert.True(Host.Tap("Buttons/MissionsButton"));
		Host.Tap("OK");
		var icon = Home.instance.mapView.transform.Find("Tier1/story").GetComponentInChildren<MapIcon>();
		Assert.True(UICamera.Tap(icon.gameObject));
		Engine.RunFrames(30);
		Assert.True(Host.Tap("Right/InfoPanel/StartButton"));
		Engine.RunFrames(30);
		Assert.True(Host.Tap("Center/StartButton"));
		Engine.RunSeconds(3);
	}

	[Fact]
	public void TheDroneFightsTheEnemiesAndItsKillsAreCounted()
	{
		StartMission();
		Assert.Equal(1, Owned("drone"));

		Assert.True(Scene.Player.Consume("drone"));
		Assert.Equal(0, Owned("drone"));
		Assert.False(Scene.Player.Consume("drone"));
		var drone = Scene.CharsAll.OfType<Drone>().Single();
		Assert.True(drone.IsFriend());
		Assert.Same(drone, Mission.Hive.GetTarget(Scene.Enemies.First()));

		for (int i = 0; i < 30 * 30 && Singleton.statistics.missionStatistics.killsByDrone == 0; i++) Engine.RunFrame();
		Assert.True(Singleton.statistics.missionStatistics.killsByDrone > 0);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheDefenseFieldAbsorbsTheEnemiesFireAndWaitsOutItsCooldown()
	{
		WearAssaultSuit("shield");
		StartMission();
		string screen = Host.Screen();
		Assert.Contains("(button) DefenseFieldButton", screen);
		Assert.DoesNotContain("PulseWallButton", screen);
		var player = Scene.Player;
		var enemy = Scene.Enemies.First();

		Assert.True(Host.Tap("DefenseFieldButton"));
		Assert.True(player.IsDefenseFieldActive());
		float health = player.health;
		player.OnDamage(new DamageInfo(20, DamageInfo.Type.Bullet, enemy, Vector3.zero));
		Assert.Equal(health, player.health);
		Assert.Contains("DefenseFieldButton/Cooldown: 20", Host.Screen());

		Engine.RunSeconds(7);
		Assert.False(player.IsDefenseFieldActive());
		Host.Tap("DefenseFieldButton");
		Assert.False(player.IsDefenseFieldActive());
		Engine.RunSeconds(14);
		Host.Tap("DefenseFieldButton");
		Assert.True(player.IsDefenseFieldActive());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ThePulseWallHurtsTheEnemiesAndWaitsOutItsCooldown()
	{
		WearAssaultSuit("shield", "pulse");
		StartMission();
		var enemies = Scene.Enemies;

		Assert.True(Host.Tap("PulseWallButton"));
		Engine.RunSeconds(3);
		Assert.All(enemies, e => Assert.Equal(e.healthTotal - 25, e.health));
		Assert.Contains("PulseWallButton/Cooldown: 2", Host.Screen());
		float health = enemies.Sum(e => e.health);
		Host.Tap("PulseWallButton");
		Engine.RunSeconds(3);
		Assert.Equal(health, enemies.Sum(e => e.health));
		Assert.Empty(Engine.exceptions);
	}
}
