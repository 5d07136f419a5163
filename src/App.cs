/*
 * Acts as the persistent application root: a lazily created component that survives scene loads,
 * starts the analytics, ad, social and purchase plugins, turns pause and resume into session
 * logging, local notification scheduling and saving, and turns ad and gifting rewards into
 * currency grants. Each frame, Update ticks the network-reachability cache and reacts once the
 * Tapjoy offer wall closes. It also advances the music queue and routes the back key through
 * loader, tutorial, popup and screen checks in that order. Music is a queue whose head is the
 * playing track, while stingers run as coroutines that fade music around a one-shot effect.
 * Game-side work goes through Singleton and is usually guarded by Singleton.Exists().
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Zenmetor;
using Zenmetor.SoundManager;
using Zenmetor.Localization;
using Zenmetor.Plugins.AAds;
using Zenmetor.Plugins.ASocial;
using Zenmetor.Plugins.AStats;
using Zenmetor.Plugins.AInAppPurchase;
using PushNotifications = Zenmetor.PushNotifications.PushNotifications;

public class App : MonoBehaviour
{
    /// <summary>
    /// Flipped on every pause callback, whichever direction it goes.
    /// </summary>
    private bool _suspended;
    private float _appStartTime;
    private float _gameStartTime;
    private bool _flushCachedAnalytics;
    /// <summary>
    /// Created or dropped only by the FlushCachedAnalytics setter.
    /// </summary>
    private CountdownTimer _flushTimer;
    private static bool _playHavenGameLaunch = false;
    public static bool FirstGameLaunch = false;
    public static bool NoNetworkWarningWasShown = false;
    /// <summary>
    /// Set by GetFreeGold and watched by Update, which fires the follow-up interstitials once
    /// AAds.Tapjoy stops reporting itself as available.
    /// </summary>
    private bool _tapjoyInterfaceOpened = false;
    private bool _facebookLoginCompleted = false;
    /// <summary>
    /// Cameras that OnVideoAdStarted switched off, kept so that OnVideoAdFinished re-enables
    /// exactly those and no others.
    /// </summary>
    private List<Camera> _turnedOffCameras = new List<Camera>();
    /// <summary>
    /// The head is the track that is playing; anything behind it is swapped in by UpdateMusic on a
    /// later frame.
    /// </summary>
    private Queue<ISoundEffectInstance> _musicQueue = new Queue<ISoundEffectInstance>();
    private NetworkReachability _cachedNetworkReachability = NetworkReachability.NotReachable;
    /// <summary>
    /// Counts down once per Update; GetNetworkReachability reads the platform value again only when
    /// it has reached zero.
    /// </summary>
    private int _updatesTillNetworkReachabilityUpdate = 0;
    /// <summary>
    /// Static, so the back-key block applies across scenes and to whatever App instance exists.
    /// </summary>
    private static bool BackKeyDisabled = false;
    /// <summary>
    /// Set by WatchVideo and consumed by HandleAndroidVideoAdsAward, which decides on it whether to
    /// credit currency or reopen the placement's popup.
    /// </summary>
    private CVAPlacementData _currentCVAPlacement;

    /// <summary>
    /// Parameters for one stinger, bundled so that PlayStinger can hand them to the UpdateStinger
    /// coroutine as one argument.
    /// </summary>
    private class StingerData
    {
        public string soundEffectName;
        /// <summary>
        /// Seconds of real time that the stinger is allowed to play before it is disposed and the
        /// music fades back in.
        /// </summary>
        public float soundDuration;
        public float musicFadeOutDuration;
        public float musicFadeInDuration;

        public StingerData(string _soundEffectName, float _soundDuration, float _musicFadeOutDuration, float _musicFadeInDuration)
        {
            soundEffectName = _soundEffectName;
            soundDuration = _soundDuration;
            musicFadeOutDuration = _musicFadeOutDuration;
            musicFadeInDuration = _musicFadeInDuration;
        }
    }

	private static App _instance = null;

	/// <summary>
	/// Lets callers test for the component without the Instance getter creating it as a side
	/// effect.
	/// </summary>
	public static bool Exists()
	{
		return _instance != null;
	}

	public static App Instance
	{
		get
		{
			// On first access, the component is built on a new GameObject. Unity runs Awake inside
			// AddComponent, so all plugin setup happens here. DontDestroyOnLoad keeps the object
			// alive across scene loads.
			if (_instance == null)
			{
				var gameObject = new GameObject("App");
				_instance = gameObject.AddComponent<App>();
				DontDestroyOnLoad(gameObject);
			}
			return _instance;
		}
	}

	public void Create()
	{
	}

    public NetworkReachability GetNetworkReachability()
    {
        // The platform value is read at most once per three Update ticks. For example, a read sets
        // the counter to 3, the next three Updates take it to 0, and only the call after that
        // reads again; calls in between return the cached value.
        if (this._updatesTillNetworkReachabilityUpdate <= 0)
        {
			this._cachedNetworkReachability = Application.internetReachability;
            this._updatesTillNetworkReachabilityUpdate = 3;
        }
        return this._cachedNetworkReachability;
    }

    public bool CanShowPlayHaven()
    {
        return !Singleton.Exists() || !Singleton.dlc.IsDownloading();
    }

    void Awake()
    {
        _appStartTime = Time.time;
        _gameStartTime = Time.time;
        // AJavaTools is initialized first; the build-type check further down reads
        // AJavaTools.Properties.
        AJavaTools.Init(gameObject);
        AStats.Init();
        AdX.Init();
        Kontagent.Init();
        AStats.Nanigans.Init(string.Empty);
        AStats.MobileAppTracking.Init();

        ANotificationManager.Init(string.Empty);

        AAds.Init(gameObject);
        AAds.PlayHaven.Init(gameObject.name);
        AAds.ChartBoost.Init();
        AAds.Tapjoy.Init(gameObject.name, "640x100");

        SponsorPay.Init();
        // The handlers subscribed in this method are removed again in OnDestroy, so the static
        // events do not keep calling a destroyed component.
        SponsorPay.RewardsReceived += new EventHandler<RewardsReceivedEventArgs>(OnSponsorPayRewardsReceived);

        Gifting.Init();
        Gifting.RewardsReceived += new EventHandler<RewardsReceivedEventArgs>(OnGiftingRewardsReceived);

        GWalletHelper.Init(gameObject);

        VideoAds.Init();
        VideoAds.RewardsReceived += new System.EventHandler<Zenmetor.Plugins.AAds.RewardsReceivedEventArgs>(HandleAndroidVideoAdsAward);
        VideoAds.VideoAdStatusChanged += new EventHandler<VideoAdsStatusChangedEventArgs>(HandleVideoAdsVideoAdStatusChanged);
        Facebook.Init();
        Facebook.FacebookLoginHandler += new EventHandler<FacebookEventArgs>(onFacebookLoginComplete);

        if (!AJavaTools.Properties.IsBuildAmazon())
        {
            //Play game services should not be initialized for Amazon build target!
            Zenmetor.Plugins.ASocial.PlayGameServices.Initialize(false, true, 7);
        }

        InAppPurchaseProperties iapProperties = new InAppPurchaseProperties();
        iapProperties.MobileAppTrackingRevenueTracking = true;
        AInAppPurchase.Init(iapProperties);

        SnapshotWrapper.Init();
        GQuestWrapper.Init(false);
        Zenmetor.Nanigans.Init("YOUR_NANIGANS_APP_ID");
        AStats.Flurry.StartSession();

        // The push token is sent later by a coroutine, because it is logged through GameAnalytics
        // only once Singleton exists.
        AJavaTools.Util.VerifySignature();
        AJavaTools.Util.LogEventOBB();
        StartCoroutine(SendPushTokenWhenCreateSingleton());
    }

    void OnSocialAuthentication(bool success)
    {
		Debug.Log("Social authentication: " + success);
    }

    void OnApplicationQuit()
    {
        // Quitting takes the same path as a pause, so session stop, notification scheduling and
        // the save in OnSuspend also run on exit.
        OnApplicationPause(true);
    }

    void OnApplicationPause(bool pause)
    {
            _suspended = !_suspended;
            // Clearing comes before OnSuspend, so on pause the old notifications are dropped and
            // fresh ones are scheduled from the current state; on resume, any pending ones are
            // simply removed.
            ClearNotifications();

            if (pause)
            {
                GameAnalytics.LogSessionStop();
                
                OnSuspend();
            }
            else
            {
                // Game time is restarted from the moment of resume; _appStartTime stays as set in
                // Awake.
                _gameStartTime = Time.time;
                
                GameAnalytics.LogSessionStart();
                
                OnRestore();
                
                // On resume, the Tapjoy point balance is requested again.
                AAds.Tapjoy.GetPoints();
            }
    }

    void Update()
    {
        if (_updatesTillNetworkReachabilityUpdate > 0)
        {
            --_updatesTillNetworkReachabilityUpdate;
        }

        //for tjc interstitial
        if (this._tapjoyInterfaceOpened && !AAds.Tapjoy.IsAvailable()) {
            AAds.ChartBoost.Show("tj_closed");
 
            if (QualitySetter.PlayHavenEnabled && this.CanShowPlayHaven())
            {
                AAds.PlayHaven.Show("tj_closed");
            }
            this._tapjoyInterfaceOpened = false;
        }

        // Runs before the back key is handled, so a track queued earlier is swapped in even on
        // frames when the key is pressed.
        UpdateMusic();
        // a very rough hack: tablets are reporting their device orientation incorrectly.
        if(SystemInfo.deviceModel == "Amazon KFSOWI" || SystemInfo.deviceModel == "Amazon KFTHWA" || SystemInfo.deviceModel == "Amazon KFTHWI" || SystemInfo.deviceModel == "Amazon KFAPWA" || SystemInfo.deviceModel == "Amazon KFAPWI")
        {
            if (Input.deviceOrientation == DeviceOrientation.LandscapeLeft){
                Screen.orientation = ScreenOrientation.LandscapeRight;
            }
            
            if (Input.deviceOrientation == DeviceOrientation.LandscapeRight){
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }
        }

        // back-button handler
        if ( IsBackKeyPressed() )
        {

            // While the loader is busy, the back key is swallowed and nothing else is checked.
            if (Singleton.loader.IsLoading())
            {
                //do nothing
            }
            else if (Tutorial.IsRunning())
            {
                // During the tutorial, the back key toggles the quit prompt: if the active
                // InfoPopup is the one named by ShowExitPrompt, it is closed; otherwise a new
                // prompt is opened.
                var ip = Singleton.nui.windowManager.FindActiveWindowOfType<InfoPopup>();
                if(ip != null) {
                    if(ip.gameObject.name == "ExitPrompt") ip.Close();
                    else ShowExitPrompt();
                } else ShowExitPrompt();
            }
            else
            {
                //if there are popups, close the top one
                if (Singleton.nui.GetActivePopupsCount() > 0)
                {
                    var windows = Singleton.nui.windowManager.activeWindows;
                    // Popups are matched by GameObject name, so renaming a prefab or dropping the
                    // "(Clone)" suffix silently moves it into the generic close branch below.
                    NUIPopup popup = Singleton.nui.windowManager.FindActiveWindowOfType<NUIPopup>();
                    if (popup.name == "MissionFinalPopup(Clone)")
                    {
                        var missionPopup = popup.GetComponent<MissionFinalPopup>();
                        missionPopup.ClickOk();
                    }
                    else if (popup.name == "UpgradeNotification")
                    {
                        var upgradePopup = popup.GetComponent<InfoPopup>();
                        GameObject mainButton = Util.FindChildInHierarchy(upgradePopup.gameObject, "MainButton(Clone)");
                        // The upgrade notification is dismissed by invoking its main button's
                        // click, so the button's own handlers run rather than a plain close.
                        mainButton.GetComponent<UIMainButton>().onClick.Invoke();
                    }
                    else if (popup.name == "MissionResultPopup(Clone)" || popup.name == "ConflictPopup")
                    {
                        //do nothing, force user to choose option in these screens
                    }
                    else if(popup.name == "NotEnoughEnergyPopup")
                    {
                        popup.Close();
                        // After closing the energy popup, the game tries to show a video offer for
                        // the energy-needed trigger.
                        Singleton.cva.TryShowCVA(CVAPlacementData.Trigger.EnergyNeeded);
                    }
                    else
                    {
                        popup.Close();
                    }
                }
                else
                {
                    // The checks in this branch are not exclusive; in one frame the key can open
                    // the pause popup, press the home back button and switch screens.
                    HudScreen hud = Singleton.nui.windowManager.FindActiveWindowOfType<HudScreen>();
                    if (hud != null)
                    {
                        Singleton.nui.ShowPausePopup();
                    }
                    //if there were no popups, and there is a home overlay on screen
                    HomeOverlay home = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
                    MissionsScreen missions = Singleton.nui.windowManager.FindActiveWindowOfType<MissionsScreen>();
                    if (home != null)
                    {
                        // The home back button is skipped only when the missions screen is active
                        // and the energy spend animation is still playing; with no missions screen
                        // it is always pressed.
                        if (missions == null || !home.energySpendAnim.isPlaying)
                        {
                            home.ClickBackButton();
                        }
                    }

                    //non-clickable item in menu
                    DLCDownloadScreen dlc = Singleton.nui.windowManager.FindActiveWindowOfType<DLCDownloadScreen>();
                    EventScreen eventScreen = Singleton.nui.windowManager.FindActiveWindowOfType<EventScreen>();
                    //popups for historical events reasons
                    EventReminderScreen eventReminder = Singleton.nui.windowManager.FindActiveWindowOfType<EventReminderScreen>();
                    EventMissionRewardScreen eventMissionEnd = Singleton.nui.windowManager.FindActiveWindowOfType<EventMissionRewardScreen>();
                    EventEndScreen eventEnd = Singleton.nui.windowManager.FindActiveWindowOfType<EventEndScreen>();
                    if (dlc != null || eventScreen != null)
                    {
                        // The DLC download and event screens have no back control of their own, so
                        // the key sends the player to the missions screen instead.
                        Singleton.nui.OpenMissionsScreen();
                    }
                    if (eventReminder != null || eventMissionEnd != null || eventEnd != null)
                    {
                        Singleton.nui.OpenHomeScreen();
                    }


                }

            }
        }
    }

    private IEnumerator SendPushTokenWhenCreateSingleton()
    {
        // Polls every two seconds rather than every frame until the game singleton has been
        // created.
        while (!Singleton.Exists()) {
            yield return new WaitForSeconds(2.0f);
        }

        string token = PushNotifications.GetInstance().GetDeviceToken();

        GameAnalytics.LogPushToken(token);
    }

    /// <summary>
    /// Finds a free key by moving the time forward one second at a time. For example, if t and t+1s
    /// are both taken, the value is stored at t+2s. Entries that share a time are never
    /// overwritten.
    /// </summary>
    private void SafeSchedule<T>(SortedDictionary<DateTime, T> schedule, DateTime dateTime, T val)
    {
        while (schedule.ContainsKey(dateTime))
        {
            dateTime = dateTime.AddSeconds(1.0);
        }
        schedule.Add(dateTime, val);
    }

    private void ScheduleLocalNotifications()
    {
        // With no singleton, or with notifications turned off in settings, nothing is scheduled;
        // the pause path has already cleared the old ones.
        if (!Singleton.Exists()) return;
        if (!Singleton.settings.Notifications) return;

        // Add ILaunchNotification notifications for essential game events:

        SortedDictionary<DateTime, PushNotifications.ILocalNotification> dateTimeToLowPriorityNotifications = new SortedDictionary<DateTime, PushNotifications.ILocalNotification>();
                
        // 1) Energy restored to max.
        float minutesLeft = Singleton.playerInfo.stats.MinutesLeftTillMaxEnergy();
        if(minutesLeft > 0.0f) {
            // The float result is truncated to whole seconds, so 2.5 minutes left becomes 150
            // seconds and 0.01 minutes becomes 0.
            float energyFilledSeconds = minutesLeft * 60.0f;
            string energyFilledMessage = "Energy level restored!";
            ANotificationManager.ScheduleNotificationSecFromNow((int)energyFilledSeconds, energyFilledMessage, string.Empty);
        }
        
        // 2) Upgrade Finished.
        if (Singleton.playerInfo.upgrades.GetTotalUpgradesInProcessCount() > 0)
        {
            float upgradesFinishMinutesLeft = Singleton.playerInfo.upgrades.GetTotalUpgradeTimeLeftInMinutes();
            if (upgradesFinishMinutesLeft > 0.0f)
            {
                float upgradesFinishSeconds = upgradesFinishMinutesLeft * 60.0f;
                string upgradesFinishMessage = "All upgrades completed!";
                ANotificationManager.ScheduleNotificationSecFromNow((int)upgradesFinishSeconds, upgradesFinishMessage, string.Empty);
            }
        }

        // 3) Daily Timer reset
        float dailyTimerLeft = Singleton.playerInfo.missions.DailyTimer();
        if (dailyTimerLeft > 0.0f)
        {
            string dailyTimerMessage = "New daily mission is available!";
            ANotificationManager.ScheduleNotificationSecFromNow((int)dailyTimerLeft, dailyTimerMessage, string.Empty);
        }

        // Schedule all of the notifications...
        int badgeNum = 1;
        // A SortedDictionary iterates in ascending key order, so badge numbers count up from 1 in
        // fire-time order.
        foreach (var entry in dateTimeToLowPriorityNotifications)
        {
            Debug.Log("Scheduled {" + entry.Value.alertBody + "} at date " + entry.Value.fireDate);
            PushNotifications.ILocalNotification notif = entry.Value;
            notif.applicationIconBadgeNumber = badgeNum;
            PushNotifications.GetInstance().ScheduleLocalNotification(notif);
            badgeNum = badgeNum + 1;
        }
    }

    private void OnSuspend()
    {
        Debug.Log("App::OnSuspend");

        ScheduleLocalNotifications();

        if (Singleton.Exists())
        {
            // The session counter is increased on every suspend, before the save, so the saved
            // data already carries the new id.
            Singleton.playerInfo.statistics.globalStatistics.sessionId++;
            // Player data is saved on suspend only outside a game scene.
            if (!Singleton.game.isGameScene)
            {
                Singleton.playerInfo.Save();
            }
            Singleton.events.onAppSuspended.Invoke();
        }

        AStats.Flurry.EndSession();
    }

    private void OnRestore()
    {
        Debug.Log("App::Restore");
        // A mission is paused on resume only if a game scene with an unfinished mission is running
        // and time is not already paused.
        if(Singleton.Exists() && Loader.IsGameScene() && Scene.Exists() 
           && !Scene.Mission.IsFinished() && !TimeControl.IsPaused())
        {
            Singleton.nui.ShowPausePopup();
        }

        // Resets the flag so the no-network warning can be shown again in the new session.
        NoNetworkWarningWasShown = false;
        
        if(!this._tapjoyInterfaceOpened)
        {
            _playHavenGameLaunch = false;
        }

        SponsorPay.QueryRewards();
        AStats.Flurry.StartSession();
        // Unclaimed quests are queried again on every resume, together with the SponsorPay
        // rewards.
        GQuestWrapper.Instance.QueryUnclaimedQuests();
        PlayHavenGameLaunch = false;

        if (Singleton.Exists())
        {
            Singleton.events.onAppRestored.Invoke();
        }
    }

    private static void ClearNotifications()
    {
        ANotificationManager.ClearActiveNotifications();
        ANotificationManager.ClearScheduledNotifications();
    }

    void OnDestroy()
    {
        // Clearing the static reference lets the next Instance access create a fresh App rather
        // than return the destroyed one.
        _instance = null;
        SponsorPay.RewardsReceived -= OnSponsorPayRewardsReceived;
        Gifting.RewardsReceived -= OnGiftingRewardsReceived;
        VideoAds.RewardsReceived -= HandleAndroidVideoAdsAward;
        VideoAds.VideoAdStatusChanged -= HandleVideoAdsVideoAdStatusChanged;
        Facebook.FacebookLoginHandler -= onFacebookLoginComplete;
        AStats.Flurry.EndSession();
    }

    public void GetMoreGames()
    {
        // If no network connections at this point, just do nothing...
        if (GetNetworkReachability() == NetworkReachability.NotReachable)
        {
            InfoPopup popup = InfoPopup.Open();
            popup.Init(Strings.GetString("Error"), Strings.GetString("Network connection is required to use this feature."));
            popup.AddButton(Strings.GetString("Ok"));
            return;
        }

        Zenmetor.ChartBoost.ShowInterstitial("more_games");

        if (QualitySetter.PlayHavenEnabled && this.CanShowPlayHaven() && !Home.adColonyVideoIsPlaying)
        {
            // PlayHaven is used for this placement only on Google and TStore builds, and not while
            // a video ad is marked as playing; Amazon builds open the URL that AJavaTools
            // supplies.
            if (AJavaTools.Properties.IsBuildGoogle() || AJavaTools.Properties.IsBuildTStore())
            {
                AAds.PlayHaven.Show("more_games");
            }
        }

        if(AJavaTools.Properties.IsBuildAmazon()) {
            Application.OpenURL(AJavaTools.Internet.GetMoreGamesURL());
        }
    }

    public void GetFreeGold()
    {
        if (GetNetworkReachability() == NetworkReachability.NotReachable)
        {
            InfoPopup popup = InfoPopup.Open();
            popup.Init(Strings.GetString("Error"), Strings.GetString("Network connection is required to use this feature."));
            popup.AddButton(Strings.GetString("Ok"));
        }
        else
        {
            Advertising.LaunchGetFreeCredits();
        }
        // The flag is set even when the offline error was shown instead of the offer wall, so
        // Update's closed-wall check still runs afterwards.
        _tapjoyInterfaceOpened = true;
    }

    public void WatchVideo(CVAPlacementData cvaPlacement)
    {
		// The placement is kept until the reward callback arrives, so only one pending placement
		// is tracked at a time.
		_currentCVAPlacement = cvaPlacement;
        VideoAds.Show();
    }

    public static bool PlayHavenGameLaunch
    {
        get { return _playHavenGameLaunch; }
        set { _playHavenGameLaunch = value; }
    }

    public bool FlushCachedAnalytics
    {
        get {return this._flushCachedAnalytics;}
        // Turning the flag on always starts a new 0.5 second CountdownTimer, even if one already
        // exists; turning it off discards the timer.
        set
        {
            if (value)
            {
                this._flushTimer = new CountdownTimer(0.5f);
            }
            else
            {
                this._flushTimer = null;
            }
            this._flushCachedAnalytics = value;
        }
    }

    void OnVideoAdReward(uint amount)
    {
        Home.adColonyVideoIsPlaying = true;
        PlayHavenInterface.CancelCurrentContentRequest();

		amount = (uint)((amount > 3) ? 1 : amount);
        GameAnalytics.LogAdConversion("VideoAds", amount.ToString());
        Singleton.playerInfo.stats.EarnMoney("hard", (int)amount, "VideoAds", "Reward", "CREDIT_GC_PURCHASE");
		
		CurrencyRewardPopup popup = CurrencyRewardPopup.Open();
		popup.Init((int)amount);
        // The playing flag is set at the start and cleared only when the reward popup closes, so
        // other code that checks it waits until the player dismisses the popup.
        popup.onClose += delegate(){
            Home.adColonyVideoIsPlaying = false;
        };
    }

    void OnVideoAdStarted()
    {
        Home.adColonyVideoIsPlaying = true;
        // FindObjectsOfTypeAll also returns cameras that are not in the active scene hierarchy;
        // only the ones enabled right now are switched off and remembered.
        foreach (Camera camera in Resources.FindObjectsOfTypeAll(typeof(Camera)))
        {
            if (camera != null && camera.enabled)
            {
                camera.enabled = false;
                _turnedOffCameras.Add(camera);
            }
        }

        GameAnalytics.LogAdClicked("VideoAds", "Movie", "Unknown");

        // Both volumes are set to zero for the video; OnVideoAdFinished restores them from
        // settings.
        if (SoundManager.Instance != null)
        {
            SoundManager.Instance.VolumeMusic = 0.0f;
            SoundManager.Instance.VolumeSounds = 0.0f;
        }
    }

    void OnVideoAdFinished()
    {
        foreach (Camera camera in _turnedOffCameras)
        {
            if (camera != null)
            {
                // Null checks cover cameras destroyed while the video was playing, for example by
                // a scene change.
                camera.enabled = true;
            }
        }

        _turnedOffCameras.Clear();

        if (Singleton.Exists())
        {
			BankPopup bp = Singleton.nui.windowManager.FindActiveWindowOfType<BankPopup>();
            if (bp != null)
            {
				// An open bank popup refreshes its video button, since the finished video may
				// change its state.
				bp.RefreshVideoButtonState();
            }

            Singleton.playerInfo.statistics.globalStatistics.AddAdCountByType("VideoAds", 1);
        }

        GameAnalytics.LogAdDisplay("VideoAds", "Movie", "Unknown");

        if (SoundManager.Instance != null && Singleton.Exists())
        {
            SoundManager.Instance.VolumeMusic = Singleton.settings.MusicVolume;
            SoundManager.Instance.VolumeSounds = Singleton.settings.SoundVolume;
        }
        Home.adColonyVideoIsPlaying = false;
    }

    private void UpdateMusic()
    {
        // While a load is in progress, the queue is left alone, so a new track waits until loading
        // ends.
        if (Singleton.Exists() && Singleton.loader.IsLoading()) return;
        
        // Only one track advances per frame. For example, with [A, B, C] queued, the first frame
        // stops and disposes A and plays B, and the next frame does the same to B and plays C.
        if (_musicQueue.Count > 1)
        {
            _musicQueue.Peek().Stop();
            _musicQueue.Peek().Dispose();
            _musicQueue.Dequeue();
            _musicQueue.Peek().Play();
        }
    }

    private IEnumerator UpdateStinger(StingerData stingerData)
    {
        ISoundEffect soundEffectStinger = SoundManager.Instance.GetEffect(stingerData.soundEffectName);
        // An unknown effect name ends the coroutine at once, before any fade starts.
        if (soundEffectStinger == null) yield break;

        WaitForEndOfFrame waitForFrame = new WaitForEndOfFrame();

        float startTime = TimeControl.realTime;
        while (Singleton.Exists() && TimeControl.realTime - startTime < stingerData.musicFadeOutDuration)
        {
            // Linear fade from the settings volume to zero in real time. For example, with a 0.5
            // second fade, 0.2 seconds in gives 1 - 0.4 = 0.6 of the music volume; a zero duration
            // skips the loop, so there is no division by zero.
            float fadeFactor = 1.0f - Mathf.Clamp01((TimeControl.realTime - startTime) / stingerData.musicFadeOutDuration);
			SoundManager.Instance.VolumeMusic = Singleton.settings.MusicVolume * fadeFactor;
            yield return waitForFrame;
        }

        // The stinger plays only after the fade-out, over silent music.
        if (Singleton.Exists() && soundEffectStinger != null) soundEffectStinger.Play();

        startTime = TimeControl.realTime;
        // Waiting here only holds the fade-in back; the stinger itself is not stopped early, it is
        // disposed when the wait ends.
        while (Singleton.Exists() && TimeControl.realTime - startTime < stingerData.soundDuration)
        {
            yield return waitForFrame;
        }

        if (Singleton.Exists() && soundEffectStinger != null) soundEffectStinger.Dispose();

        startTime = TimeControl.realTime;
        // This is the mirror of the fade-out, with the volume rising from 0 back to the settings
        // value, which it is set to in the end. Every loop stops early if the Singleton goes away.
        while (Singleton.Exists() && TimeControl.realTime - startTime < stingerData.musicFadeInDuration)
        {
            float fadeFactor = Mathf.Clamp01((TimeControl.realTime - startTime) / stingerData.musicFadeInDuration);
            SoundManager.Instance.VolumeMusic = Singleton.settings.MusicVolume * fadeFactor;
            yield return waitForFrame;
        }
        if (Singleton.Exists()) SoundManager.Instance.VolumeMusic = Singleton.settings.MusicVolume;
    }

    public void StopMusic()
    {
        // Stops and disposes every queued instance, including the one playing, leaving the queue
        // empty.
        while (_musicQueue.Count > 0)
        {
            _musicQueue.Peek().Stop();
            _musicQueue.Peek().Dispose();
            _musicQueue.Dequeue();
        }
    }

    public void PlayMusic(string soundEffectName)
    {
        // The using block disposes the effect handle once an instance has been spawned; the queued
        // instance is disposed separately by UpdateMusic or StopMusic.
        using (ISoundEffect soundEffectMusic = SoundManager.Instance.GetEffect(soundEffectName))
        {
            if (soundEffectMusic != null)
            {
                ISoundEffectInstance musicInstance = soundEffectMusic.SpawnInstance();
                _musicQueue.Enqueue(musicInstance);

                // A track starts at once only if the queue was empty; otherwise UpdateMusic
                // replaces the current head with it on a later frame.
                if (_musicQueue.Count == 1)
                {
                    _musicQueue.Peek().Play();
                }
            }
        }
    }

    public void PlayStinger(string soundEffectName, float soundDuration,
        float musicFadeOutDuration, float musicFadeInDuration)
    {
        // The coroutine runs on App's object, which was created with DontDestroyOnLoad, so the
        // fade continues through scene loads.
        StartCoroutine(UpdateStinger(new StingerData(soundEffectName, soundDuration,
            musicFadeOutDuration, musicFadeInDuration)));
    }

    public void onGWalletBalanceChanged() {
    }

    public void onGWalletBillingRecommendationsChanged() {
    }

    public void onGWalletSubscriptionRecommendationsChanged() {
    }

    public void onGWalletIAPRecommendationsChanged() {
    }

    public static void DisableBackKey( bool OnOff )
    {
        // While true, IsBackKeyPressed reports false, which disables the whole back-key handling
        // in Update.
        BackKeyDisabled = OnOff;
    }

    public bool IsBackKeyPressed()
    {
        if ( BackKeyDisabled )
        {
            return false;
        }

        // GetKeyUp is true only in the frame the key is released, so holding the key triggers the
        // handler once. On Android, Unity maps the back button to Escape.
        if (Input.GetKeyUp(KeyCode.Escape))
        {
            return true;
        }

        return false;
    }

    void HandleVideoAdsVideoAdStatusChanged(object sender, VideoAdsStatusChangedEventArgs e)
    {
        // Only logs; statuses other than these four are ignored.
        switch (e.Status)
        {
            case VideoAdsStatus.Preloaded:
                Debug.Log(string.Format("Video preloaded: {0}", e.Source));
                break;
            case VideoAdsStatus.Started:
                Debug.Log(string.Format("Video started: {0}", e.Source));
                break;
            case VideoAdsStatus.Finished:
                Debug.Log(string.Format("Video finished: {0}, completed={1}", e.Source, e.Completed));
                break;
            case VideoAdsStatus.Failed:
                Debug.LogError(string.Format("Video failed: {0}, reason={1}", e.Source, e.Error));
                break;
        }
    }

    void HandleAndroidVideoAdsAward (object sender, RewardsReceivedEventArgs e)
    {

        // With no placement pending, each reward is credited as hard currency and confirmed, and
        // the amounts are summed for one popup. For example, 5 from adcolony and 3 from another
        // source give reasons CREDIT_AD_COLONY_AWARD and CREDIT_IN_GAME_AWARD, and the popup shows
        // 8.
        if (_currentCVAPlacement == null) {
            int totalRewardAmount = 0;
            foreach (IReward reward in e.Rewards)
            {
                string reasonInfo = string.Format("Video ad: network='{0}', currency='{1}'", reward.Source, reward.Type);
                string reasonString = "CREDIT_IN_GAME_AWARD";
                switch (reward.Source)
                {
                    case "adcolony": reasonString = "CREDIT_AD_COLONY_AWARD"; break;
                    case "flurry": reasonString = "CREDIT_FLURRY_AWARD"; break;
                    default: break;
                }
                totalRewardAmount += reward.Amount;
                Singleton.playerInfo.stats.EarnMoney("hard", reward.Amount, reasonInfo, "VideoAds", reasonString);
                reward.Confirm();
            }
	
	        InfoPopup popup = InfoPopup.Open();
		    popup.Init(Zenmetor.Localization.Strings.GetString("VideoAds"), Zenmetor.Localization.Strings.GetStringFormat("You received {0} OCR credits.", totalRewardAmount));
	        popup.AddButton(Zenmetor.Localization.Strings.GetString("Ok"));
        } else 
        {
            // With a placement pending, no currency is granted here; the watch-video popup for
            // that placement is opened, and the placement is cleared so that the next reward takes
            // the plain path.
            WatchVideoPopup.Open().Init(_currentCVAPlacement, CVAPlacementData.Trigger.Unknown, true);
			_currentCVAPlacement = null;
        }

    }

    void HandleVideoAdsAward(object sender, VideoAdsAwardEventArgs e)
    {
        // The displayed total is taken from e.Sum rather than summed from the rewards credited in
        // the loop.
        int totalRewardAmount = e.Sum;
        GameAnalytics.LogAdConversion("VideoAds", totalRewardAmount.ToString());
        foreach (VideoAdsReward reward in e.Rewards)
        {
            string reasonInfo = string.Format("Video ad: network='{0}', currency='{1}'", reward.Network, reward.Currency);
            string reasonString = "CREDIT_IN_GAME_AWARD";
            switch (reward.Network)
            {
                case "adcolony": reasonString = "CREDIT_AD_COLONY_AWARD"; break;
                case "flurry": reasonString = "CREDIT_FLURRY_AWARD"; break;
                default: break;
            }
            Singleton.playerInfo.stats.EarnMoney("hard", reward.Amount, reasonInfo, "VideoAds", reasonString);
        }
	
	    InfoPopup popup = InfoPopup.Open();
		popup.Init(Zenmetor.Localization.Strings.GetString("VideoAds"), Zenmetor.Localization.Strings.GetStringFormat("You received {0} OCR credits.", totalRewardAmount));
	    popup.AddButton(Zenmetor.Localization.Strings.GetString("Ok"));
    }

    void OnSponsorPayRewardsReceived(object sender, RewardsReceivedEventArgs e)
    {
        // An unsuccessful query grants nothing and confirms nothing.
        if (!e.Successful)
        {
            return;
        }
        int totalRewardAmount = 0;
        foreach (IReward reward in e.Rewards)
        {
            int rewardAmount = reward.Amount;
            Singleton.playerInfo.stats.EarnMoney("hard", rewardAmount, "SponsorPay", "Reward", "CREDIT_SPONSOR_PAY_AWARD");
            totalRewardAmount += rewardAmount;
            reward.Confirm();
        }
        // Rewards are always credited, but the popup appears only when a HomeOverlay clone is in
        // the scene; elsewhere they are granted without notice.
        if (GameObject.Find("HomeOverlay(Clone)"))
        {
            ShowCreditRewardPrompt(totalRewardAmount);
        }
    }

    private void ShowCreditRewardPrompt(int totalRewardAmount)
    {
		InfoPopup popup = InfoPopup.Open();
		popup.Init(Strings.GetString("VideoAds"), Strings.GetStringFormat("You received {0} OCR credits.", totalRewardAmount));
		popup.AddButton(Strings.GetString("Ok"));
    }

    public static void ShowExitPrompt()
    {
        InfoPopup popup = InfoPopup.Open();
        // The popup is named so that the tutorial back-key branch in Update can recognize and
        // close it.
        popup.name = "ExitPrompt";
        popup.SetTitle(Strings.GetString("Quit?"));
        popup.SetText(Strings.GetString("Are you sure you want to leave?"));
        popup.AddButton(Strings.GetString("YES"), UIMainButton.Style.Positive, delegate()
        {
            // Quit is started as a coroutine on the persistent instance, not on the popup, which
            // may be destroyed when it closes.
            Instance.StartCoroutine(Instance.AppQuit());
        });
        popup.AddButton(Strings.GetString("NO"), UIMainButton.Style.Negative, delegate()
        {
        });
    }
    
    IEnumerator AppQuit()
    {
        Application.Quit();
        yield return null;
    }

    void OnGiftingRewardsReceived(object sender, RewardsReceivedEventArgs e)
    {
        if (!e.Successful)
        {
            return;
        }
        foreach (IReward reward in e.Rewards)
        {
            int rewardAmount = reward.Amount;
            // Types are lowercased before matching, so "HC" and "hc" both give hard currency. A
            // null or unknown type grants nothing but is still confirmed below.
            switch (reward.Type != null ? reward.Type.ToLower() : null)
            {
                case "hc":
                    Singleton.playerInfo.stats.EarnMoney("hard", rewardAmount, "Gifting", "Reward", "CREDIT_GIFTING_AWARD");
                    break;
                case "sc":
                    Singleton.playerInfo.stats.EarnMoney("soft", rewardAmount, "Gifting", "Reward", "CREDIT_GIFTING_AWARD");
                    break;
                }
            reward.Confirm();
        }
    }

    void onTapjoyPointsReceived(string info)
    {
        // Convert.ToInt32 returns 0 for a null string and throws a FormatException for a string
        // that is not numeric.
        int points = System.Convert.ToInt32(info);
        Debug.Log("Unity: onTapjoyPointsReceived: " + points.ToString());
        Singleton.playerInfo.stats.EarnMoney("hard", points, "Tapjoy", "Reward", "CREDIT_TAPJOY_AWARD");
        // Points are cleared after crediting, so the same balance is not granted twice.
        AAds.Tapjoy.ClearPoints();
    }

    void onFacebookLoginComplete(object sender, FacebookEventArgs args)
    {
        // The login result is only logged; no state is changed here.
        if (args.GetStatus() == FacebookEventArgs.FaceBookLoginStatus.Sucess)
        {
            Debug.Log("Facebook login success!!!");
          
        }
        else if (args.GetStatus() == FacebookEventArgs.FaceBookLoginStatus.Cancelled)
        {
            Debug.Log("Facebook login cancelled!!!");
        }
        else if (args.GetStatus() == FacebookEventArgs.FaceBookLoginStatus.Failed)
        {
            Debug.Log("Facebook login failed!!!");
        }
    }
}
