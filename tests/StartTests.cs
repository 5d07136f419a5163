/*
 * Drives the game's start through the Host and Engine test harness and checks what the player sees
 * and keeps. A first start must land on the Home level with the configured starting currencies in
 * the top bar, and a save must survive a quit and a new start. A version 1 save must be replaced,
 * data numbers must parse the same under a comma-decimal culture, the back key must open a quit
 * prompt, and a quality level must set the physics step. Each test gets its own temporary data
 * folder, and Dispose resets the engine and deletes that folder.
 */
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityStandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The start: scene 0 to the home screen, the save across starts, the back key.</summary>
public class StartTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance per test, so each test gets a fresh folder and never sees
	/// another test's save.
	/// </summary>
	readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		// Clears the harness's static engine state, such as recorded exceptions and the quit
		// request, so the next test starts clean.
		Engine.Reset();
		if (Directory.Exists(_data)) Directory.Delete(_data, true);
	}

	/// <summary>
	/// Snapshot of the four top-bar values joined by "|". ASecondStartKeepsTheSave compares it
	/// whole, and AssertTopBarShown splits it back.
	/// </summary>
	static string TopBar()
	{
		var stats = Singleton.playerInfo.stats;
		return string.Join("|", "lvl " + stats.level, UIUtil.FormatRpCurrencyString(stats.rp, true),
			UIUtil.FormatScCurrencyString(stats.softCurrency, true), UIUtil.FormatHcCurrencyString(stats.hardCurrency, true));
	}

	static void AssertTopBarShown(string screen)
	{
		// Each value must appear as a label's text after ": " in the screen dump.
		foreach (var value in TopBar().Split('|'))
			Assert.Contains(": " + value, screen);
	}

	[Fact]
	public void StartOpensTheHomeScreenWithTheNewPlayersValues()
	{
		Host.Start(_data);

		Assert.Equal("Home", Application.loadedLevelName);
		var common = Singleton.data.common;
		var stats = Singleton.playerInfo.stats;
		Assert.Equal(common.startHard, stats.hardCurrency);
		Assert.Equal(common.startSoft, stats.softCurrency);
		Assert.Equal(common.startRp, stats.rp);
		string screen = Host.Screen();
		Assert.Contains("[HomeScreen(Clone)]", screen);
		Assert.Contains("[HomeOverlay(Clone)]", screen);
		AssertTopBarShown(screen);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void ASecondStartKeepsTheSave()
	{
		Host.Start(_data);
		// Earning 250 soft makes the save differ from a new player's, so a save lost on restart
		// would show.
		Singleton.playerInfo.stats.EarnMoney("soft", 250, "test", "test");
		Singleton.playerInfo.Save();
		Engine.RunFrames(2);
		string before = TopBar();
		Host.Quit();

		Host.Start(_data);

		Assert.Equal(before, TopBar());
		AssertTopBarShown(Host.Screen());
	}

	[Fact]
	public void ASaveOfAnOlderVersionIsReplacedByANewPlayers()
	{
		Directory.CreateDirectory(_data);
		// A save whose version attribute is 1; after the start the soft currency is the starting
		// value and the file no longer holds that attribute.
		File.WriteAllText(Path.Combine(_data, Const.SaveFileName), "<?xml version=\"1.0\"?><SaveData version=\"1\" />");

		Host.Start(_data);

		Assert.Equal(Singleton.data.common.startSoft, Singleton.playerInfo.stats.softCurrency);
		Assert.DoesNotContain("version=\"1\"", File.ReadAllText(Path.Combine(_data, Const.SaveFileName)));
	}

	[Fact]
	public void DataNumbersReadTheSameOnADeviceWithADecimalComma()
	{
		var culture = CultureInfo.CurrentCulture;
		// de-DE writes decimals with a comma, so culture-dependent parsing of "0.6" would go
		// wrong. The finally restores the culture for later tests.
		CultureInfo.CurrentCulture = new CultureInfo("de-DE");
		try
		{
			new MissionOption { name = "powerRatios", value = "0.6, 0.8, 1, 1.2" }.Process();
			var robot = new EnemyData { mods = "", morph = "robot_damaged, hp, 0.5" };
			robot.Process();
			Assert.Equal(new[] { 0.6f, 0.8f, 1f, 1.2f }, MissionOption.powerRatios);
			Assert.Equal(0.5f, robot.morphValue);
		}
		finally { CultureInfo.CurrentCulture = culture; }
	}

	[Fact]
	public void TheBackKeyOnTheHomeScreenAsksToQuit()
	{
		Host.Start(_data);

		Host.Back();
		string screen = Host.Screen();
		Assert.Contains("[ExitPrompt]", screen);
		Assert.Contains("Quit?", screen);
		Assert.Contains("NO", screen);

		// Tap's result is asserted true, so a missing button fails the test right here.
		Assert.True(Host.Tap("NO"));
		Assert.DoesNotContain("[ExitPrompt]", Host.Screen());
		Assert.False(Engine.quitRequested);

		Host.Back();
		Assert.True(Host.Tap("YES"));
		Assert.True(Engine.quitRequested);
	}

	[Fact]
	public void TheQualityLevelSetsThePhysicsStepWhichANewStepAndARestartWhilePausedKeep()
	{
		Zenmetor.AndroidQualitySettings.Quality = Zenmetor.AndroidQuality.NexusOne;
		// Resetting the quality to Unknown in the finally keeps it from leaking into later tests.
		try { Host.Start(_data); } finally { Zenmetor.AndroidQualitySettings.Quality = Zenmetor.AndroidQuality.Unknown; }

		Assert.Equal(0.025f, Time.fixedDeltaTime);
		// AndroidHigh_NoVr: post effects without the VR effect
		Assert.True(Singleton.quality.PostEffects);
		Assert.False(Singleton.quality.VREffect);

		// A step set while running must reach Time.fixedDeltaTime. A pause, a Restart and an
		// unpause must not bring back the quality's 0.025.
		TimeControl.PhysicsFixedTimestep = 0.02f;
		Engine.RunFrames(2);
		Assert.Equal(0.02f, Time.fixedDeltaTime);

		TimeControl.Pause(true, TimeControl.PauseTypes.Dialog);
		Engine.RunFrames(2);
		TimeControl.Restart();
		TimeControl.Pause(false, TimeControl.PauseTypes.Dialog);
		Engine.RunFrames(2);
		Assert.Equal(0.02f, Time.fixedDeltaTime);
	}
}
