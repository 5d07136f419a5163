/*
 * Drives the home screen and the pause popup the way a player would, by tapping, dragging, typing
 * and pressing back on named UI paths. It checks the results in the screen text, the settings and
 * save files, the sound manager's instances, the ad request log and the scheduled notifications.
 * Each test owns a fresh data folder, so a restart with Host.Quit and Host.Start reads back only
 * what that test wrote. The helpers that read the pause popup work only while it is the active
 * window. Dispose resets the engine and removes the folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using UnityEngine;
using UnityStandIn;
using Xunit;
using Zenmetor.Plugins.AAds;
using Zenmetor.SoundManager;

/// <summary>The pause popup and its pages, settings, suspend/resume, the top bar's offers, music.</summary>
public class AppTests : IDisposable
{
	readonly string _data = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
	/// <summary>
	/// The pause popup's window name as it appears in the screen text, in brackets.
	/// </summary>
	const string Pause = "[PausePopup(Clone)]";
	/// <summary>
	/// Path prefix of the settings rows. Row 0 is sound, 1 music, 2 sensitivity and 3 the
	/// notifications toggle.
	/// </summary>
	const string Settings = "SettingsContainer/UIGridLayout/";
	const string NoNetwork = "Network connection is required to use this feature.";

	public void Dispose()
	{
		Engine.Reset();
		if (Directory.Exists(_data)) Directory.Delete(_data, true);
	}

	static void OpenPause()
	{
		Assert.True(Host.Tap("Left/Objects/SettingsButton"));
		Assert.Contains(Pause, Host.Screen());
	}

	static Transform InPause(string path)
	{
		// Looks only inside the active PausePopup, so it gives nothing useful once the popup is
		// closed.
		return Singleton.nui.windowManager.FindActiveWindowOfType<PausePopup>().transform.Find(path);
	}

	/// <summary>Drags a slider by screen pixels, as a finger would (the start's drag command).</summary>
	static void DragSlider(int row, float dx)
	{
		Assert.True(Host.Drag(Settings + "setting" + row + "/SettingSlider(Clone)", dx, 0));
	}

	static float Slider(int row)
	{
		return InPause(Settings + "setting" + row + "/SettingSlider(Clone)").GetComponent<UISimpleSlider>().progressValue;
	}

	static bool NotificationsChecked()
	{
		// The toggle counts as checked when its CheckMark object is active.
		return InPause(Settings + "setting3/SettingToggle(Clone)/CheckMark").gameObject.activeSelf;
	}

	static XElement SettingsFile(string data)
	{
		// Reads the settings file straight from the data folder, apart from what the game holds in
		// memory.
		return XDocument.Load(Path.Combine(data, Const.SettingsFileName)).Root;
	}

	[Fact]
	public void TheSettingsButtonOpensThePauseMenuAndItsPages()
	{
		Host.Start(_data);
		OpenPause();
		string screen = Host.Screen();
		// The screen text has lines of the form "path: text", so each label is looked for after ":
		// ".
		foreach (var text in new[] { "SETTINGS", "ENTER THE CODE", "ABOUT", "CREDITS", "HELP", "PRIVACY/TERMS", "MORE GAMES", "Sound", "Music", "Sensitivity", "Notifications" })
			Assert.Contains(": " + text, screen);

		Assert.True(Host.Tap("ABOUT"));
		Assert.Contains("AboutContainer/SimpleScroll(Clone)/Items/Label: A cover shooter", Host.Screen());
		Assert.DoesNotContain(": Sound", Host.Screen());
		Assert.True(Host.Tap("CREDITS"));
		Assert.Contains("CreditsContainer/SimpleScroll(Clone)/Items/Label: Made by", Host.Screen());
		Assert.True(Host.Tap("HELP"));
		Assert.Contains("HelpContainer/SimpleScroll(Clone)/Items/Label: Move between covers", Host.Screen());
		Assert.True(Host.Tap("PRIVACY/TERMS"));
		Assert.Equal(new[] { "http://publisher.example/legal" }, Engine.openedUrls);
		Assert.True(Host.Tap("SETTINGS"));
		Assert.Contains(": Notifications", Host.Screen());

		Assert.True(Host.Tap("CloseButton(Clone)"));
		Assert.DoesNotContain(Pause, Host.Screen());
		Assert.Contains("[HomeScreen(Clone)]", Host.Screen());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void SettingsAreLiveSavedOnCloseAndReadBackOnTheNextStart()
	{
		Host.Start(_data);
		OpenPause();
		// The slider shows the volume raised to 0.4. The default music volume 0.5 shows as about
		// 0.758.
		Assert.Equal(Mathf.Pow(0.5f, 0.4f), Slider(1), 3);
		Assert.True(NotificationsChecked());

		DragSlider(1, -240);   // music: 720 px = 720 units; 240 of the 400-unit bar
		// Worked example: 0.758 - 0.6 = 0.158 is shown, and the stored volume is 0.158 raised to
		// 2.5, about 0.0099. That value is applied to the sound manager at once.
		float shown = Mathf.Pow(0.5f, 0.4f) - 0.6f;
		Assert.Equal(shown, Slider(1), 3);
		float stored = Mathf.Pow(shown, 2.5f);
		Assert.Equal(stored, Singleton.settings.MusicVolume, 4);
		Assert.Equal(stored, SoundManager.Instance.VolumeMusic, 4);
		DragSlider(2, 100);    // sensitivity 1 shows 0.5; +0.25 stores 1.5
		Assert.True(Host.Tap(Settings + "setting3/SettingToggle(Clone)"));
		Assert.False(NotificationsChecked());
		// The toggle has already changed the setting, but the file still says true. The file is
		// written when the popup closes.
		Assert.Equal("true", SettingsFile(_data).Element("Notifications").Value);

		Assert.True(Host.Tap("CloseButton(Clone)"));
		var file = SettingsFile(_data);
		Assert.Equal("false", file.Element("Notifications").Value);
		Assert.Equal(1.5f, float.Parse(file.Element("Sensitivity").Value), 3);
		Assert.Equal(stored, float.Parse(file.Element("MusicVolume").Value), 4);
		// After quitting, the next start must rebuild every value from the file alone.
		Host.Quit();

		Host.Start(_data);
		Assert.False(Singleton.settings.Notifications);
		Assert.Equal(stored, SoundManager.Instance.VolumeMusic, 4);
		OpenPause();
		Assert.Equal(shown, Slider(1), 3);
		// Sensitivity 1.5 shows as 0.75 (half the value), and the untouched sound slider is at 1.
		Assert.Equal(0.75f, Slider(2), 3);
		Assert.Equal(1f, Slider(0), 3);
		Assert.False(NotificationsChecked());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AnUnreadableSettingsFileGivesTheDefaultsAndIsWrittenAnew()
	{
		Directory.CreateDirectory(_data);
		// The XML has no closing root and a volume that is not a number.
		File.WriteAllText(Path.Combine(_data, Const.SettingsFileName), "<SavedData><MusicVolume>loud</MusicVolume>");

		Host.Start(_data);

		// The defaults are music at 0.5 with notifications on, and the file is rewritten with
		// them.
		Assert.Equal(0.5f, Singleton.settings.MusicVolume);
		Assert.True(Singleton.settings.Notifications);
		Assert.Equal("0.5", SettingsFile(_data).Element("MusicVolume").Value);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void SuspendSchedulesNotificationsOnlyWhenTheSettingIsOnAndTheSaveFollows()
	{
		Host.Start(_data);
		// Energy below full gives the energy-refill notice something to announce.
		Singleton.playerInfo.stats.energy -= 3;
		int session = Singleton.playerInfo.statistics.globalStatistics.sessionId;

		Assert.Contains(": Energy level restored!", Host.Pause());
		// Suspending schedules the notice with a positive delay, and resuming clears every
		// scheduled notice.
		Assert.Contains(ANotificationManager.Scheduled, n => n.message == "Energy level restored!" && n.seconds > 0);
		Host.Resume();
		Assert.Empty(ANotificationManager.Scheduled);
		string save = File.ReadAllText(Path.Combine(_data, Const.SaveFileName));
		// The save written after the resume carries the session id raised by one.
		Assert.Contains("<sessionId>" + (session + 1) + "</sessionId>", save);

		OpenPause();
		Assert.True(Host.Tap(Settings + "setting3/SettingToggle(Clone)"));
		Assert.True(Host.Tap("CloseButton(Clone)"));
		// With notifications switched off, a suspend schedules nothing.
		Engine.ApplicationPause(true);
		Assert.Empty(ANotificationManager.Scheduled);
		Engine.ApplicationPause(false);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheTopBarOffersNeedANetworkAndOnlineGoToTheAdPlugins()
	{
		Host.Start(_data);
		Engine.reachability = NetworkReachability.NotReachable;
		foreach (var button in new[] { "FREE CREDITS", "MORE GAMES" })
		{
			AdsLog.Requests.Clear();
			Assert.True(Host.Tap(button));
			string screen = Host.Screen();
			Assert.Contains("[InfoPopup(Clone)]", screen);
			Assert.Contains(NoNetwork, screen);
			// The substrings match the requests the two offers make online, as listed below:
			// "ChartBoost.Show more_games" and "Advertising.LaunchGetFreeCredits".
			Assert.DoesNotContain(AdsLog.Requests, r => r.Contains("more_games") || r.Contains("FreeCredits"));
			Assert.True(Host.Tap("Ok"));
			Assert.DoesNotContain("[InfoPopup(Clone)]", Host.Screen());
		}

		// Online again, a few frames run before the taps.
		Engine.reachability = NetworkReachability.ReachableViaLocalAreaNetwork;
		Engine.RunFrames(3);
		AdsLog.Requests.Clear();
		Assert.True(Host.Tap("FREE CREDITS"));
		Assert.True(Host.Tap("MORE GAMES"));
		Assert.Contains("Advertising.LaunchGetFreeCredits", AdsLog.Requests);
		Assert.Contains("ChartBoost.Show more_games", AdsLog.Requests);
		// The more-games address is opened by Amazon builds only; the device is a Google one.
		Assert.Empty(Engine.openedUrls);
		Assert.DoesNotContain("[InfoPopup(Clone)]", Host.Screen());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheBackKeyClosesTheTopPopupFirst()
	{
		Host.Start(_data);
		OpenPause();
		Engine.reachability = NetworkReachability.NotReachable;
		Engine.RunFrames(3);
		Assert.True(Host.Tap("MORE GAMES"));
		Assert.Contains(NoNetwork, Host.Screen());

		// The first Back closes only the no-network popup, and the pause popup stays open. The
		// second closes the pause popup and does not bring up the exit prompt.
		Host.Back();
		Assert.DoesNotContain(NoNetwork, Host.Screen());
		Assert.Contains(Pause, Host.Screen());
		Host.Back();
		string screen = Host.Screen();
		Assert.DoesNotContain(Pause, screen);
		Assert.DoesNotContain("[ExitPrompt]", screen);
		Assert.Contains("[HomeScreen(Clone)]", screen);
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void TheHomePlaysTheMenuMusicAndANewTrackTakesOverOnTheNextFrame()
	{
		Host.Start(_data);
		// Last picks the newest instance with that name.
		var menu = SoundManager.Instance.Instances.Last(i => i.Name == "BGM_Menu_1a");
		Assert.Equal(SoundState.Playing, menu.State);
		Assert.Equal(Singleton.settings.MusicVolume, SoundManager.Instance.VolumeMusic);

		// The new track is created stopped, and the menu track keeps playing until the next frame.
		// Then they swap, and the old instance leaves the manager's list.
		App.Instance.PlayMusic("BGM_Other");
		var other = SoundManager.Instance.Instances.Last(i => i.Name == "BGM_Other");
		Assert.Equal(SoundState.Stopped, other.State);
		Assert.Equal(SoundState.Playing, menu.State);
		Engine.RunFrames(1);
		Assert.Equal(SoundState.Playing, other.State);
		Assert.Equal(SoundState.Stopped, menu.State);
		Assert.DoesNotContain(menu, SoundManager.Instance.Instances);

		App.Instance.StopMusic();
		Assert.Equal(SoundState.Stopped, other.State);
	}

	[Fact]
	public void TwoReleasesOfTheCloseButtonInTheCornerOpenTheBuildInfoPage()
	{
		Host.Start(_data);
		OpenPause();
		// The close button's world position is converted to screen pixels through the UI camera.
		// The drag vector leads from there to a point 10 pixels in from the right edge and 10
		// pixels up from the bottom.
		Vector3 at = Singleton.nui.GetComponentInChildren<UICamera>().cachedCamera.WorldToScreenPoint(InPause("CloseButton(Clone)").position);
		Vector2 toCorner = new Vector2(UnityEngine.Screen.width - 10, 10) - new Vector2(at.x, at.y);

		// Releasing the drag away from the button does not close the popup. A release elsewhere in
		// between does not undo the first corner release, so the second corner release opens the
		// build info page.
		Assert.True(Host.Drag("CloseButton(Clone)", toCorner.x, toCorner.y));
		Assert.True(Host.Drag("CloseButton(Clone)", -300, -300));
		Assert.DoesNotContain("Build tag:", Host.Screen());
		Assert.True(Host.Drag("CloseButton(Clone)", toCorner.x, toCorner.y));
		string screen = Host.Screen();
		Assert.Contains("SecretContainer/SimpleScroll(Clone)/Items/Label: Fps info: ", screen);
		Assert.Contains("Build tag:", screen);
		Assert.Contains(Pause, screen);

		Assert.True(Host.Tap("CloseButton(Clone)"));
		Assert.DoesNotContain(Pause, Host.Screen());
		Assert.Empty(Engine.exceptions);
	}

	[Fact]
	public void AnInviteCodeIsTakenOnce()
	{
		Host.Start(_data);
		for (int i = 0; i < 2; i++)
		{
			OpenPause();
			Assert.True(Host.Tap("ENTER THE CODE"));
			var popup = Singleton.nui.windowManager.FindActiveWindowOfType<MGMCodePopup>();
			Assert.NotNull(popup);
			// Ok with no code typed leaves the code popup open.
			Assert.True(Host.Tap("Ok"));
			Assert.NotNull(Singleton.nui.windowManager.FindActiveWindowOfType<MGMCodePopup>());
			// The code is typed with spaces around it and is stored trimmed, as the save check at
			// the end shows.
			Assert.True(Host.Type(" FRIEND7 "));
			Assert.True(Host.Tap("Ok"));
			// The first entry is accepted and the second is refused.
			Assert.Contains(i == 0 ? "The code was accepted." : "This code can not be used.", Host.Screen());
			// Two Back presses take the screen back past the pause popup.
			Host.Back();
			Host.Back();
			Assert.DoesNotContain(Pause, Host.Screen());
		}
		Engine.RunFrames(1);
		// The save file is read only after one more frame has run.
		Assert.Contains("<string>FRIEND7</string>", File.ReadAllText(Path.Combine(_data, Const.SaveFileName)));
		Assert.Empty(Engine.exceptions);
	}
}
