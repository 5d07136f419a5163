/*
 * Drives a started mission through the HUD the way a player does: drags, taps and held buttons on
 * named controls. After each input the engine runs frames, and the test checks what changed in the
 * scene, the save file or the screen dump. Each test starts the game through Play on its own
 * temporary data folder, and Dispose resets the engine before removing that folder. Aiming goes
 * through Play.AimAt, which drags the right touch zone by the viewport gap to a body part, so
 * fights re-aim in a loop of frame batches until a hit lands or a bound runs out. Most tests end
 * by requiring that the engine logged no exception.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>The mission HUD: aiming and firing, changing cover, scanning, point shooting, overheating.</summary>
public class HudTests : IDisposable
{
	/// <summary>
	/// A new folder under the system temp path for each test instance, so saves from one test do
	/// not reach another.
	/// </summary>
	readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		// The engine is reset after every test, whether it passed or not; the folder is removed
		// only if a start created it.
		Engine.Reset();
		if (Directory.Exists(_data)) Directory.Delete(_data, true);
	}

	/// <summary>
	/// Shorthand for the HUD held by the live Singleton, read anew on each use so it follows a
	/// restarted game.
	/// </summary>
	static HudScreen Hud { get { return Singleton.nui.hud; } }

	/// <summary>
	/// Checks that sight drags are scaled by sensitivity, that a disabled right zone ignores drags,
	/// and that holding fire while re-aiming damages the first enemy.
	/// </summary>
	[Fact]
	public void TheAimZonesDragMovesTheSightAndHoldingFireOnTheEnemyHitsIt()
	{
		Play.StartMission(_data, frames: 60);
		// a drag of a twentieth of the screen, at the slider's 1.5 (three times as fast)
		Singleton.settings.Sensitivity = 1.5f;
		// A twentieth times three is 0.15, so the centred sight goes from 0.5 to 0.65 across and,
		// the y drag being negative, down to 0.35; three decimals of tolerance absorb rounding.
		Host.Drag("RightTouchZone", 64, -36);
		Assert.Equal(0.65f, Hud.sightViewportPosition.x, 3);
		Assert.Equal(0.35f, Hud.sightViewportPosition.y, 3);
		// With the zone switched off, the opposite drag must leave the sight where it was.
		Hud.hudTouch.isRightZoneEnabled = false;
		Host.Drag("RightTouchZone", 64, 36);
		Assert.Equal(0.65f, Hud.sightViewportPosition.x, 3);
		Hud.hudTouch.isRightZoneEnabled = true;
		// Back to 1 before the AimAt drags, which turn the viewport gap into pixels with no
		// sensitivity factor.
		Singleton.settings.Sensitivity = 1;

		var enemy = Scene.Enemies[0];
		Assert.True(Host.Press("FireButton"));
		// Up to 30 rounds of ten frames, re-aiming each round and stopping at the first damage;
		// the press stays held throughout.
		for (int i = 0; i < 30 && enemy.health == enemy.healthTotal; i++)
		{
			Play.AimAt(enemy);
			Engine.RunFrames(10);
		}
		Assert.True(enemy.health < enemy.healthTotal);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Expects exact damage values: the weapon's damage on a body hit, and that damage times its
	/// critical multiplier on a head hit, each checked on a different enemy.
	/// </summary>
	[Fact]
	public void ABodyShotTakesTheWeaponsDamageAndAHeadShotIsCritical()
	{
		Play.StartMission(_data, frames: 60);
		// The dump lists each enemy's parts, so this shows a Body part exists for AimAt to find.
		Assert.Contains("    Body at ", Host.Screen());
		var weapon = Scene.Player.inventory.weapon;
		// A multiplier above 1 keeps the two expected values apart, so a head shot scored as a
		// body hit would fail.
		Assert.True(weapon.criticalMultiplier > 1);
		// the first grunt shot at its body, the second at its head
		foreach (var (enemy, part, damage) in new[] { (Scene.Enemies[0], "Body", weapon.damageToHumans), (Scene.Enemies[1], "Hitbox", weapon.damageToHumans * weapon.criticalMultiplier) })
		{
			var hits = new System.Collections.Generic.List<float>();
			// Every damage event is recorded, and Assert.All below requires each one to equal the
			// expected value, so a stray hit on another part fails the test.
			enemy.onDamage += (c, info) => hits.Add(info.actualDamage);
			Assert.True(Host.Press("FireButton"));
			for (int i = 0; i < 30 && hits.Count == 0; i++)
			{
				Play.AimAt(enemy, part);
				Engine.RunFrames(10);
			}
			// Released before the next enemy so that its press starts a new burst.
			Host.Release("FireButton");
			Assert.NotEmpty(hits);
			Assert.All(hits, d => Assert.Equal(damage, d));
		}
		Assert.Empty(Engine.exceptions);
	}

	// a weapon modifier that doubles the critical multiplier
	class DoubleCritical : WeaponModifier
	{
		/// <summary>
		/// This 2 is expected to multiply the weapon data's critical multiplier on a head hit.
		/// </summary>
		public override float GetCriticalMultiplierModifier() { return 2; }
	}

	/// <summary>
	/// Attaches the modifier to the weapon's object and checks that each head hit deals the base
	/// damage times the data's multiplier times 2; for example, damage 10 with a multiplier of 1.5
	/// would give 30 per hit.
	/// </summary>
	[Fact]
	public void AModifierOfTheCriticalMultiplierActsOnAHeadShot()
	{
		Play.StartMission(_data, frames: 60);
		var weapon = Scene.Player.inventory.weapon;
		// Added after the mission has started, so the weapon has to take in modifiers placed on
		// its object while it runs.
		weapon.gameObject.AddComponent<DoubleCritical>();
		var enemy = Scene.Enemies[0];
		var hits = new System.Collections.Generic.List<float>();
		enemy.onDamage += (c, info) => hits.Add(info.actualDamage);
		Assert.True(Host.Press("FireButton"));
		for (int i = 0; i < 30 && hits.Count == 0; i++)
		{
			// AimAt's default part is Hitbox, which Play treats as the head, so every hit here
			// should be critical.
			Play.AimAt(enemy);
			Engine.RunFrames(10);
		}
		Assert.NotEmpty(hits);
		// The base data's multiplier is used rather than weapon.criticalMultiplier, so the
		// modifier's 2 is counted once.
		Assert.All(hits, d => Assert.Equal(weapon.damageToHumans * weapon.data.criticalMultiplier * 2, d));
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Kills the first enemy and opens the pause in the same frame, then checks that its rigidbody
	/// stays fully frozen for three paused frames and is released on resume.
	/// </summary>
	[Fact]
	public void AnEnemyKilledAsThePauseOpensStaysFrozenWhileItLasts()
	{
		Play.StartMission(_data, frames: 60);
		var enemy = Scene.Enemies[0];
		var body = enemy.GetComponent<Rigidbody>();
		// One point more than its health kills it in a single hit.
		enemy.OnDamage(new DamageInfo(enemy.health + 1, DamageInfo.Type.Bullet, Scene.Player, Vector3.zero));
		// No frame runs between the kill and the pause; that timing is the case under test.
		Host.Back();
		Assert.Contains("[PausePopup(Clone)]", Host.Screen());
		for (int i = 0; i < 3; i++)
		{
			Engine.RunFrame();
			Assert.Equal(RigidbodyConstraints.FreezeAll, body.constraints);
		}
		Host.Back();
		// Closing the pause must clear every constraint on the body.
		Assert.Equal(RigidbodyConstraints.None, body.constraints);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// The first assertion pins down the rounding case, a dot product below -1, where an arc cosine
	/// gives NaN; GetAngle must still return exactly 180.
	/// </summary>
	[Fact]
	public void TheAngleBetweenOppositeDirectionsIs180Degrees()
	{
		// the dot product of this direction and its opposite comes out a hair below -1
		var dir = new Vector3(1, 0, 4).normalized;
		Assert.True(Vector3.Dot(dir, -dir) < -1);
		Assert.Equal(180, Firearm.GetAngle(dir, -dir, Vector3.up));
	}

	/// <summary>
	/// Moves the player between the covers PlayerCoverLeft, PlayerCover and PlayerCoverRight,
	/// waiting two seconds after each move.
	/// </summary>
	[Fact]
	public void ASwipeOnTheLeftZoneAndTheCoverButtonsMoveThePlayerAlongItsCovers()
	{
		Play.StartMission(_data, frames: 60);
		var player = Scene.Player;
		Assert.Equal("PlayerCover", player.GetCoverAny().name);

		// A leftward swipe of 100 pixels on the left zone takes the player one cover to the left.
		Host.Drag("LeftTouchZone", -100, 0);
		Engine.RunSeconds(2);
		Assert.Equal("PlayerCoverLeft", player.GetCoverAny().name);
		// The left cover sits at x = -3, checked to two decimals.
		Assert.Equal(-3, player.transform.position.x, 2);

		// From the left cover, three right taps end on PlayerCoverRight and one left tap then
		// gives PlayerCover, so PlayerCover lies directly left of it.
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

	/// <summary>
	/// Checks that scan mode marks only the enemy under the sight, turns off on a second tap, and
	/// cannot be switched on again once the count is zero.
	/// </summary>
	[Fact]
	public void InScanModeTheEnemyUnderTheSightIsScanned()
	{
		Play.StartMission(_data, frames: 60);
		var enemies = Scene.Enemies;
		Play.AimAt(enemies[0]);
		// Not scanned before the mode is on, even though the sight is already on it.
		Assert.False(enemies[0].IsScanned());

		// the one scan the player owns is used up as the mode is switched on; with none left it is refused
		Assert.True(Host.Tap("ScanButton"));
		Assert.True(Hud.IsScanModeActive());
		// Play.Saved reads the count from the save file, so this also shows that the spend was
		// written.
		Assert.Equal(0, Play.Saved(_data, "scan"));
		Assert.True(enemies[0].IsScanned());
		Assert.False(enemies[1].IsScanned());
		Assert.True(Host.Tap("ScanButton"));
		Assert.False(Hud.IsScanModeActive());
		Host.Tap("ScanButton");
		Assert.False(Hud.IsScanModeActive());
		// The button shows the empty count.
		Assert.Contains("ScanButton/Count: 0", Host.Screen());
		Play.AimAt(enemies[1]);
		// With the mode off, aiming at the second enemy no longer scans it.
		Assert.False(enemies[1].IsScanned());
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Marks both enemies, then holds fire and expects both to die as point-shooting kills, a
	/// bullet camera on some frame, and the HUD back after it.
	/// </summary>
	[Fact]
	public void PointShootingShootsTheMarkedPointsInOrderWithTheBulletCameraOnTheLastKill()
	{
		Play.StartMission(_data, frames: 60);
		var enemies = Scene.Enemies;
		// The first tap starts marking and spends the point-shooting consumable, as the saved 0
		// shows.
		Assert.True(Host.Tap("PointShootingButton"));
		Assert.True(Hud.hudPointShooting.isMarking);
		Assert.Equal(0, Play.Saved(_data, "pointShooting"));
		// Each AimAt drag during marking leaves a point on that enemy.
		Play.AimAt(enemies[0]);
		Play.AimAt(enemies[1]);
		Assert.True(Host.Tap("PointShootingButton"));
		// The second tap ends marking; the first point shot is the first one marked.
		Assert.Same(enemies[0], Hud.GetCurrentShootingPoint().target);

		// fire takes the player out of cover
		Host.Press("FireButton");
		bool bulletCamera = false;
		for (int i = 0; i < 60 && enemies.Any(e => e.IsAlive()); i++)
		{
			Engine.RunFrame();
			// OR-ed over the frames because the camera may exist only briefly.
			bulletCamera |= BulletCamera.isBulletCameraExists;
		}

		// Both kills are counted as point-shooting kills.
		Assert.Equal(2, Singleton.statistics.missionStatistics.pointShootingKills);
		Assert.True(bulletCamera);
		Assert.False(Hud.IsPlayerShootingWithPointShooting());
		// the kill camera gives the view back
		Engine.RunSeconds(3);
		Assert.False(BulletCamera.isBulletCameraExists);
		Assert.True(Hud.gameObject.activeSelf);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Completes three nodes of the stats tree before the mission and checks their effects in it:
	/// health 120, a longer scan and one more point shot.
	/// </summary>
	[Fact]
	public void TheStatsTreesHealthScanAndFocusNodesActInTheNextMission()
	{
		Host.Start(_data);
		foreach (string node in new[] { "health1", "scan1", "focus1" })
		{
			// Completed on the running game's data; StartMission then reuses that game instead of
			// starting a new one.
			Singleton.data.upgradeTrees["stats"].GetNode(node).CompleteUpgrade("player", true);
		}
		Play.StartMission(_data, frames: 60);
		Assert.Contains("Player (health 120/120)", Host.Screen());

		// the scan lasts its base and scan1's second, the tap's frames included
		Assert.True(Host.Tap("ScanButton"));
		// Still on after its full duration and off within half a second more.
		Engine.RunSeconds(Hud.hudScan.duration);
		Assert.True(Hud.IsScanModeActive());
		Engine.RunSeconds(0.5f);
		Assert.False(Hud.IsScanModeActive());

		// five marks on an enemy that does not die: the base's points and focus1's one are shot
		var enemy = Scene.Enemies[0];
		// Huge health keeps the enemy alive through every shot, so each point is actually fired.
		enemy.health = 1e6f;
		int hits = 0;
		enemy.onDamage += (c, info) => hits++;
		Assert.True(Host.Tap("PointShootingButton"));
		Play.AimAt(enemy);
		// Zero-length drags mark the same spot again, giving five marks together with AimAt's.
		for (int i = 0; i < 4; i++) Host.Drag("RightTouchZone", 0, 0);
		Host.Tap("PointShootingButton");
		Host.Press("FireButton");
		// Runs until point shooting ends, for at most 300 frames.
		for (int i = 0; i < 300 && Hud.IsPlayerShootingWithPointShooting(); i++) Engine.RunFrame();
		// taps is the HUD's base count of points shot; one hit per point shot gives taps + 1, for
		// example 4 hits from five marks if the base were 3.
		Assert.Equal(Hud.hudPointShooting.taps + 1, hits);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Holds fire on a durable enemy and times the overheat from the first heat to the lock. It
	/// then checks that no damage lands during the lock and that damage resumes after cooldown.
	/// </summary>
	[Fact]
	public void HoldingFireOverheatsTheWeaponAtTheShopsOverheatTimeAndItCoolsDown()
	{
		Play.StartMission(_data, frames: 60);
		var enemy = Scene.Enemies.First();
		enemy.health = 1e6f;
		var weapon = Scene.Player.inventory.weapon;
		Play.AimAt(enemy);

		Host.Press("FireButton");
		while (weapon.GetHeatFactor() == 0) Engine.RunFrame();
		float start = Time.time;
		for (int i = 0; i < 300 && !weapon.IsOverheat(); i++) Engine.RunFrame();
		// Within 0.1 s either side of the shop data's overheat time.
		Assert.InRange(Time.time - start, weapon.data.overheatTime - 0.1f, weapon.data.overheatTime + 0.1f);

		Engine.RunSeconds(0.5f);
		// Health is sampled half a second into the lock and must not drop over the next 1.5 s,
		// though fire is still held.
		float health = enemy.health;
		Engine.RunSeconds(1.5f);
		Assert.Equal(health, enemy.health);
		Engine.RunSeconds(0.5f);
		// 0.5 + 1.5 + 0.5 = 2.5 s after the lock, the weapon has cooled.
		Assert.False(weapon.IsOverheat());
		Engine.RunSeconds(0.5f);
		// The held button fires again once the weapon is cool.
		Assert.True(enemy.health < health);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Attaches one particle effect to parts of two crates, lets a second pass, and destroys one
	/// crate; the effect must then be set to the time the other part has left.
	/// </summary>
	[Fact]
	public void ShockParticlesOnTheObjectsLeftLiveOnForTheirTimeLeftWhenAnotherTrackedObjectGoes()
	{
		Play.StartMission(_data);
		var fx = new GameObject("Shock");
		// The particle system is assigned by hand before the Init calls.
		var stop = fx.AddComponent<StopParticleOnDestroyObject>();
		stop.system = fx.AddComponent<ParticleSystem>();
		// a part of each of two crates
		var crates = new[] { new GameObject("Crate1"), new GameObject("Crate2") };
		foreach (var crate in crates)
		{
			crate.AddComponent<Destructible>();
			var part = new GameObject("Part");
			part.transform.parent = crate.transform;
			// Each Init registers one crate's part with a 3 s lifetime.
			stop.Init(part, crate.transform.position, Vector3.up, 3f, 10);
		}

		Engine.RunSeconds(1);
		UnityEngine.Object.Destroy(crates[0]);
		Engine.RunFrames(2);
		// 3 s less the elapsed second leaves 2; the lower bound of 1.9 allows for the frames run
		// after the destroy.
		Assert.InRange(stop.system.startLifetime, 1.9f, 2f);
	}
}
