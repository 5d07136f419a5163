/*
 * Drives the main menu scene. Awake publishes the component through the static instance, and
 * OnDestroy clears it. Start begins a coroutine that polls for downloadable content about every
 * ten seconds, and also sends achievements and the accumulated score to the game center service.
 * Each frame, Update can show launch and post-mission ads once the tutorial is done, a reward
 * popup after a first Facebook login, the menu music once, and a notice when an upgrade has just
 * completed. SwitchView toggles which child view is visible.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using Zenmetor.DynamicContentPipeline;
using Zenmetor.AssetBundles;

/**
 * Home is the main menu scene.
 */
public class Home : MonoBehaviourExt
{
    /// <summary>
    /// Read in Update: while this is true, no ads are shown.
    /// </summary>
    public static bool adColonyVideoIsPlaying = false;
    
    public static Home instance = null;
    public enum Views { Robocop, Map, OnlyBack }
    bool _musicIsPlaying;

    public HomeRobocopView robocopView;
    public HomeMapView mapView;

    public static bool Exists()
    {
        return instance != null;
    }
    
    /// <summary>
    /// OnlyBack keeps the robocop view object active but hides the robocop itself. Map hides that
    /// view entirely and shows only the map view.
    /// </summary>
    public void SwitchView(Views view)
    {
        robocopView.gameObject.SetActive(view == Views.Robocop || view == Views.OnlyBack);
        robocopView.ShowRobocop(view == Views.Robocop);
        
        mapView.gameObject.SetActive(view == Views.Map);
        
        // The back panel is refreshed only when the robocop view ends up active.
        if (robocopView.gameObject.activeSelf)
            robocopView.backPanel.Refresh();
    }

    void Awake()
    {
        instance = this;
        LogTo("Home");
        log.SetLevel(20);
    }

    void Start()
    {
        StartCoroutine(DynamicContentCoroutine());
        Singleton.gameCenter.SendAchievements();
        Singleton.gameCenter.SendLeaderboardScore(Singleton.statistics.globalStatistics.accumulatedTotalScore);
    }
    
    void Update()
    {
        // Ads wait until the tutorial has finished, no loading or fade is running, and neither the
        // Tapjoy offerwall nor an AdColony video is open.
        if (Singleton.playerInfo.stats.tutorialState == Tutorial.FinalStateName && !Singleton.loader.IsLoadingOrFading() && !(Zenmetor.Tapjoy.isOfferwallOpen) && !Home.adColonyVideoIsPlaying)
        {
            // Launch placements are considered only while App.PlayHavenGameLaunch is false. They
            // are skipped if a mission placement is pending, and the flag is set either way.
            if (!App.PlayHavenGameLaunch)
            {
                if (String.Compare(Singleton.playerInfo.missions.lastMissionPlayhavenPlacement, String.Empty) == 0)
                {
                    AAds.ChartBoost.Show("game_launch");
                    if (QualitySetter.PlayHavenEnabled && App.Instance.CanShowPlayHaven())
                        AAds.PlayHaven.Show("game_launch");
                }

                App.PlayHavenGameLaunch = true;
            }
           
            // An empty placement means none is pending. A pending one is shown on ChartBoost and,
            // if allowed, on PlayHaven, then cleared so it shows only once.
            if (String.Compare(Singleton.playerInfo.missions.lastMissionPlayhavenPlacement, String.Empty) != 0)
            {
                AAds.ChartBoost.Show(Singleton.playerInfo.missions.lastMissionPlayhavenPlacement);
                if (QualitySetter.PlayHavenEnabled && App.Instance.CanShowPlayHaven())
                    AAds.PlayHaven.Show(Singleton.playerInfo.missions.lastMissionPlayhavenPlacement);
                Singleton.playerInfo.missions.lastMissionPlayhavenPlacement = String.Empty;
            }
        }
        
        // Fires when a Facebook session exists but FacebookManager.WasLoggedIn() returns false.
        // The popup announces the first-login reward amount, and facebookLoggedInOnce is then
        // recorded.
        if (QualitySetter.FacebookEnabled && Zenmetor.Facebook.IsLoggedIn() && !FacebookManager.WasLoggedIn())
        {
            CurrencyRewardPopup popup = CurrencyRewardPopup.Open();
            popup.Init(Zenmetor.Localization.Strings.GetString("Facebook"),
                       Zenmetor.Localization.Strings.GetStringFormat("You had succesfully logged in to Facebook and received {0} OCR credits!", FacebookManager.GetRewardAmountForFirstLogin()));
            Singleton.playerInfo.stats.facebookLoggedInOnce = true;
        }
        
        // Guarded by _musicIsPlaying, so the menu track is requested once per Home instance.
        if (!_musicIsPlaying)
        {
            _musicIsPlaying = true;
            App.Instance.PlayMusic("BGM_Menu_1a");
        }
        
        // Read before the throttled block; any open popup blocks the upgrade notification.
        int popupCount = Singleton.nui.GetActivePopupsCount();
        
        // Util.DoRarely throttles this check under the key upgrades_notify.
        if(Util.DoRarely(this, "upgrades_notify", 1) && !Singleton.loader.IsLoadingOrFading())
        {
            string upgradeType = null;
            // Fills upgradeType by reference. The value is either "player" or an identifier looked
            // up below as a costume or a weapon.
            UpgradesSave.Upgrade justCompleted = Singleton.playerInfo.upgrades.GetJustCompletedUpgrade(ref upgradeType);
            
            if(justCompleted != null && popupCount == 0 && !(Singleton.nui.screen is UpgradeScreen) && !(Singleton.nui.screen is StoryScreen))
            {
                // Also stays quiet while a StoryScreen clone exists. This return ends Update,
                // which has nothing after this block.
                if(GameObject.Find("StoryScreen(Clone)"))
                    return;
                System.Action backAction = (Singleton.nui.screen as BaseHomeScreen).GetLastBackAction();
                // Without a recorded back action, the upgrade screens return to the home screen.
                if(backAction == null) backAction = () => Singleton.nui.OpenHomeScreen();
                
                InfoPopup popup = InfoPopup.Open();
                popup.Init(Zenmetor.Localization.Strings.GetString("Hooray!"),
                           Zenmetor.Localization.Strings.GetString("Upgrade completed!"));         
                
                popup.name = "UpgradeNotification";               
                
                popup.closeButtonEnabled = true;
                // Only closing the popup marks the upgrade's completion as played.
                popup.SetCloseButtonAction(() => {
                    justCompleted.completePlayed = true;  
                });
                
                if (upgradeType == "player")
                {
                    popup.AddButton(Zenmetor.Localization.Strings.GetString("Check out"),
                        UIMainButton.Style.Positive, () => { 
                            Singleton.nui.OpenStatsUpgradeScreen(backAction);
                        }
                    );
                }
                else
                {
                    CostumeShopItem costumeShopItem = Singleton.shopData.GetCostumeShopItemByCostume(upgradeType);
                    if (costumeShopItem != null)
                    {
                        popup.AddButton(Zenmetor.Localization.Strings.GetString("Check out"),
                            UIMainButton.Style.Positive, () => { 
                                Singleton.nui.OpenUpgradeScreen(costumeShopItem, backAction);
                            }
                        );
                    }
                    else
                    {
                        // Tried after the costume lookup fails. If this lookup also fails, the
                        // button still appears but does nothing.
                        WeaponShopItem weaponShopItem = Singleton.shopData.GetWeaponShopItemByWeapon(upgradeType);
                        popup.AddButton(Zenmetor.Localization.Strings.GetString("Check out"),
                            UIMainButton.Style.Positive, () => {
                                if (weaponShopItem != null)
                                {
                                    Singleton.nui.OpenUpgradeScreen(weaponShopItem, backAction);
                                }
                            }
                        );
                    }
                }        
                

            }
        }
        
    }

    /// <summary>
    /// Loops for as long as the component runs the coroutine; it never ends on its own.
    /// </summary>
    IEnumerator DynamicContentCoroutine()
    {
        while (true)
        {     
            // A new check starts only when no update is in progress and CheckForUpdates reports
            // something.
            if (!DynamicContent.IsUpdateInProgress() && DynamicContent.CheckForUpdates())
            {
                if (DynamicContent.LastCheckReport.isBinaryObsolete)
                {
                    // nothing to do for an obsolete binary here
                }
                else if (DynamicContent.LastCheckReport.areAssetBundlesOutdated)
                {
                    // Outdated bundles force a restart. The popup has no close button, and Ok
                    // loads the first scene in the build.
                    InfoPopup popup = InfoPopup.Open();
                    popup.Init(Zenmetor.Localization.Strings.GetString("New Updates"),
                            Zenmetor.Localization.Strings.GetString("New updates are ready, the game will be restarted."));
                    popup.AddButton(Zenmetor.Localization.Strings.GetString("Ok"),
                                    UIMainButton.Style.Positive, () => { Application.LoadLevel(0); });
                    popup.closeButtonEnabled = false;
                }
                else
                {
                    // A regular update runs without forced-update or failure handlers. On success,
                    // data and shop data are flagged for reload instead of being reloaded now.
                    DynamicContent.OnObsoleteForcedUpdate = null;
                    DynamicContent.OnDeprecatedForcedUpdate = null;
                    AssetBundles.OnDownloadingFromSourceFailed = null;
                    CustomConfigs.OnDownloadingFailed = null;

                    DynamicContent.OnFail = null;
                    DynamicContent.OnSuccess = () => { 
                        Singleton.data.reloadRecommended = true;
                        Singleton.shopData.reloadRecommended = true;
                    };
                    DynamicContent.StartContentUpdate(); // download content, then mark data for reload
                }
            }

            // Runs on every pass, whether or not an update was found.
            Boot.CheckForcedUpdate();

			// Waits ten seconds of real time, unaffected by Time.timeScale, yielding one frame at
			// a time.
			var lastCheck = Time.realtimeSinceStartup + 10;
			while(lastCheck > Time.realtimeSinceStartup) {
				yield return null;
			}
        }
    }

    /// <summary>
    /// Treats info as an integer point count and credits it as hard currency from Tapjoy, then
    /// clears the points. Convert.ToInt32 throws on non-numeric text.
    /// </summary>
    void onTapjoyPointsReceived(string info)
    {
        int a = Convert.ToInt32(info);
        Debug.Log("Unity: onTapjoyPointsReceived2: " + a.ToString());

        Singleton.playerInfo.stats.EarnMoney("hard", a, "Tapjoy", "Reward", "CREDIT_TAPJOY_AWARD");
        AAds.Tapjoy.ClearPoints();
    }

    void OnDestroy()
    {
        // Makes Exists() return false once the menu is gone.
        instance = null;
    }
}
