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

	// Home → MISSIONS → the first story mission, through its briefing; the intro is waited out
	void StartMission()
	{
		Host.Start(_data);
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
}
