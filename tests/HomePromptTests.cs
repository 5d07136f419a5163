using System;
using System.IO;
using UnityEngine;
using UnityStandIn;
using Xunit;

/// <summary>The home screen's prompts: level-up, energy, the event, rate-me, the banners, the video offer.</summary>
public class HomePromptTests : IDisposable
{
	readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(_data)) Directory.Delete(_data, true);
	}

	string SaveText()
	{
		Singleton.playerInfo.Save();
		Engine.RunFrames(2);
		return File.ReadAllText(Path.Combine(_data, Const.SaveFileName));
	}

	[Fact]
	public void XpPastTheLevelOpensTheLevelUpPopupThatPaysTheRewardsOnce()
	{
		Host.Start(_data);
		var stats = Singleton.playerInfo.stats;
		stats.energy = 2;
		int soft = stats.softCurrency, hard = stats.hardCurrency, rp = stats.rp;

		stats.xp += Singleton.data.GetLevelData(1).nextLevelXP;
		Engine.RunFrames(5);

		string screen = Host.Screen();
		Assert.Contains("[LevelUpPopup(Clone)]", screen);
		Assert.Contains("LEVEL UP 2", screen);
		var level = Singleton.data.GetLevelData(2);
		Assert.Equal(soft + level.rewardSoft, stats.softCurrency);
		Assert.Equal(hard + level.rewardHard, stats.hardCurrency);
		Assert.Equal(rp + level.rewardRp, stats.rp);
		Assert.Equal(stats.maxEnergy, stats.energy);
		Assert.Equal((int)LevelUpStates.Resolved, stats.levelUpState);

		Assert.True(Host.Tap("CONTINUE"));
		Engine.RunFrames(30);
		screen = Host.Screen();
		Assert.DoesNotContain("LevelUpPopup", screen);
		Assert.Contains("lvl 2", screen);
		Assert.Equal(soft + level.rewardSoft, stats.softCurrency);
		Assert.Empty(Engine.exceptions);
	}
}
