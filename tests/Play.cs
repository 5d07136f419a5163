using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;
using Xunit.Sdk;
using Zenmetor.Plugins.AInAppPurchase;

[assembly: Play.BeforeEachTest]

/// <summary>What the tests do as the player does, through the example's Host, and the resets before each test.</summary>
public static class Play
{
	/// <summary>
	/// Before every test: the store answers at once, and the once-a-launch flags (statics that outlive
	/// Engine.Reset) are those of a new process whose running event was already reminded, so that the
	/// shipped event's reminder opens only in the tests that ask for a new launch; the missions map
	/// shows the player's own tier again (it keeps the tier it last showed for the app's life).
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public class BeforeEachTest : BeforeAfterTestAttribute
	{
		public override void Before(MethodInfo methodUnderTest)
		{
			AInAppPurchase.holdRequests = false;
			HomeScreen.isOneTimeOfferShowed = false;
			HomeScreen.SingletonVars.initCheck = true;
			HomeScreen.SingletonVars._eventReminderShownThisLaunch = true;
			HomeScreen.SingletonVars._lastEventReminderPlayedMissionsCount = 0;
			typeof(MissionsScreen).GetField("_currentTier", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, -1);
		}
	}

	static HudScreen Hud { get { return Singleton.nui.hud; } }

	/// <summary>Home → MISSIONS (the daily-missions tip closed) → the mission's tier and its class's icon on the map
	/// (the game is started on the data folder first if it does not run).</summary>
	public static void OpenMission(string data, string id)
	{
		if (!Singleton.Exists()) Host.Start(data);
		var mission = Singleton.data.missions[id];
		Assert.True(Host.Tap("Buttons/MissionsButton"), Host.Screen());
		Host.Tap("OK");
		for (int i = 0; i < 2 && !Host.Screen().Contains("TIER " + mission.tier); i++) Host.Tap(mission.tier == 1 ? "Center/Tier/PrevButton" : "Center/Tier/NextButton");
		Assert.True(Host.Tap("Tier" + mission.tier + "/" + mission.missionClass + "/MapIcon(Clone)"));
		Engine.RunFrames(30);
		Assert.Contains("Right/InfoPanel/MissionInfoLabel: " + mission.description, Host.Screen());
	}

	/// <summary>The mission from the map through START and its briefing's START; the
	/// fight's chances seeded as the scene loads, then the frames given run.</summary>
	public static void StartMission(string data, string id = "story_1_1", int seed = 0, int frames = 30)
	{
		OpenMission(data, id);
		Assert.True(Host.Tap("Right/InfoPanel/StartButton"));
		Engine.RunFrames(30);
		UnityEngine.Random.seed = seed;
		Assert.True(Host.Tap("Center/StartButton"), Host.Screen());
		Engine.RunFrames(frames);
	}

	/// <summary>An enemy's shot at the player through the damage path.</summary>
	public static void Hurt(float damage)
	{
		Scene.Player.OnDamage(new DamageInfo(damage, DamageInfo.Type.Bullet, Scene.Enemies.First(), Vector3.zero));
	}

	/// <summary>Drags the aim zone so that the sight lands on the enemy's hit part (its head, else the one named).</summary>
	public static void AimAt(Character enemy, string part = "Hitbox")
	{
		Vector3 to = Scene.MainCamera.WorldToViewportPoint(enemy.transform.Find(part).position);
		Vector3 sight = Hud.sightViewportPosition;
		Assert.True(Host.Drag("RightTouchZone", (to.x - sight.x) * Screen.width, (to.y - sight.y) * Screen.height));
	}

	/// <summary>The player holds the HUD's fire button, aiming at the first enemy's head by drags, until the mission ends (or the test given passes).</summary>
	public static void ShootEverything(Func<bool> until = null)
	{
		Assert.True(Host.Press("FireButton"));
		for (int i = 0; i < 300 && !Scene.Mission.IsFinished() && (until == null || !until()); i++)
		{
			var enemy = Scene.Enemies.FirstOrDefault();
			if (enemy != null) AimAt(enemy);
			Engine.RunFrames(10);
		}
		Host.Release("FireButton");
	}

	/// <summary>The count of the consumable in the save file.</summary>
	public static int Saved(string data, string item)
	{
		Engine.RunFrames(2);
		var save = XDocument.Load(Path.Combine(data, Const.SaveFileName));
		return (int)save.Descendants("consumables").Elements("item").Single(i => (string)i.Element("key") == item).Element("value");
	}
}
