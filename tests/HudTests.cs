using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>The mission HUD: aiming and firing, changing cover, scanning, point shooting, overheating.</summary>
public class HudTests : IDisposable
{
	readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(_data)) Directory.Delete(_data, true);
	}

	static HudScreen Hud { get { return Singleton.nui.hud; } }

	// the first story mission from Home, the player in its cover
	void StartFirstMission()
	{
		Host.Start(_data);
		Host.Tap("Buttons/MissionsButton");
		Host.Tap("OK");
		Assert.True(Host.Tap("Right/InfoPanel/StartButton"));
		Engine.RunFrames(30);
		Assert.True(Host.Tap("Center/StartButton"));
		Engine.RunFrames(60);
	}

	// drags the aim zone so that the sight lands on the enemy's head
	static void AimAt(Character enemy)
	{
		Vector3 to = Scene.MainCamera.WorldToViewportPoint(enemy.transform.Find("Hitbox").position);
		Vector3 sight = Hud.sightViewportPosition;
		Assert.True(Host.Drag("RightTouchZone", (to.x - sight.x) * Screen.width, (to.y - sight.y) * Screen.height));
	}

	[Fact]
	public void TheAimZonesDragMovesTheSightAndHoldingFireOnTheEnemiesWinsTheMission()
	{
		StartFirstMission();
		// a drag of a twentieth of the screen, at the slider's 1.5 (three times as fast)
		Singleton.settings.Sensitivity = 1.5f;
		Host.Drag("RightTouchZone", 64, -36);
		Assert.Equal(0.65f, Hud.sightViewportPosition.x, 3);
		Assert.Equal(0.35f, Hud.sightViewportPosition.y, 3);
		Hud.hudTouch.isRightZoneEnabled = false;
		Host.Drag("RightTouchZone", 64, 36);
		Assert.Equal(0.65f, Hud.sightViewportPosition.x, 3);
		Hud.hudTouch.isRightZoneEnabled = true;
		Singleton.settings.Sensitivity = 1;

		Assert.True(Host.Press("FireButton"));
		for (int i = 0; i < 100 && !Scene.Mission.IsFinished(); i++)
		{
			if (Scene.Enemies.Count > 0) AimAt(Scene.Enemies[0]);
			Engine.RunFrames(20);
		}

		Assert.Equal(Mission.ExitReason.Success, Singleton.game.lastMissionResult);
		Assert.Equal(4, Singleton.statistics.missionStatistics.totalEnemyKills);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ASwipeOnTheLeftZoneAndTheCoverButtonsMoveThePlayerAlongItsCovers()
	{
		StartFirstMission();
		var player = Scene.Player;
		Assert.Equal("PlayerCover", player.GetCoverAny().name);

		Host.Drag("LeftTouchZone", -100, 0);
		Engine.RunSeconds(2);
		Assert.Equal("PlayerCoverLeft", player.GetCoverAny().name);
		Assert.Equal(-3, player.transform.position.x, 2);

		Host.Tap("ChangeCoverRightButton");
		Engine.RunSeconds(2);
		Host.Tap("ChangeCoverRightButton");
		Engine.RunSeconds(2);
		Host.Tap("ChangeCoverRightButton");
		Engine.RunSeconds(2);
		Assert.Equal("PlayerCoverRight", player.GetCoverAny().name);
		Host.Tap("ChangeCoverLeftButton");
		Engine.RunSeconds(2);
		Assert.Equal("PlayerCover", player.GetCoverAny().name);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void InScanModeTheEnemyUnderTheSightIsScanned()
	{
		StartFirstMission();
		var enemies = Scene.Enemies;
		AimAt(enemies[0]);
		Assert.False(enemies[0].IsScanned());

		Assert.True(Host.Tap("ScanButton"));
		Assert.True(Hud.IsScanModeActive());
		Assert.True(enemies[0].IsScanned());
		Assert.False(enemies[1].IsScanned());
		Assert.True(Host.Tap("ScanButton"));
		AimAt(enemies[1]);
		Assert.False(enemies[1].IsScanned());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void PointShootingShootsTheMarkedPointsInOrderWithTheBulletCameraOnTheLastKill()
	{
		StartFirstMission();
		var enemies = Scene.Enemies;
		Assert.True(Host.Tap("PointShootingButton"));
		AimAt(enemies[0]);
		AimAt(enemies[1]);
		Assert.True(Host.Tap("PointShootingButton"));
		Assert.Same(enemies[0], Hud.GetCurrentShootingPoint().target);

		// fire takes the player out of cover
		Host.Press("FireButton");
		bool bulletCamera = false;
		for (int i = 0; i < 60 && enemies.Any(e => e.IsAlive()); i++)
		{
			Engine.RunFrame();
			bulletCamera |= BulletCamera.isBulletCameraExists;
		}

		Assert.Equal(2, Singleton.statistics.missionStatistics.pointShootingKills);
		Assert.True(bulletCamera);
		Assert.False(Hud.IsPlayerShootingWithPointShooting());
		// the kill camera gives the view back
		Engine.RunSeconds(3);
		Assert.False(BulletCamera.isBulletCameraExists);
		Assert.True(Hud.gameObject.activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void HoldingFireOverheatsTheWeaponAtTheShopsOverheatTimeAndItCoolsDown()
	{
		StartFirstMission();
		var enemy = Scene.Enemies.First();
		enemy.health = 1e6f;
		var weapon = Scene.Player.inventory.weapon;
		AimAt(enemy);

		Host.Press("FireButton");
		while (weapon.GetHeatFactor() == 0) Engine.RunFrame();
		float start = Time.time;
		for (int i = 0; i < 300 && !weapon.IsOverheat(); i++) Engine.RunFrame();
		Assert.InRange(Time.time - start, weapon.data.overheatTime - 0.1f, weapon.data.overheatTime + 0.1f);

		Engine.RunSeconds(0.5f);
		float health = enemy.health;
		Engine.RunSeconds(1.5f);
		Assert.Equal(health, enemy.health);
		Engine.RunSeconds(0.5f);
		Assert.False(weapon.IsOverheat());
		Engine.RunSeconds(0.5f);
		Assert.True(enemy.health < health);
		Assert.Empty(Engine.exceptions);
	}
}
