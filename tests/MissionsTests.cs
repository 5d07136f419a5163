/*
 * Plays missions from the home screen to the end: choosing one on the map, paying its energy,
 * loading the level and HUD, then finishing, failing or quitting. Afterwards it checks what
 * reached the player's stats, save file and analytics. Each test runs the game on its own
 * temporary data folder, mostly through Play.OpenMission or Play.StartMission, and reads the text
 * dump Host.Screen returns, where an open window shows as [Name(Clone)]. SaveFile and WaitFor both
 * run frames before reading. Dispose resets the engine and removes the folder.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;
using Zenmetor.SoundManager;

/// <summary>Missions: the map and the start, the mission scene, playing it out, its end and the way home.</summary>
public class MissionsTests : IDisposable
{
	readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(_data)) Directory.Delete(_data, true);
	}

	/// <summary>
	/// Two frames give the game time to write the save before its raw XML text is read.
	/// </summary>
	string SaveFile()
	{
		Engine.RunFrames(2);
		return File.ReadAllText(Path.Combine(_data, Const.SaveFileName));
	}

	/// <summary>
	/// Polls the screen one frame at a time for the window's header, up to seconds × 30 frames (300
	/// for the default 10), and returns the last dump whether or not the window appeared, leaving
	/// the check to the caller.
	/// </summary>
	static string WaitFor(string window, int seconds = 10)
	{
		for (int i = 0; i < seconds * 30 && !Host.Screen().Contains("[" + window + "(Clone)]"); i++) Engine.RunFrame();
		return Host.Screen();
	}

	/// <summary>
	/// Walks the map to the first story mission and checks its info panel, the two-energy charge
	/// and its save, then the loaded level with its HUD, enemies and centred sight.
	/// </summary>
	[Fact]
	public void TheMissionsMapStartsTheSelectedMissionAndSpendsItsEnergy()
	{
		Play.OpenMission(_data, "story_1_1");
		// the map's icons are tapped by their labels, as they show on screen
		Assert.Contains("[Map]\n  (button) Tier1/story/MapIcon(Clone)", Host.Screen());
		// Switching to the daily icon and back shows that the info panel follows the selection.
		Assert.True(Host.Tap("daily"));
		Assert.Contains("Right/InfoPanel/MissionInfoLabel: Today's sweep of the district.", Host.Screen());
		Assert.True(Host.Tap("story"));
		string screen = Host.Screen();
		Assert.Contains("Right/InfoPanel/MissionInfoLabel: Clear the street of armed men.", screen);
		Assert.Contains("Right/InfoPanel/EnergyLabel: " + UIUtil.EnSymbol + "-2", screen);
		Assert.Contains("Center/Tier/Label: TIER 1", screen);
		Assert.Contains(UIUtil.FormatScCurrencyString(300, true), screen);

		Assert.True(Host.Tap("Right/InfoPanel/StartButton"));
		Engine.RunFrames(30);
		screen = Host.Screen();
		Assert.Contains("Center/Caption: TIER 1: First Patrol", screen);
		// The player starts with 10 energy, so paying 2 leaves 8.
		Assert.Equal(8, (int)Singleton.playerInfo.stats.energy);
		// The attribute is matched only by its start, because energy is kept as a fractional
		// number.
		Assert.Contains("energy=\"8", SaveFile());

		Assert.True(Host.Tap("Center/StartButton"));
		Engine.RunFrames(30);
		Assert.Equal("Street01", Application.loadedLevelName);
		screen = Host.Screen();
		Assert.Contains("[HudScreen(Clone)]", screen);
		// The scene holds exactly the mission's enemiesOnScreen at once.
		Assert.Equal(Singleton.data.missions["story_1_1"].enemiesOnScreen, Scene.Enemies.Count);
		// what the camera sees: each enemy with its health and where its head is, and the sight
		var head = Scene.MainCamera.WorldToViewportPoint(Scene.Enemies[0].transform.Find("Hitbox").position);
		Assert.Contains(string.Format("  grunt (health 40/40) at {0:0.000}, ", head.x), screen);
		Assert.Contains(string.Format("    Hitbox at {0:0.000}, {1:0.000}", head.x, head.y), screen);
		Assert.Contains("  sight at 0.500, 0.500", screen);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Kills every enemy through Play.ShootEverything, then steps through the result and final
	/// popups to Home and checks rewards, completion, save and score.
	/// </summary>
	[Fact]
	public void ShootingAllEnemiesCompletesTheMissionAndBringsTheRewardsHome()
	{
		Play.StartMission(_data);
		var stats = Singleton.playerInfo.stats;
		// Balances are taken before the fight so the rewards are checked as differences.
		int soft = stats.softCurrency, rp = stats.rp;

		Play.ShootEverything();

		// Kills over the whole mission equal its enemiesPerStage.
		Assert.Equal(Singleton.data.missions["story_1_1"].enemiesPerStage, Singleton.statistics.missionStatistics.totalEnemyKills);
		Assert.Contains("Label2: COMPLETE", WaitFor("MissionResultPopup"));
		WaitFor("MissionFinalPopup");
		Engine.RunFrames(10);
		// the first OK skips the tally to the rewards, the second goes home
		Assert.True(Host.Tap("CONTINUE"));
		string screen = Host.Screen();
		Assert.Contains("[MissionFinalPopup(Clone)]", screen);
		Assert.Contains("All/RewardsBlock/Reward1Label: " + UIUtil.FormatScCurrencyString(300, true), screen);
		// Three seconds let the score tally finish counting.
		Engine.RunSeconds(3);
		Assert.Contains("TOTAL SCORE\n  All/StatsBlock/Label: 200", Host.Screen());
		Assert.True(Host.Tap("CONTINUE"));
		Engine.RunFrames(60);

		Assert.Equal("Home", Application.loadedLevelName);
		// The 300 shown on the map and in the final popup is paid at home, along with 2 RP.
		Assert.Equal(soft + 300, stats.softCurrency);
		Assert.Equal(rp + 2, stats.rp);
		Assert.Contains(": " + UIUtil.FormatScCurrencyString(stats.softCurrency, true), Host.Screen());
		Assert.True(Singleton.playerInfo.missions.IsMissionCompleted("story_1_1"));
		Assert.Contains("story_1_1", SaveFile());
		// Matches the TOTAL SCORE of 200 shown above.
		Assert.Equal(4 * 50, Singleton.statistics.globalStatistics.accumulatedTotalScore);
		// the next story mission is up on the map
		Host.Tap("NO, THANKS");
		// OpenMission checks the next mission's description on its panel, so that mission must now
		// be selectable.
		Play.OpenMission(_data, "story_1_2");
		Assert.Equal(Mission.ExitReason.Success, Singleton.game.lastMissionResult);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// GiveRewards pays at once: 500 soft currency plus one medkit taken from the shop's item.
	/// </summary>
	[Fact]
	public void ARewardOfMoneyAndAnItemIsPaidAtHome()
	{
		Host.Start(_data);
		var player = Singleton.playerInfo;
		int soft = player.stats.softCurrency, medkits = player.consumables.GetConsumableCount("medkit");

		new MissionReward(500, "soft", Singleton.shopData.GetShopItem("medkit") as CommonShopItem).GiveRewards();

		Assert.Equal(soft + 500, player.stats.softCurrency);
		Assert.Equal(medkits + 1, player.consumables.GetConsumableCount("medkit"));
	}

	/// <summary>
	/// Completing the first story mission once leaves the completed count at 1.
	/// </summary>
	[Fact]
	public void AStoryMissionCompletedCountsOnce()
	{
		Host.Start(_data);
		Singleton.data.missions["story_1_1"].Complete();
		Assert.Equal(1, Singleton.playerInfo.missions.completedStoryMissions);
	}

	/// <summary>
	/// Checks that pausing pauses every sound that was playing and that closing the pause resumes
	/// them. Quitting from the pause must go home with no reward and no change to money.
	/// </summary>
	[Fact]
	public void TheBackKeyInAMissionPausesAndResumesAndQuitMissionGoesHome()
	{
		Play.StartMission(_data);
		int soft = Singleton.playerInfo.stats.softCurrency;
		// Captured before the pause, so exactly these sounds are followed through it.
		var sounds = SoundManager.Instance.Instances.Where(i => i.State == SoundState.Playing).ToList();
		Assert.NotEmpty(sounds);
		Host.Back();
		Assert.Contains("[PausePopup(Clone)]", Host.Screen());
		Assert.All(sounds, i => Assert.Equal(SoundState.Paused, i.State));
		// back again closes the popup, and the sound plays on
		Host.Back();
		Assert.DoesNotContain("[PausePopup(Clone)]", Host.Screen());
		Assert.All(sounds, i => Assert.Equal(SoundState.Playing, i.State));
		// A third back opens the pause again, which stops the game clock.
		Host.Back();
		Assert.True(TimeControl.IsPaused());
		Assert.True(Host.Tap("QUIT\nMISSION"));
		Assert.Contains("Quit Mission?", Host.Screen());
		Assert.True(Host.Tap("YES"));
		Engine.RunFrames(60);
		Assert.Equal("Home", Application.loadedLevelName);
		// A quit is recorded as UserQuit and carries no reward.
		Assert.Equal(Mission.ExitReason.UserQuit, Singleton.game.lastMissionResult);
		Assert.Null(Singleton.game.lastMissionReward);
		Assert.Equal(soft, Singleton.playerInfo.stats.softCurrency);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// Starting an event mission whose content pack is missing opens the download screen, and once
	/// it ends START opens the event. After a restart the pack is found on the device, and
	/// analytics were sent once for the start and once for the end.
	/// </summary>
	[Fact]
	public void AnEventMissionWhosePackIsNotOnTheDeviceDownloadsItFirstAndOnlyOnce()
	{
		Play.OpenMission(_data, "story_1_1");
		// Cleared so that only this test's analytics messages are checked at the end.
		AStats.Sent.Clear();
		Assert.True(Host.Tap("event"));
		Assert.True(Host.Tap("Right/InfoPanel/StartButton"));
		Assert.Contains("[DLCDownloadScreen(Clone)]", Host.Screen());
		// 150 frames add 10 mb, taking the progress from 1.3 to 11.3 of 12.
		Assert.Contains("Center/Progress: 1.3 mb of 12 mb", Host.Screen());
		Engine.RunFrames(150);
		Assert.Contains("Center/Progress: 11.3 mb of 12 mb", Host.Screen());
		Engine.RunFrames(30);
		// Thirty more frames finish the download.
		Assert.False(Singleton.dlc.IsDownloading());

		Host.Back();
		Assert.Contains("[MissionsScreen(Clone)]", Host.Screen());
		Assert.True(Host.Tap("Right/InfoPanel/StartButton"));
		Assert.Contains("[EventScreen(Clone)]", WaitFor("EventScreen"));
		Assert.Empty(Engine.exceptions);

		// the next start finds the pack on the device
		Host.Start(_data);
		Assert.False(Singleton.data.missions["event_1_1"].IsLockedByDLC());
		// the download's start and end reach analytics once each
		Assert.Equal(new[] { "DLC_STARTED", "DLC_COMPLETE" },
			AStats.Sent.Where(l => l.StartsWith("Flurry.LogEvent event_1 ") && l.Contains(",st2,DLC,")).Select(l => l.Split(',')[5]));
	}

	/// <summary>
	/// Energy 1 is below the mission's cost of 2, so START only opens the popup.
	/// </summary>
	[Fact]
	public void WithTooLittleEnergyTheStartOpensNotEnoughEnergyAndSpendsNothing()
	{
		Play.OpenMission(_data, "story_1_1");
		Singleton.playerInfo.stats.energy = 1;

		Assert.True(Host.Tap("Right/InfoPanel/StartButton"));
		string screen = Host.Screen();
		Assert.Contains("[NotEnoughEnergyPopup]", screen);
		Assert.Contains("INSUFFICIENT ENERGY", screen);
		// Nothing is spent and no level is loaded.
		Assert.Equal(1, (int)Singleton.playerInfo.stats.energy);
		Assert.Equal("Home", Application.loadedLevelName);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// A mission rated above the loadout asks for confirmation: CANCEL spends nothing, while ACCEPT
	/// THE CHALLENGE spends 2 energy and loads its level.
	/// </summary>
	[Fact]
	public void AMissionAboveTheLoadoutAsksFirstAndAcceptingStartsIt()
	{
		Host.Start(_data);
		// the first escalation done, the second (power 110 against the SMG's 100) is rated hard
		Singleton.data.missions["escalation_1_1"].Complete();
		Play.OpenMission(_data, "escalation_1_2");

		Assert.True(Host.Tap("Right/InfoPanel/StartButton"));
		string screen = Host.Screen();
		Assert.Contains("[MissionRestrictionPopup(Clone)]", screen);
		Assert.Contains("THIS MISSION WILL BE CHALLENGING!", screen);
		Assert.True(Host.Tap("CANCEL"));
		Assert.DoesNotContain("[MissionRestrictionPopup(Clone)]", Host.Screen());
		// Cancelling leaves the starting 10 energy untouched.
		Assert.Equal(10, (int)Singleton.playerInfo.stats.energy);

		Assert.True(Host.Tap("Right/InfoPanel/StartButton"));

		Assert.True(Host.Tap("ACCEPT THE CHALLENGE"));
		Engine.RunFrames(60);
		Assert.Equal("Street02", Application.loadedLevelName);
		Assert.Equal("escalation_1_2", Singleton.game.lastMission.id);
		// 10 - 2 once the challenge is accepted.
		Assert.Equal(8, (int)Singleton.playerInfo.stats.energy);
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// A time limit one second past the time already spent ends the mission as FailureOutOfTime
	/// within the two seconds run.
	/// </summary>
	[Fact]
	public void RunningOutOfTimeFailsTheMission()
	{
		Play.StartMission(_data);
		Scene.Mission.timeLimit = Scene.Mission.spentTime + 1;

		Engine.RunSeconds(2);

		Assert.Equal(Mission.ExitReason.FailureOutOfTime, Singleton.game.lastMissionResult);
		Assert.Contains("Label2: FAILED", WaitFor("MissionResultPopup"));
		Assert.Empty(Engine.exceptions);
	}

	/// <summary>
	/// The hostage icon is absent until five story missions are counted as completed by class.
	/// </summary>
	[Fact]
	public void HostageMissionsComeOnTheMapAfterFiveStoryMissions()
	{
		Play.OpenMission(_data, "story_1_1");
		Assert.Null(Home.instance.mapView.transform.Find("Tier1/hostage").GetComponentInChildren<MapIcon>());
		Host.Back();
		Assert.Contains("[HomeScreen(Clone)]", Host.Screen());

		// Setting the count directly is enough for the map to show the icon the next time it
		// opens.
		Singleton.statistics.globalStatistics.missionsCompletedByClass["story"] = 5;
		Play.OpenMission(_data, "hostage_1_1");
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void BulletTimeEasesInOverTheFadeItIsGiven()
	{
		Host.Start(_data);

		Singleton.timeControl.RunBulletTime(1f, 0.1f, 1f, 1f);
		// A straight line from 1 down to 0.1 would stand at 0.55 halfway; the 0.4 to 0.7 band also
		// admits an eased curve.
		Engine.RunSeconds(0.5f);

		// halfway through a 1 s fade-in the scale is still well above the slow-motion 0.1
		Assert.InRange(Time.timeScale, 0.4f, 0.7f);
	}
}
