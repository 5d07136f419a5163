/*
 * The tests start the game on a data folder of their own and change player stats, mission data or
 * the event's dates directly. They then run frames and read the screen's text and the save file.
 * SaveText forces a save and reads the file back. SetEventTo moves the shipped event into or out
 * of its running window. QuitMission fires the mission-finished event without loading a scene.
 * PlayAMission goes from home to a mission and back, which is where home-screen prompts are
 * checked. Prompts only show after frames run, so each change is followed by Engine.RunFrames
 * before the screen is read.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using UnityStandIn;
using Xunit;
using Zenmetor.Plugins.AAds;

/// <summary>The home screen's prompts: level-up, energy, the event, rate-me, the banners, the video offer.</summary>
public class HomePromptTests : IDisposable
{
	readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	/// <summary>
	/// Tests call this before Host.Start when the start-up reminder must appear.
	/// </summary>
	static void FirstLaunch() { HomeScreen.SingletonVars.initCheck = false; }

	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(_data)) Directory.Delete(_data, true);
	}

	/// <summary>
	/// The save file within this test's own folder.
	/// </summary>
	string SavePath { get { return Path.Combine(_data, Const.SaveFileName); } }

	string SaveText()
	{
		// This saves first and then runs two frames, so the text read reflects the current state.
		Singleton.playerInfo.Save();
		Engine.RunFrames(2);
		return File.ReadAllText(SavePath);
	}

	/// <summary>
	/// Inside this class the name Mission means this method, which is why the enum type is written
	/// global::Mission below.
	/// </summary>
	static MissionData Mission(string id) { return Singleton.data.missions[id]; }

	/// <summary>The event of the data, moved so that it runs now (or ended a minute ago).</summary>
	static EventData SetEventTo(bool running)
	{
		var ev = Singleton.data.missionEvent;
		// When running, the event started a day ago and ends in a day. When ended, it started ten
		// days ago and ended a minute ago.
		ev.startDateUtc = DateTime.UtcNow.AddDays(running ? -1 : -10);
		ev.finishDateUtc = running ? DateTime.UtcNow.AddDays(1) : DateTime.UtcNow.AddMinutes(-1);
		return ev;
	}

	/// <summary>What a mission the player left by Quit leaves behind (the mission scene is not needed for it).</summary>
	static void QuitMission(MissionData mission)
	{
		Singleton.game.SetCurrentMission(mission, global::Mission.Difficulty.Normal);
		Singleton.events.onMissionFinished(global::Mission.ExitReason.UserQuit, mission, global::Mission.Difficulty.Normal);
	}

	/// <summary>From the missions screen a mission starts (as its start button ends), and the player comes back home.</summary>
	static void PlayAMission(string id)
	{
		Assert.True(Host.Tap("MISSIONS"));
		// This goes to the mission level directly rather than through the start button. It gives
		// the scene 40 frames, then 60 frames to come home.
		Singleton.game.GoToGameLevel(Mission(id));
		Engine.RunFrames(40);
		Singleton.game.GoToHome();
		Engine.RunFrames(60);
	}

	[Fact]
	public void XpPastTheLevelOpensTheLevelUpScreenThatPaysTheRewardsOnce()
	{
		Host.Start(_data);
		var stats = Singleton.playerInfo.stats;
		// Low energy makes the level-up's refill to the maximum visible.
		stats.energy = 2;
		int soft = stats.softCurrency, hard = stats.hardCurrency, rp = stats.rp;

		// Adding exactly level 1's step reaches the level 2 threshold.
		stats.xp += Singleton.data.GetLevelData(1).nextLevelXP;
		Engine.RunFrames(5);

		string screen = Host.Screen();
		Assert.Contains("[LevelUpScreen(Clone)]", screen);
		Assert.Contains("LEVEL UP 2", screen);
		var level = Singleton.data.GetLevelData(2);
		Assert.Equal(soft + level.rewardSoft, stats.softCurrency);
		Assert.Equal(hard + level.rewardHard, stats.hardCurrency);
		Assert.Equal(rp + level.rewardRp, stats.rp);
		Assert.Equal(stats.maxEnergy, stats.energy);

		Assert.True(Host.Tap("CONTINUE"));
		Engine.RunFrames(30);
		screen = Host.Screen();
		Assert.DoesNotContain("LevelUpScreen", screen);
		Assert.Contains("lvl 2", screen);
		Assert.Contains("⚡10/10", screen);
		// CONTINUE pays nothing more; levelUpState 0 in the save shows no level-up is left
		// pending.
		Assert.Equal(soft + level.rewardSoft, stats.softCurrency);
		Assert.Matches("<levelUpState>\\s*<Value>0</Value>", SaveText());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void EnergyRegeneratesWhileAwayUpToTheMaximumAndTheTopBarFollows()
	{
		Action<TimeSpan> comeBackAfter = away =>
		{
			SaveText();
			Host.Quit();
			File.WriteAllText(SavePath, Regex.Replace(File.ReadAllText(SavePath), "lastEnergyUpdateTime=\"\\d+\"", "lastEnergyUpdateTime=\"" + (DateTime.UtcNow - away).Ticks + "\""));
			Host.Start(_data);
		};
		Host.Start(_data);
		Singleton.playerInfo.stats.energy = 4;
		// The player comes back six minutes later: 0.5 energy a minute.
		comeBackAfter(TimeSpan.FromMinutes(6));
		Engine.RunSeconds(2);

		// 4 + 6 min × 0.5 = 7. The upper bound leaves room for the two seconds run since. The
		// label shows the whole number.
		Assert.InRange(Singleton.playerInfo.stats.energy, 7f, 7.2f);
		Assert.Contains("TopMenu/Energy/Label: ⚡7/10", Host.Screen());

		// Five hours would regenerate 150 energy, but energy stops at maxEnergy.
		comeBackAfter(TimeSpan.FromHours(5));
		Assert.Equal(Singleton.data.common.maxEnergy, Singleton.playerInfo.stats.energy);
		Assert.Contains("⚡10/10", Host.Screen());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheShippedEventIsRemindedOnTheFirstStartAndItsMissionStartsFromTheEventScreen()
	{
		FirstLaunch();
		Host.Start(_data);

		// This relies on the shipped event's own dates putting it in its running window.
		Assert.True(Singleton.data.missionEvent.IsRunning());
		string screen = Host.Screen();
		Assert.Contains("[EventReminderScreen(Clone)]", screen);
		Assert.Contains("Event is now live!", screen);
		Assert.True(Host.Tap("YES"));
		Assert.Contains("[MissionsScreen(Clone)]", Host.Screen());
		// The tutorial popup may or may not show; it is closed only if it is present.
		if (Host.Screen().Contains("[TutorialInfoPopup(Clone)]")) Host.Tap("OK");
		Mission("event_1_1").DownloadDLC(); // the event's pack on the device first
		Engine.RunFrames(200);

		Assert.True(Host.Tap("Right/InfoPanel/StartButton"));
		Engine.RunFrames(90);
		screen = Host.Screen();
		Assert.Contains("[EventScreen(Clone)]", screen);
		Assert.Contains("Center/Caption: Mission: Iran Event 1/2", screen);
		Assert.Contains("Mission 1", screen);
		// START spends the mission's energy from the full 10; the comparison uses 0 decimal
		// places.
		Assert.Equal(10 - Mission("event_1_1").energy, Singleton.playerInfo.stats.energy, 0);
		Assert.Empty(Engine.exceptions);

		// A touch on the lowest fifth of the screen starts the mission.
		Assert.True(Host.Tap("Center/Items/List/Input"));
		Engine.RunFrames(30);
		Assert.Equal("event_1_1", Singleton.game.lastMission.id);
		Assert.Equal(Mission("event_1_1").scene, Application.loadedLevelName);
		Assert.Contains("[HudScreen(Clone)]", Host.Screen());
	}

	[Fact]
	public void ARunningEventIsRemindedOnceALaunchAndAgainEveryFifthMission()
	{
		FirstLaunch();
		Host.Start(_data);
		Assert.True(Host.Tap("NO"));
		Assert.Contains("[HomeScreen(Clone)]", Host.Screen());

		// The launch reminder was dismissed above. Each of six missions comes home and records
		// whether the reminder came back, dismissing it if so.
		var reminded = Enumerable.Range(1, 6).Select(n =>
		{
			PlayAMission("training_1_a");
			bool r = Host.Screen().Contains("[EventReminderScreen(Clone)]");
			if (r) Assert.True(Host.Tap("NO"));
			return r;
		}).ToArray();

		// The fifth mission brings the reminder again, and the sixth does not.
		Assert.Equal(new[] { false, false, false, false, true, false }, reminded);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AnEndedEventPaysItsRewardOnceOnTheEventEndScreen()
	{
		Host.Start(_data);
		// With both event missions complete, the ended event pays its reward on the home screen
		// within five frames.
		Mission("event_1_1").Complete();
		Mission("event_1_2").Complete();
		var ev = SetEventTo(running: false);
		int hard = Singleton.playerInfo.stats.hardCurrency;
		Engine.RunFrames(5);

		string screen = Host.Screen();
		Assert.Contains("[EventEndScreen(Clone)]", screen);
		Assert.Contains("OCP WAS IMPRESSED WITH YOUR PERFORMANCE AND HERE IS YOUR REWARD:", screen);
		Assert.Equal(hard + ev.rewardValue, Singleton.playerInfo.stats.hardCurrency);
		// After paying, the event no longer asks to be rewarded, and the balance stays the same
		// when home is shown again.
		Assert.False(ev.shouldBeRewarded);

		Assert.True(Host.Tap("Ok"));
		Singleton.game.GoToHome();
		Engine.RunFrames(60);
		Assert.Contains("[HomeScreen(Clone)]", Host.Screen());
		Assert.DoesNotContain("EventEndScreen", Host.Screen());
		Assert.Equal(hard + ev.rewardValue, Singleton.playerInfo.stats.hardCurrency);
		Assert.Contains("<lastEventRewarded>" + ev.id + "</lastEventRewarded>", SaveText());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AnEndedEventWithoutItsFinalMissionOnlyClosesTheEvent()
	{
		Host.Start(_data);
		// Only the first event mission is complete, so the end screen pays nothing but still
		// clears shouldBeRewarded.
		Mission("event_1_1").Complete();
		var ev = SetEventTo(running: false);
		int hard = Singleton.playerInfo.stats.hardCurrency;
		Engine.RunFrames(5);

		Assert.Contains("OCP WAS NOT IMPRESSED", Host.Screen());
		Assert.Equal(hard, Singleton.playerInfo.stats.hardCurrency);
		Assert.False(ev.shouldBeRewarded);
	}

	[Fact]
	public void RateMeWaitsForTwoStoryMissionsAsksAtMostTwiceAndRateNowOpensTheGamesPage()
	{
		Host.Start(_data);
		var statistics = Singleton.playerInfo.statistics.globalStatistics;
		Func<int, bool> promptedAfter = story =>
		{
			statistics.missionsCompletedByClass["story"] = story;
			Singleton.game.GoToHome();
			Engine.RunFrames(60);
			return Host.Screen().Contains("ENJOYING THE GAME?");
		};

		// The trace: 1 story mission, no prompt; 2, prompt, put off by LATER; 3, none; 5, the
		// second prompt; 9, none, because the prompt count stays at 2.
		Assert.False(promptedAfter(1));
		Assert.True(promptedAfter(2));
		Assert.True(Host.Tap("LATER"));
		Assert.False(promptedAfter(3));
		// LATER opens no page.
		Assert.Empty(Engine.openedUrls);
		Assert.True(promptedAfter(5));
		Assert.Equal(2, statistics.numRateMePrompts);
		Assert.True(Host.Tap("RATE\nNOW"));
		Assert.Equal(new[] { AJavaTools.Internet.GetGameURL() }, Engine.openedUrls);
		Assert.DoesNotContain("ENJOYING THE GAME?", Host.Screen());
		Assert.Equal(1, statistics.numRateMeAcceptances);
		Assert.Contains("numRateMeAcceptances>1<", SaveText());
		Assert.False(promptedAfter(9));
		Assert.Equal(2, statistics.numRateMePrompts);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AFullDailyTierOffersItsWeaponAtTheDailyDiscount()
	{
		Host.Start(_data);
		var daily = Mission("daily_1");
		// Three completions fill the daily tier.
		daily.Complete(); daily.Complete(); daily.Complete();
		Singleton.game.SetCurrentMission(daily, global::Mission.Difficulty.Normal);
		var stats = Singleton.playerInfo.stats;
		// The extra 500 soft currency makes sure the discounted price can be paid; 1200 is what
		// the test expects the purchase to cost.
		stats.EarnMoney("soft", 500, "test", "test");
		int soft = stats.softCurrency;
		Engine.RunFrames(5);

		string screen = Host.Screen();
		Assert.Contains("[DailyHuntPopup(Clone)]", screen);
		Assert.Contains("ONE TIME OFFER", screen);
		Assert.Contains("NameLabel: TIER 1: Shotgun", screen);
		Assert.Contains("DiscountLabel: 20% OFF", screen);
		Assert.True(Host.Tap("BUY"));

		Assert.DoesNotContain("DailyHuntPopup", Host.Screen());
		Assert.True(Singleton.playerInfo.weapons.HasWeapon("shotgun"));
		Assert.Equal(soft - 1200, stats.softCurrency);
		Assert.Equal(0, Singleton.statistics.globalStatistics.dailyMissionWeapon);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void LevelsAreReachedAtTheSumOfTheStepsBelowThemAndXpStopsAtTheMaximum()
	{
		Host.Start(_data);
		var stats = Singleton.playerInfo.stats;
		int threshold = 0;
		for (int level = 2; level <= Singleton.data.maxLevel; level++)
		{
			threshold += Singleton.data.GetLevelData(level - 1).nextLevelXP;
			// The threshold adds up the steps of every lower level: level 3 needs step(1) +
			// step(2). One xp below gives the level before, and the threshold itself gives the
			// level with 0 progress.
			stats.xp = threshold - 1;
			Assert.Equal(level - 1, stats.level);
			stats.xp = threshold;
			Assert.Equal(level, stats.level);
			Assert.Equal(0f, stats.levelProgress);
		}
		// xp is clamped to maxXP, and the level stops at maxLevel.
		stats.xp = int.MaxValue;
		Assert.Equal(Singleton.data.maxXP, stats.xp);
		Assert.Equal(Singleton.data.maxLevel, stats.level);
		// One pending level-up pays the level reached, once.
		int soft = stats.softCurrency;
		// A second ResolveLevelUp pays nothing.
		stats.ResolveLevelUp();
		stats.ResolveLevelUp();
		Assert.Equal(soft + Singleton.data.GetLevelData(Singleton.data.maxLevel).rewardSoft, stats.softCurrency);
	}

	[Fact]
	public void AnEventStartingWithinThreeDaysIsAnnouncedOnceALaunch()
	{
		Host.Start(_data);
		// A launch that has reminded nothing yet; the shipped event is moved ahead before a frame runs.
		HomeScreen.SingletonVars._eventReminderShownThisLaunch = false;
		var ev = Singleton.data.missionEvent;
		Func<double, bool> announcedWhenStartingIn = days =>
		{
			ev.startDateUtc = DateTime.UtcNow.AddDays(days);
			ev.finishDateUtc = ev.startDateUtc.AddDays(7);
			Assert.True(Host.Tap("MISSIONS"));
			if (Host.Screen().Contains("[TutorialInfoPopup(Clone)]")) Host.Tap("OK");
			Host.Back();
			return Host.Screen().Contains("[EventReminderScreen(Clone)]");
		};

		// Five days ahead is not announced. Two days ahead is announced, with only an Ok button.
		// After that, one day ahead is not announced again in the same launch.
		Assert.False(announcedWhenStartingIn(5));
		Assert.True(announcedWhenStartingIn(2));
		string screen = Host.Screen();
		Assert.Contains("Upcoming event!", screen);
		Assert.DoesNotContain("NoButton", screen);
		Assert.True(Host.Tap("Ok"));
		Assert.Contains("[HomeScreen(Clone)]", Host.Screen());
		Assert.False(announcedWhenStartingIn(1));
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheDailyOfferWaitsForAFullDayAndSkipsOwnedWeapons()
	{
		Host.Start(_data);
		var daily = Mission("daily_1");
		// Two completions do not fill the tier, so no offer shows.
		daily.Complete(); daily.Complete();
		Singleton.game.SetCurrentMission(daily, global::Mission.Difficulty.Normal);
		Engine.RunFrames(5);
		Assert.DoesNotContain("DailyHuntPopup", Host.Screen());

		daily.Complete();
		// Owning the shotgun makes the offer skip to tier 2's railgun at 10% off.
		Singleton.playerInfo.weapons.AddWeapon("shotgun");
		int soft = Singleton.playerInfo.stats.softCurrency;
		Singleton.game.GoToHome();
		Engine.RunFrames(60);
		string screen = Host.Screen();
		Assert.Contains("NameLabel: TIER 2: Railgun", screen);
		Assert.Contains("DiscountLabel: 10% OFF", screen);
		Assert.True(Host.Tap("NO, THANKS"));
		Assert.DoesNotContain("DailyHuntPopup", Host.Screen());
		Assert.False(Singleton.playerInfo.weapons.HasWeapon("railgun"));
		// Declining costs nothing and buys nothing.
		Assert.Equal(soft, Singleton.playerInfo.stats.softCurrency);
		Assert.Equal(1, Singleton.statistics.globalStatistics.dailyMissionWeapon);
	}

	[Fact]
	public void TheBannerOffersAnAffordableWeaponAfterTheFirstMissionAndEveryThirdAfter()
	{
		Host.Start(_data);
		SetEventTo(running: false); // no reminder on the fifth mission
		var stats = Singleton.playerInfo.stats;
		// With no soft currency, the first mission's banner finds no affordable weapon.
		stats.SpendMoney("soft", stats.softCurrency, "test", "test", "test");
		PlayAMission("training_1_a");
		Assert.DoesNotContain("EnoughCurrencyPopup", Host.Screen());

		// 2000 soft currency makes the shotgun affordable for missions 2 to 6.
		stats.EarnMoney("soft", 2000, "test", "test");
		var shown = Enumerable.Range(2, 5).Select(n =>
		{
			PlayAMission("training_1_a");
			string screen = Host.Screen();
			if (!screen.Contains("[EnoughCurrencyPopup(Clone)]")) return false;
			Assert.Contains("WEAPON AVAILABLE", screen);
			Assert.Contains("Shotgun", screen);
			Assert.True(Host.Tap("BUY"));
			Assert.Contains("[ShopScreen(Clone)]", Host.Screen());
			Host.Back();
			return true;
		}).ToArray();

		// Only the fourth mission shows the banner; together with the first, six missions were
		// played.
		Assert.Equal(new[] { false, false, true, false, false }, shown);
		Assert.Equal(6, Singleton.game.countMissionsPLayed);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheEnergyVideoOfferHasNoVideoToShow()
	{
		Host.Start(_data);
		var stats = Singleton.playerInfo.stats;
		stats.energy = 1;
		// Only the ad requests made after this count are checked.
		int requests = AdsLog.Requests.Count;
		Assert.True(Host.Tap("MISSIONS"));
		if (Host.Screen().Contains("[TutorialInfoPopup(Clone)]")) Host.Tap("OK");
		Assert.True(Host.Tap("Right/InfoPanel/StartButton"));
		Assert.Contains("[NotEnoughEnergyPopup]", Host.Screen());
		Assert.True(Host.Tap("Ok"));

		string screen = Host.Screen();
		Assert.Contains("[WatchVideoPopup(Clone)]", screen);
		Assert.Contains("INSUFFICIENT ENERGY", screen);
		Assert.Contains("Hey, watch this FREE video and restore 5 energy.", screen);
		Assert.True(Host.Tap("GET REWARD"));
		Engine.RunFrames(30);

		// The video is asked for; with no video the stand-in never reports one watched.
		Assert.Equal("VideoAds.Show", AdsLog.Requests.Skip(requests).Last());
		screen = Host.Screen();
		Assert.DoesNotContain("WatchVideoPopup", screen);
		Assert.Contains("[MissionsScreen(Clone)]", screen);
		// No video was reported watched, so energy stays at 1 while the offer still counts as
		// shown once.
		Assert.Equal(1f, stats.energy, 0);
		Assert.Equal(1, stats.GetCVAInfo("cva_energy").shown);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheMissionEndOfferShowsOnEverySecondQuitOrFailureAndStopsAtItsMaximum()
	{
		Host.Start(_data);
		// Quitting story_1_1 triggers the offer without a popup showing.
		QuitMission(Mission("story_1_1"));
		Engine.RunFrames(5);
		Assert.DoesNotContain("WatchVideoPopup", Host.Screen());

		var cva = Singleton.cva;
		var m = Mission("story_1_1");
		var shown = Enumerable.Range(0, 12).Select(i =>
		{
			bool s = cva.TryShowCVA(global::Mission.ExitReason.FailurePlayerKilled, m);
			// Any popup is closed, so each try starts with none open.
			Singleton.nui.windowManager.FindActiveWindowOfType<WatchVideoPopup>()?.Close();
			return s;
		}).ToArray();

		// The home screen's check above was the first trigger; the placement shows at most 5 times.
		Assert.Equal(new[] { true, false, true, false, true, false, true, false, true, false, false, false }, shown);
		// A successful mission never triggers the offer.
		Assert.False(cva.TryShowCVA(global::Mission.ExitReason.Success, m));
		Assert.Equal(5, Singleton.playerInfo.stats.GetCVAInfo("cva_failed").shown);
		// The save may hold the count as an attribute or as an element.
		Assert.Matches("shown=\"5\"|<shown>5</shown>", SaveText());
	}

	[Fact]
	public void AVideoOfferOffForPayersIsShownToNonPayersOnly()
	{
		Host.Start(_data);
		var offer = Singleton.data.cvaPlacements["cva_energy"];
		// With the offer turned off for payers, one purchase is enough to hide it; with no
		// purchases, the same trigger shows it.
		offer.showForPayers = false;
		Singleton.playerInfo.statistics.globalStatistics.iapsPurchased = 1;
		Assert.False(offer.TryShow(CVAPlacementData.Trigger.EnergyNeeded));
		Assert.DoesNotContain("WatchVideoPopup", Host.Screen());

		Singleton.playerInfo.statistics.globalStatistics.iapsPurchased = 0;
		Assert.True(offer.TryShow(CVAPlacementData.Trigger.EnergyNeeded));
		Assert.Contains("[WatchVideoPopup(Clone)]", Host.Screen());
	}
}
