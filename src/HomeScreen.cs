/*
 * Drives the game's home menu. Awake wires the shop, mission, settings and social buttons, and
 * builds a sign-in button and an optional gifting button by cloning the settings button.
 * OnActivate records the panels' base positions and starts the appear animations. Update opens at
 * most one queued end-of-mission prompt per frame, and only while no popup, full view or slide is
 * active; it then refreshes quest badges and the quest timer and advances an idle countdown. When
 * that countdown runs out, ShowFullRobocop slides the menu panels aside by the robocop view's
 * shift vectors, and HideFullRobocop slides them back to the recorded base positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static AJavaTools;
using UnityEngine;
using Zenmetor;
using Zenmetor.Localization;
using Zenmetor.Plugins.AAds;
using Zenmetor.Plugins.AInAppPurchase;
using Zenmetor.Plugins.ASocial;

public class HomeScreen : BaseHomeScreen
{

    /// <summary>
    /// Horizontal inset, in the UI's local units, from the left screen edge to the outermost bottom
    /// button; OnLayout mirrors the same inset on the right edge.
    /// </summary>
    private const float buttonsSideOffset = 210f;

    /// <summary>
    /// Holds the slide animations started by ShowFullRobocop and HideFullRobocop. Update and
    /// OnActivate check IsPlaying, so popups and the capture of base positions wait until a slide
    /// has finished.
    /// </summary>
    private UIAnimationList _anims = new UIAnimationList(16);

    /// <summary>
    /// Sale badges are children of the three shop buttons. OnActivate gives each one the shop group
    /// names it tracks.
    /// </summary>
    private SaleBadge _weaponsSaleBadge;
    private SaleBadge _costumesSaleBadge;
    private SaleBadge _consumablesSaleBadge;

    private UISimpleButton _weaponsButton;
    private UISimpleButton _costumesButton;
    private UISimpleButton _consumablesButton;
    private MissionArrowsButton _missionsButton;

    private UISimpleButton _settingsButton;
    private UISimpleButton _leaderboardsButton;

    /// <summary>
    /// Quest count badges cloned from the weapons sale badge. The first sits on the sign-in button;
    /// the second is created inside the signed-in popup each time that popup opens.
    /// </summary>
    private GameObject _questBadge1;
    private GameObject _questBadge2;

    private UISimpleButton _giftingButton;
    /// <summary>
    /// Static, so SignInSetActive can reach it without an instance; each Awake replaces it with a
    /// fresh clone of the settings button.
    /// </summary>
    private static UISimpleButton _signInButton;

    /// <summary>
    /// Backing field for AndroidAtlas, which creates it on first use and keeps it across scene
    /// loads.
    /// </summary>
    private static GameObject atlas;

    // UI objects for the sign-in popup on Android, as sprites.
    private GameObject _leaderboardSprite;
    private GameObject _acheivementSprite;
    private GameObject _questSprite;
    /// <summary>
    /// Label inside the signed-in popup that shows the quest time; Update rewrites its text while
    /// GQuestWrapper.UpdateQuestTime is set.
    /// </summary>
    private UILabel timerLabel;

    private UISimpleButton _robocopButton;
    private UISimpleButton _robocopFullButton;

    private HomeBottomMenu _bottomMenu;
    private HomeWeaponItemPlate _weaponPlate;
    private HomeSuitItemPlate _suitPlate;
    private HomeSaleItemPlate _salePlate;

    /// <summary>
    /// One-shot guards for Update's popup chain. Each is set when its check runs so the check does
    /// not repeat every frame. OnDeactivate clears them, and clears the money guard only under a
    /// condition.
    /// </summary>
    private bool _isRateMePrompted;
    private bool _isCheckedEnoughMoney;
    private bool _isCheckOneTimeOffer;

    /// <summary>
    /// Resting local positions of the panels that slide in and out of the full robocop view;
    /// HideFullRobocop animates back to these. Left, right and buttons are captured in Awake, the
    /// others in OnActivate.
    /// </summary>
    private Vector2 _basePosLeft;
    private Vector2 _basePosRight;
    private Vector2 _basePosDownOverlay;
    private Vector2 _basePosDownButtons;
    private Vector2 _basePosHomeOverlay;
    private Vector2 _basePosBackButton;

    private Transform _buttonsTransform;
    private Transform _leftObjectsTransform;
    private Transform _rightObjectsTransform;

    /// <summary>
    /// Seconds left before Update's idle countdown opens the full robocop view; it restarts from
    /// the view's TimeBeforeHideAll.
    /// </summary>
    private float _timeLeft;

    /// <summary>
    /// Kept apart from _anims so HideFullRobocop can stop the back button's slide before snapping
    /// the button to its base position.
    /// </summary>
    private UIAnimationMoveAbsolute _backButtonAnimation;
    /// <summary>
    /// True while the full robocop view is shown. It stops show and hide from running twice and
    /// pauses Update's popup chain.
    /// </summary>
    private bool _robocopIsFull;

    /// <summary>
    /// Static, so shared by every instance of this screen. This class only sets it to true, and
    /// while it is true Update skips the one-time offer branch.
    /// </summary>
    public static bool isOneTimeOfferShowed = false;

    public static HomeScreen Open()
    {
        return NUIWindow.Open<HomeScreen>();
    }

    /// <summary>
    /// Static state that must outlive a single HomeScreen instance, such as whether the event
    /// reminder was already shown during this launch.
    /// </summary>
    public static class SingletonVars
    {
        public static bool initCheck = false;

        /// <summary>
        /// Resets the reminder fields only on the first call per process, because initCheck stays
        /// true afterwards. Awake calls it each time, so later screens keep the values set by
        /// earlier ones.
        /// </summary>
        public static void Init()
        {
            if (!initCheck)
            {
                // -1 matches no played-mission count of zero or more, so this field does not block
                // the first reminder check.
                _lastEventReminderPlayedMissionsCount = -1;
                _eventReminderShownThisLaunch = false;
                initCheck = true;
            }
        }

        public static int _lastEventReminderPlayedMissionsCount;
        public static bool _eventReminderShownThisLaunch;
    }

    /// <summary>
    /// Resolves child components by path, attaches click handlers and builds the sign-in and
    /// gifting buttons. The rest of the class assumes these fields are set, so the lookups come
    /// before anything that uses them.
    /// </summary>
    private void Awake()
    {
        // Must run before Update reads the reminder fields.
        SingletonVars.Init();
        Singleton.playerInfo.autoSaveEnabled = true;

        GQuestWrapper.Instance.UpdateQuestCount();

        GetComponent(ref _weaponsButton, "Buttons/WeaponsButton");
        GetComponent(ref _costumesButton, "Buttons/CostumesButton");
        GetComponent(ref _consumablesButton, "Buttons/ConsumablesButton");
        GetComponent(ref _missionsButton, "Buttons/MissionsButton");

        GetComponent(ref _weaponsSaleBadge, "Buttons/WeaponsButton/Sale");
        GetComponent(ref _costumesSaleBadge, "Buttons/CostumesButton/Sale");
        GetComponent(ref _consumablesSaleBadge, "Buttons/ConsumablesButton/Sale");

        GetComponent(ref _robocopButton, "Right/Objects/RobocopButton");
        GetComponent(ref _robocopFullButton, "RobocopFullButton");

        GetComponent(ref _weaponPlate, "Right/Objects/WeaponShopItemPlate");
        GetComponent(ref _suitPlate, "Right/Objects/SuitItemPlate");
        GetComponent(ref _salePlate, "Right/Objects/SaleItemPlate");

        _weaponsButton.onClick += () => Singleton.nui.OpenShopScreenWeapons();
        _costumesButton.onClick += () => Singleton.nui.OpenShopScreenCostumes();
        // Subscribed after the open handler, so it runs once the costumes shop has opened and its
        // window can be found.
        _costumesButton.onClick += TurnOffShopLights;
        _consumablesButton.onClick += () => Singleton.nui.OpenShopScreenItems();
        _missionsButton.onClick += () => Singleton.nui.OpenMissionsScreen();

        // When the full view is disabled, both robocop buttons are hidden and Update skips the
        // idle countdown.
        if (HomeRobocopView.enabledFullRobocop)
        {
            _robocopButton.onClick += () =>
            {
                if (Tutorial.IsRunning()) {
                    // Don't show full robocop during the tutorial, as it messes with other tutorial
                    // logic, and we want to force the player to continue playing the tutorial immediately.
                }
                else {
                    ShowFullRobocop();
                }
            };
            // Stretches the full-view button's box collider to the screen size so the button
            // catches taps across the whole screen; this is skipped when the collider is not a
            // BoxCollider.
            if (_robocopFullButton.collider as BoxCollider != null)
            {
                (_robocopFullButton.collider as BoxCollider).size = new Vector3(UIUtil.ScreenWidth(), UIUtil.ScreenHeight(), 0);
            }
            _robocopButton.gameObject.SetActive(true);
            _robocopFullButton.gameObject.SetActive(false);
        }
        else
        {
            _robocopButton.gameObject.SetActive(false);
            _robocopFullButton.gameObject.SetActive(false);
        }

        GetComponent(ref _settingsButton, "Left/Objects/SettingsButton");
        GetComponent(ref _leaderboardsButton, "Left/Objects/LeaderboardsButton");

        _settingsButton.onClick += () => Singleton.nui.ShowPausePopup();

        // Unity's overloaded bool check skips the handler when the lookup found nothing.
        if (_leaderboardsButton)
        {
            _leaderboardsButton.onClick += () => Singleton.gameCenter.ShowAchievements();
        }

        GetComponent(ref _leftObjectsTransform, "Left/Objects");
        GetComponent(ref _rightObjectsTransform, "Right/Objects");
        GetComponent(ref _buttonsTransform, "Buttons");

        // Captured before any slide animation has run, so these are the panels' resting positions.
        _basePosLeft = _leftObjectsTransform.localPosition;
        _basePosRight = _rightObjectsTransform.localPosition;
        _basePosDownButtons = _buttonsTransform.localPosition;

        // Starts the idle countdown from the view's configured delay; when no Home exists, the
        // countdown stays at its default of zero.
        if (Home.Exists())
        {
            _timeLeft = Home.instance.robocopView.TimeBeforeHideAll;
        }

        // The gifting button is a clone of the settings button, placed at the same local position
        // and given an icon from the shared atlas; its clicks launch Gifting.
        if (Gifting.Supported)
        {
            _giftingButton = CreateButton(() => { }).GetComponent<UISimpleButton>();
            _giftingButton.gameObject.SetActive(true);
            _giftingButton.gameObject.name = "GiftingButton";
            AssignParent(ref _giftingButton, _settingsButton.transform.parent);
            AlignWithButton(ref _giftingButton, _settingsButton);
            Util.FindChild(_giftingButton.gameObject, "Icon").GetComponent<UISprite>().atlas = AndroidAtlas.GetComponent<UIAtlas>();

            UISimpleButton gifting_button = _giftingButton.GetComponent<UISimpleButton>();
            gifting_button.onClick = () =>
                                                        {
                                                            Gifting.Launch();
                                                        };
            // ChangeButtonSprite reads the atlas assigned to the icon above, so the atlas must be
            // set before this call.
            ChangeButtonSprite(ref _giftingButton, 0);
            Util.SetScale(_giftingButton.transform, 1, 1, 1);
        }

        // Created in every build; its press and click behaviour depends on which sign-in backend
        // the build supports.
        _signInButton = CreateButton(() => { }).GetComponent<UISimpleButton>();
        _signInButton.gameObject.name = "SocialSignInButton";
        AssignParent(ref _signInButton, _settingsButton.transform.parent);
        AlignWithButton(ref _signInButton, _settingsButton);
        Util.FindChild(_signInButton.gameObject, "Icon").GetComponent<UISprite>().atlas = AndroidAtlas.GetComponent<UIAtlas>();

        // Swaps the icon between two sprites on press and release, choosing the pair by current
        // sign-in state: pressing shows 3 when signed in or 5 when not, and releasing shows 2 or
        // 4.
        if (PlayGameServicesHelper.isPGSSupported)
        {
            ButtonPressLogic(_signInButton,
                delegate
                {
                    if (PlayGameServices.IsSignedIn)
                        ChangeButtonSprite(ref _signInButton, 3);
                    else
                        ChangeButtonSprite(ref _signInButton, 5);
                },
                delegate
                {
                    if (PlayGameServices.IsSignedIn)
                        ChangeButtonSprite(ref _signInButton, 2);
                    else
                        ChangeButtonSprite(ref _signInButton, 4);
                });
        }

        // IsBuildAmazon builds replace the onPress handler set above, because ButtonPressLogic
        // assigns rather than adds, and start on sprite 7.
        if (Properties.IsBuildAmazon())
        {
            ButtonPressLogic(_signInButton,
               delegate
               {
                   ChangeButtonSprite(ref _signInButton, 6);
               },
               delegate
               {
                   ChangeButtonSprite(ref _signInButton, 7);
               });
            ChangeButtonSprite(ref _signInButton, 7);
        }


        // A click signs in when the player is signed out. When signed in, it opens a popup with
        // achievement, leaderboard and quest buttons; each button gets an icon, and the quest
        // button also gets a count badge and a time label.
        ButtonClickLogic(_signInButton,
                delegate
                {
                    if (!PlayGameServicesHelper.isSignedIn)
                    {
                        Singleton.gameCenter.Login();
                    }
                    else
                    {
                        InfoPopup IP = InfoPopup.Open();
                        IP.gameObject.name = "Sign In Android";
                        IP.CenterButtons();
                        IP.SetTitleActive(false);

                        IP.gameObject.name = "SocialPopUp";

                        UIMainButton Acheivements = IP.AddButton(Strings.GetString("IDS_ACHIEVEMENTS_ANDROID"), UIMainButton.Style.Normal, () => PlayGameServicesHelper.ShowAchievements());
                        UIMainButton LeaderBoards = IP.AddButton(Strings.GetString("IDS_LEADERBOARDS_ANDROID"), UIMainButton.Style.Normal, () => PlayGameServicesHelper.ShowLeaderboards());
                        UIMainButton Quests = IP.AddButton("Quests", UIMainButton.Style.Normal, delegate
                        {
                            GQuestWrapper.Instance.ShowQuestList();
                        });
                        IP.SetHeight(750f);

                        /* Creating prefab for Quests badge in popup controller */
                        _questBadge2 = Instantiate(_weaponsSaleBadge.gameObject) as GameObject;
                        // The quest badge is a clone of the weapons sale badge, parented to the
                        // popup, scaled by 1.25 and placed 75 units above the Quests button, with
                        // its sprite and label shifted 75 units to the right.
                        SaleBadge tempQuestBadge2 = _questBadge2.GetComponent<SaleBadge>();

                        tempQuestBadge2.isQuestBadge = true;
                        _questBadge2.transform.parent = IP.gameObject.transform;
                        Util.SetScale(_questBadge2.transform, 1.25f, 1.25f, 1.25f);
                        _questBadge2.transform.localPosition = Quests.transform.localPosition + new Vector3(0, 75f, -10);
                        tempQuestBadge2.saleBadge.transform.localPosition += new Vector3(75f, 0, 0.0f);
                        tempQuestBadge2.saleLabel.transform.localPosition += new Vector3(75f, 0, 0.0f);

                        // Shown only when there is at least one quest and the player is signed in;
                        // with 3 quests, for example, the label reads "3".
                        if (GQuestWrapper.Instance.GetQuestCount() != 0 && PlayGameServicesHelper.isSignedIn)
                        {
                            tempQuestBadge2.saleLabel.text = GQuestWrapper.Instance.GetQuestCount().ToString();
                            tempQuestBadge2.gameObject.SetActive(true);
                        }
                        else
                        {
                            _questBadge2.SetActive(false);
                        }

                        /* Acheivement sprite */
                        _acheivementSprite = new GameObject("AcheivementSprite");
                        // Each icon is a new UISprite from the shared atlas at depth 4. It starts
                        // at its button's world position, is scaled to 125 by 125, and is then
                        // moved to local x -410 within the button's parent.
                        UISprite temp = _acheivementSprite.AddComponent<UISprite>();
                        temp.atlas = AndroidAtlas.GetComponent<UIAtlas>();
                        temp.depth = 4;
                        temp.spriteName = AndroidAtlas.GetComponent<UIAtlas>().spriteList[8].name;
                        _acheivementSprite.transform.parent = Acheivements.transform.parent;
                        _acheivementSprite.transform.position = Acheivements.transform.position;
                        Util.SetScale(_acheivementSprite.transform, 125, 125, 1);
                        Util.SetLocalX(_acheivementSprite.transform, -410);

                        /* Leaderboard sprite */
                        _leaderboardSprite = new GameObject("LeaderBoardSprite");
                        UISprite temp2 = _leaderboardSprite.AddComponent<UISprite>();
                        temp2.atlas = AndroidAtlas.GetComponent<UIAtlas>();
                        temp2.depth = 4;
                        temp2.spriteName = AndroidAtlas.GetComponent<UIAtlas>().spriteList[9].name;
                        _leaderboardSprite.transform.parent = LeaderBoards.transform.parent;
                        _leaderboardSprite.transform.position = LeaderBoards.transform.position;
                        Util.SetScale(_leaderboardSprite.transform, 125, 125, 1);
                        Util.SetLocalX(_leaderboardSprite.transform, -410);

                        /* Quest sprite */
                        _questSprite = new GameObject("QuestSprite");
                        UISprite temp4 = _questSprite.AddComponent<UISprite>();
                        temp4.atlas = AndroidAtlas.GetComponent<UIAtlas>();
                        temp4.depth = 4;
                        temp4.spriteName = AndroidAtlas.GetComponent<UIAtlas>().spriteList[11].name;
                        _questSprite.transform.parent = Quests.transform.parent;
                        _questSprite.transform.position = Quests.transform.position;
                        Util.SetScale(_questSprite.transform, 125, 125, 1);
                        Util.SetLocalX(_questSprite.transform, -410);

                        // timer text for quest
                        string daytime = GQuestWrapper.Instance.GetQuestTime();

                        // An empty time string means no timer is built, and UpdateQuestTime is not
                        // set here.
                        if (daytime != string.Empty)
                        {
                            GameObject _timerParent = new GameObject("TimerParent");
                            GameObject _timerObject = new GameObject("QuestTimer");

                            //Find the back button sprite
                            GameObject back = null;
                            // Looks for the Quests button's child named Back to clone as the timer
                            // backdrop; if there is none, the timer is shown without a backdrop.
                            for (int ii = 0; ii < Quests.transform.childCount; ++ii)
                            {
                                if (Quests.transform.GetChild(ii).name == "Back")
                                {
                                    back = Quests.transform.GetChild(ii).gameObject;
                                    break;
                                }
                            }
                            GameObject spriteRed = null;
                            if (back != null)
                            {
                                spriteRed = Instantiate(back) as GameObject;
                            }
                            _timerParent.transform.parent = IP.gameObject.transform;
                            _timerParent.transform.localPosition = Quests.transform.localPosition + new Vector3(350, -25, -20);
                            // Puts the timer on the popup's layer so it renders together with the
                            // popup.
                            Util.SetLayer(_timerParent, IP.gameObject.layer);
                            Util.SetScale(_timerParent.transform, 1, 1, 1);

                            _timerObject.transform.parent = _timerParent.transform;
                            _timerObject.transform.localPosition = Vector3.zero;
                            Util.SetLayer(_timerObject, IP.gameObject.layer);

                            timerLabel = _timerObject.AddComponent<UILabel>();

                            // Reuses the badge label's font, so this step must come after the
                            // badge clone above.
                            timerLabel.font = tempQuestBadge2.saleLabel.font;
                            timerLabel.text = daytime;
                            UIUtil.SetSize(timerLabel, 30, 30);

                            if (spriteRed != null)
                            {
                                spriteRed.transform.parent = _timerParent.transform;
                                spriteRed.transform.localPosition = Vector3.zero + new Vector3(0, 0, 1);
                                // Adding (0,0,0,-0.5) to red gives (1,0,0,0.5), a half-transparent
                                // red backdrop, sized 350 by 100 behind the 30 by 30 label area.
                                spriteRed.GetComponent<UISprite>().color = Color.red + new Color(0, 0, 0, -0.5f);
                                UIUtil.SetSize(spriteRed.GetComponent<UISprite>(), 350, 100);

                            }

                            // Tells Update to keep rewriting timerLabel each frame; Update clears
                            // the flag once the label is gone.
                            GQuestWrapper.Instance.UpdateQuestTime = true;
                            Debug.Log("DEV --> updatequest time button click is: " + GQuestWrapper.Instance.UpdateQuestTime);
                        }
                    }
                }
            );

        // Keeps the sign-in icon in step with connection events: a connection shows sprite 2,
        // while a disconnection or a failed connection shows sprite 4.
        PlayGameServices.onConnectedToPGSHandler += new EventHandler<EventArgs>(onConnectedToPGSHandler);
        PlayGameServices.onConnectionToPGSFailed += new EventHandler<EventArgs>(onConnectionToPGSFailed);
        PlayGameServices.onDisconnectedFromPGSHandler += new EventHandler<EventArgs>(onDisconnectedFromPGSHandler);

        // Initial icon: 7 for IsBuildAmazon builds, 4 for builds with Play Game Services support,
        // otherwise left unchanged.
        if (Properties.IsBuildAmazon())
            ChangeButtonSprite(ref _signInButton, 7);
        else if (PlayGameServicesHelper.isPGSSupported)
            ChangeButtonSprite(ref _signInButton, 4);


        // Stacks the active buttons in a column: the n-th active one, counting from 0, goes to y =
        // 175 × (n − 1) − 150. With all three active, the sign-in, settings and gifting buttons
        // land at −325, −150 and 25; with no gifting button, only the first two are placed.
        DisplaceVertically(175, -150, _signInButton, _settingsButton, _giftingButton);
        _leaderboardsButton.gameObject.SetActive(false);
        // Fires the press handler once with true, so the icon shows the pressed sprite for the
        // current state, for example 5 when signed out with Play Game Services.
        ButtonPress(_signInButton);

        Util.SetScale(_signInButton.transform, 1, 1, 1);

        /* Badge for Quest on sign in button  */
        _questBadge1 = Instantiate(_weaponsSaleBadge.gameObject) as GameObject;
        // The sign-in button's quest badge is raised 50 units, with its sprite and label moved 25
        // units left and 25 back in z.
        SaleBadge tempQuestBadge = _questBadge1.GetComponent<SaleBadge>();
        tempQuestBadge.isQuestBadge = true;

        _questBadge1.transform.parent = _signInButton.gameObject.transform;
        _questBadge1.transform.localPosition = new Vector3(0, 50f, 0f);
        tempQuestBadge.saleBadge.transform.localPosition -= new Vector3(25, 0, 25f);
        tempQuestBadge.saleLabel.transform.localPosition -= new Vector3(25, 0, 25f);

        // Same visibility rule as the popup badge: a nonzero quest count and a signed-in player.
        if (GQuestWrapper.Instance.GetQuestCount() != 0 && PlayGameServicesHelper.isSignedIn)
        {
            tempQuestBadge.saleLabel.text = GQuestWrapper.Instance.GetQuestCount().ToString();
            _questBadge1.SetActive(true);
        }
        else
        {
            _questBadge1.SetActive(false);
        }
    }

    private void Start()
    {
        GQuestWrapper.Instance.ShowQuestUI();

        AInAppPurchase.QueryOwnedItems();

        // Rescales the icons of the cloned sign-in and gifting buttons to 82 by 82 when those
        // buttons exist.
        if (_signInButton)
            Util.SetScale(Util.FindChild(_signInButton.gameObject, "Icon").transform, 82f, 82f, 1);

        if (_giftingButton)
            Util.SetScale(Util.FindChild(_giftingButton.gameObject, "Icon").transform, 82f, 82f, 1);

        UIUtil.SetMaterial(_weaponsButton.textLabel, Singleton.nui.effectsManager.fontDistortion);
        UIUtil.SetMaterial(_costumesButton.textLabel, Singleton.nui.effectsManager.fontDistortion);
        UIUtil.SetMaterial(_consumablesButton.textLabel, Singleton.nui.effectsManager.fontDistortion);
        UIUtil.SetMaterial(_missionsButton.textLabel, Singleton.nui.effectsManager.fontDistortion);
    }

    /// <summary>
    /// Each frame, if no popup, full view or slide is active, runs the first matching check in a
    /// fixed priority order, so at most one prompt opens per frame. It then refreshes quest badges
    /// and the timer and advances the idle countdown.
    /// </summary>
    private void Update()
    {
        var popupsCount = Singleton.nui.GetActivePopupsCount();

        if (popupsCount == 0 &&
            !_robocopIsFull &&
            !_anims.IsPlaying())
        {
            var lastMission = Singleton.game.lastMission;

            // Highest priority: a failed last mission whose failure popup has not been shown yet.
            if (!Singleton.game.missionFailPopupWasShown &&
                lastMission != null &&
                Mission.IsFailure(Singleton.game.lastMissionResult))
            {
                CheckUpgradeRequired(lastMission);
            }
            else if (!_isRateMePrompted &&
                     !Tutorial.IsRunning())
            {
                // Set before prompting, so the rate check runs once per activation whether or not
                // PromptRateMe opens a popup.
                _isRateMePrompted = true;
                PromptRateMe();
            }
            else if (Singleton.playerInfo.stats.levelUpState > 0)
            {
                Singleton.nui.OpenLevelUpScreen();
            }
            else if (Singleton.data.missionEvent.shouldBeRewarded)
            {
                Singleton.nui.OpenEventEndScreen();
            }
            else if (!_isCheckOneTimeOffer &&
                     !isOneTimeOfferShowed &&
                     lastMission != null &&
                     lastMission.IsDaily() &&
                     !string.IsNullOrEmpty(lastMission.giveWeapon))
            {
                // A daily mission that gives a weapon leads to a one-time offer at most once per
                // activation, and never while isOneTimeOfferShowed is set.
                _isCheckOneTimeOffer = true;
                ShowOneTimeOffer(lastMission);
            }
            else if (!_isCheckedEnoughMoney &&
                     !Tutorial.IsRunning() &&
                     Singleton.game.countMissionsPLayed % Singleton.data.common.countBannerMissions == 1)
            {
                // Runs when the played count leaves a remainder of 1 modulo countBannerMissions;
                // with 3, for example, it fires after 1, 4 and 7 missions. CheckHaveEnoughMoney
                // sets its own guard.
                CheckHaveEnoughMoney();
            }
            // Check for special events
            else if (Singleton.data.missionEvent.IsRunning() &&
                (SingletonVars._lastEventReminderPlayedMissionsCount != Singleton.game.countMissionsPLayed && Singleton.game.countMissionsPLayed % 5 == 0 && (lastMission == null || !lastMission.IsEvent()) || !SingletonVars._eventReminderShownThisLaunch))
            {
                // The condition requires a running event plus one of two cases. Either the count
                // is a new multiple of 5 played missions not yet reminded at, with a non-event
                // last mission, or no reminder has been shown this launch. For example, with 10
                // played and 5 recorded, a non-event last mission triggers it and 10 is recorded.
                SingletonVars._lastEventReminderPlayedMissionsCount = Singleton.game.countMissionsPLayed;
                SingletonVars._eventReminderShownThisLaunch = true;
                Singleton.nui.OpenEventReminderScreen();
            }
            else if (Singleton.data.missionEvent.IsUpcoming() && (Singleton.data.missionEvent.timeTillStart.TotalDays <= 3.0f && !SingletonVars._eventReminderShownThisLaunch))
            {
                // Upcoming events get one reminder per launch once three days or fewer remain
                // before the start; this shares the launch flag with the running-event case.
                SingletonVars._eventReminderShownThisLaunch = true;
                Singleton.nui.OpenEventReminderScreen();
            }
            // If we don't have any event popups, try CVA
            else if (!Singleton.game.missionEndCVAChecked && lastMission != null)
            {
                // Tried once per finished mission, tracked by the game-wide flag rather than by a
                // field on this screen.
                Singleton.cva.TryShowCVA(Singleton.game.lastMissionResult, lastMission);
                Singleton.game.missionEndCVAChecked = true;
            }
            else
            {
                SnapshotWrapper.Instance.CheckScreenShot();
            }
        }

        /* update premium quest badges */
        if (GQuestWrapper.Instance.RefreshQuestBadges)
        {
            // Refreshes whichever badges exist, then clears the request flag so the refresh does
            // not repeat next frame.
            if (_questBadge1 != null)
                _questBadge1.GetComponent<SaleBadge>().QuestRefresh();
            if (_questBadge2 != null)
                _questBadge2.GetComponent<SaleBadge>().QuestRefresh();

            GQuestWrapper.Instance.RefreshQuestBadges = false;
        }

        /* update quest timer */
        if (GQuestWrapper.Instance.UpdateQuestTime)
        {
            // Unity objects compare equal to null once destroyed, so the flag is dropped when no
            // timer label exists or the popup holding it is gone.
            if (timerLabel != null)
            {
                timerLabel.text = GQuestWrapper.Instance.GetQuestTime();
            }
            else
            {
                GQuestWrapper.Instance.UpdateQuestTime = false;
                Debug.Log("DEV --> updatequest time update loop is: " + GQuestWrapper.Instance.UpdateQuestTime);
            }
        }
        if (HomeRobocopView.enabledFullRobocop)
        {
            // The countdown runs only while the small robocop button is visible, no tutorial is
            // running and no popup is open; any other frame restarts it. With 10 s configured, for
            // example, ten idle seconds open the full view. After that the small button is hidden,
            // so the timer keeps restarting.
            if (_robocopButton.gameObject.activeSelf &&
               !Tutorial.IsRunning() &&
               Singleton.nui.GetActivePopupsCount() == 0)
            {
                _timeLeft -= Time.deltaTime;
                if (_timeLeft <= 0)
                {
                    ShowFullRobocop();
                }
            }
            else
            {
                _timeLeft = Home.instance.robocopView.TimeBeforeHideAll;
            }
        }
    }

    void OnApplicationPause(bool pause)
    {
        // Only the resume case refreshes the quest count; pausing does nothing here.
        if (!pause)
        {
            /* Resuming wont re-trigger the start. So manual call needed. */
            GQuestWrapper.Instance.UpdateQuestCount();
        }
    }

    /// <summary>
    /// Runs each time the screen becomes active: shows the atlas, syncs quests, attaches the bottom
    /// menu, captures overlay base positions, sets up the sale badges and starts the appear
    /// animations.
    /// </summary>
    protected override void OnActivate()
    {
        base.OnActivate();

        AndroidAtlas.SetActive(true);

        GQuestWrapper.Instance.ProcessBackLog();
        GQuestWrapper.Instance.UpdateQuestCount();

        _bottomMenu = AttachElement<HomeBottomMenu>(cachedTransform);
        // Pins the bottom menu half the screen height below centre, for example at -540 on a
        // 1080-high screen.
        Util.SetLocal(_bottomMenu.cachedTransform, 0, -UIUtil.ScreenHeight() / 2, 0);
        _bottomMenu.PlayAppear(false);

        // Base positions are recorded only while no slide is playing, so a position taken
        // mid-slide is never saved as the resting one.
        if (!_anims.IsPlaying())
        {
            _basePosDownOverlay = new Vector2(0, -UIUtil.ScreenHeight() / 2);
            _basePosHomeOverlay = _homeOverlay.transform.localPosition;
            _basePosBackButton = _homeOverlay.backButtonTransform.localPosition;
        }

        SetBackButtonAction(null);
        _homeOverlay.ShowBlackSuitInfo(true);

        // Kind of yucky, but we manage the fake menu screen this way.
        Home.instance.SwitchView(Home.Views.Robocop);
        Home.instance.robocopView.robocopCamera.Toggle(true);

        _salePlate.Refresh_Android();

        // Weapons track the shop groups of five weapon types; consumables and costumes each track
        // a single group.
        _weaponsSaleBadge.Init(new List<string>
                               {
                WeaponData.Type.Smg.ToShopGroupName(),
                WeaponData.Type.Shotgun.ToShopGroupName(),
                WeaponData.Type.Railgun.ToShopGroupName(),
                WeaponData.Type.Plasma.ToShopGroupName(),
                WeaponData.Type.Machinegun.ToShopGroupName(),
            });
        _consumablesSaleBadge.Init(new List<string>
                                   {
                "consumables"
            });
        _costumesSaleBadge.Init(new List<string>
                                {
                "costumes"
            });

        PlayAppearAnimation();

        if (Singleton.quality.canSetMaxAntiAliasingOnMenu)
        {
            // Raises MSAA to 8 samples while on the menu if the quality profile allows it;
            // OnDeactivate sets it back to 0.
            QualitySettings.antiAliasing = 8;
        }

        if (Home.Exists())
        {
            // Restarts the idle countdown each time the screen activates.
            _timeLeft = Home.instance.robocopView.TimeBeforeHideAll;
        }
    }

    /// <summary>
    /// Undoes OnActivate's effects: anti-aliasing off, full view closed and atlas hidden. It also
    /// clears the per-activation guards so the next activation can prompt again.
    /// </summary>
    protected override void OnDeactivate()
    {
        QualitySettings.antiAliasing = 0;

        HideFullRobocop();

        // The money guard is cleared only when the played count is one below countBannerMissions,
        // for example 2 when it is 3; otherwise it stays set on this instance.
        if (Singleton.game.countMissionsPLayed == Singleton.data.common.countBannerMissions - 1)
        {
            _isCheckedEnoughMoney = false;
        }
        _isRateMePrompted = false;

        AndroidAtlas.SetActive(false);

        _isCheckOneTimeOffer = false;

        base.OnDeactivate();
    }

    /// <summary>
    /// Starts each side button's move with an x offset of -500 over 1.2 s with quintic easing, and
    /// staggers the three item plates at 0.3, 0.6 and 0.9 s.
    /// </summary>
    private void PlayAppearAnimation()
    {
        Util.GetOrAddComponent<UIAnimationMoveHere>(_settingsButton.gameObject).Setup(-500, 0, 0, 1.2f, Interpolators.EasingType.QuinticOut).Play();
        Util.GetOrAddComponent<UIAnimationMoveHere>(_leaderboardsButton.gameObject).Setup(-500, 0, 0, 1.2f, Interpolators.EasingType.QuinticOut).Play();
        if (_giftingButton)
            Util.GetOrAddComponent<UIAnimationMoveHere>(_giftingButton.gameObject).Setup(-500, 0, 0, 1.2f, Interpolators.EasingType.QuinticOut).Play();
        if (_signInButton)
            Util.GetOrAddComponent<UIAnimationMoveHere>(_signInButton.gameObject).Setup(-500, 0, 0, 1.2f, Interpolators.EasingType.QuinticOut).Play();

        _weaponPlate.PlayAppearAnimation(0.3f);
        _suitPlate.PlayAppearAnimation(0.6f);
        _salePlate.PlayAppearAnimation(0.9f);
    }

    /// <summary>
    /// Spreads the four bottom buttons symmetrically: the outer two sit buttonsSideOffset in from
    /// each edge, and the inner two at a third of that distance from centre. On a 1920-wide screen,
    /// xBase is -750, giving x = -750, -247.5, 247.5 and 750 for weapons, consumables, costumes and
    /// missions.
    /// </summary>
    protected override void OnLayout()
    {
        var halfWidth = UIUtil.ScreenWidth() * 0.5f;
        var xBase = -halfWidth + buttonsSideOffset;
        Util.SetLocalX(_weaponsButton.transform, xBase);
        Util.SetLocalX(_consumablesButton.transform, xBase * 0.33f);
        Util.SetLocalX(_costumesButton.transform, -xBase * 0.33f);
        Util.SetLocalX(_missionsButton.transform, -xBase);
    }

    /// <summary>
    /// After a failed mission, shows an upgrade popup when the mission is a story mission or either
    /// Normal-difficulty recommendation is above 1; the popup's button leads to the most fitting
    /// upgrade screen.
    /// </summary>
    private void CheckUpgradeRequired(MissionData lastMission)
    {
        // Set first, so Update does not call this again even when no popup is shown below.
        Singleton.game.missionFailPopupWasShown = true;

        #region Calculate
        const int challengeInt = 1;
        var recommendedPower = (int)MissionRecommendations.DifficultyPower(lastMission, Mission.Difficulty.Normal);
        var recommendedSuit = (int)MissionRecommendations.DifficultySuit(lastMission, Mission.Difficulty.Normal);
        #endregion

        if (lastMission.IsStory() || recommendedPower > challengeInt || recommendedSuit > challengeInt)
        {
            _isCheckedEnoughMoney = true;

            // Evaluated later as the popup's callback, so the equipped weapon and suit are read at
            // that moment. For example, with recommendedPower 0, recommendedSuit 2, and the weapon
            // and stats both unlocked, all three weapon-branch tests are false, so the stats
            // screen opens.
            System.Action callback = () => {
                var weapon = Singleton.playerInfo.weapons.GetEquippedWeaponData();
                // A missing weapon or weapon tree leaves the weapon branch unavailable.
                var weaponTree = weapon != null ? Singleton.data.upgradeTrees[weapon.upgradeTreeId] : null;
                var isUnlockWeapon = weaponTree != null && weaponTree.HasUnlockedNode(weapon.id);

                var statsTree = Singleton.data.upgradeTrees["stats"];
                var isUnlockStats = statsTree != null && statsTree.HasUnlockedNode("player");

                var costume = Singleton.playerInfo.costumes.GetEquippedCostumeData();
                // The costume tree is looked up only when the costume has a non-empty
                // upgradeTreeId.
                var costumeTree = costume != null && !string.IsNullOrEmpty(costume.upgradeTreeId) ? Singleton.data.upgradeTrees[costume.upgradeTreeId] : null;
                var isUnlockSuit = costumeTree != null && costumeTree.HasUnlockedNode(costume.id);


                //открываем окно "upgrade weapon"

                if (isUnlockWeapon &&
                    (recommendedPower > challengeInt ||
                    recommendedSuit <= challengeInt ||
                    (!isUnlockStats && !isUnlockSuit)))
                {
                    Singleton.nui.OpenUpgradeScreenForCurrentWeapon(() => Singleton.nui.OpenMissionsScreen());
                }
                //открываем окно "upgrade stats"
                else if (isUnlockStats)
                {
                    Singleton.nui.OpenStatsUpgradeScreen(() => Singleton.nui.OpenMissionsScreen());
                }
                //открываем окно "upgrade costume"
                else if (isUnlockSuit)
                {
                    // Falls back to opening the home screen when the current screen has no
                    // recorded back action.
                    var lastBackAction = (Singleton.nui.screen as BaseHomeScreen).GetLastBackAction();
                    if (lastBackAction == null)
                    {
                        lastBackAction = () => Singleton.nui.OpenHomeScreen();
                    }

                    var costumeItem = Singleton.shopData.GetCostumeShopItemByCostume(costume.id);

                    Singleton.nui.OpenUpgradeScreen(costumeItem, lastBackAction);

                }
                else
                {
                    // Reached when no weapon, stats or suit node is unlocked, so the weapons shop
                    // opens instead.
                    Singleton.nui.OpenShopScreenWeapons();
                }
            }; 

            var popup = TutorialInfoPopup.Open();
            popup.Init(
                Strings.GetString("Test failed!"),
                Strings.GetString("Try to upgrade your weapons and suit to complete test easily."),
                Strings.GetString("UPGRADE"),
                string.Empty,
                UIMainButton.Style.Positive,
                UIMainButton.Style.Positive,
                Tutorial.Speakers.Kim,
                callback,
                null
            );
        }
    }

    /// <summary>
    /// Takes the first candidate in this order: a new weapon from the shop, an upgrade for the
    /// equipped costume, a player stats upgrade, then an upgrade for the equipped weapon. It fills
    /// the popup fields from that candidate and opens EnoughCurrencyPopup only if one was found.
    /// </summary>
    private void CheckHaveEnoughMoney()
    {
        // Set at once, so Update runs this only once per activation even when nothing is found.
        _isCheckedEnoughMoney = true;
        bool haveSomethingToUpgradeOrBuy = false;

        string windowTitle = string.Empty;
        string windowSubtitle = string.Empty;

        string imagePath = string.Empty;
        int tier = -1;

        Texture miniIcon = null;

        string description = string.Empty;
        System.Action onOk = null;
        string okButtonText = string.Empty;

        var weapon = Singleton.shopData.GetNewAvailableWeaponToNotify();
        if (weapon != null)
        {
            haveSomethingToUpgradeOrBuy = true;

            windowTitle = Strings.GetString("WEAPON AVAILABLE");
            windowSubtitle = Strings.GetStringFormat(
                "You have enough {0} to purchase", 
                UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white));

            imagePath = weapon.image;
            tier = weapon.tier;

            description = UIUtil.ToNGUIString(UIUtil.ScColor) + Strings.GetString(weapon.nameId);
            // Opens the shop on the weapon's group with that weapon selected; going back returns
            // to the home screen.
            onOk = () =>
            {
                Singleton.nui.OpenShopScreenAndSelectItem(weapon.GetShopGroup().id, weapon.id, () => Singleton.nui.OpenHomeScreen());
            };

            okButtonText = Strings.GetString("BUY");
        }
        else
        {
            // Shared back action for the upgrade screens opened below; it defaults to opening the
            // home screen.
            var lastBackAction = (Singleton.nui.screen as BaseHomeScreen).GetLastBackAction();
            if (lastBackAction == null)
            {
                lastBackAction = () => Singleton.nui.OpenHomeScreen();
            }

            var costumeData = Singleton.playerInfo.costumes.GetEquippedCostumeData();
            var costumeItem = Singleton.shopData.GetCostumeShopItemByCostume(costumeData.id);

            // The costume tree is used only when the equipped costume names one; otherwise the
            // search moves on to stats.
            var costumeTree = !string.IsNullOrEmpty(costumeData.upgradeTreeId) ? 
                                        Singleton.data.upgradeTrees[costumeData.upgradeTreeId] :
                                        null;
            var costumeUpgrade = costumeTree != null ? costumeTree.GetAvailableForBuyUpgradeNode(costumeData.id) : null;
            if (costumeUpgrade != null)
            {
                haveSomethingToUpgradeOrBuy = true;

                windowTitle = Strings.GetString("UPGRADE AVAILABLE");
                windowSubtitle = Strings.GetStringFormat(
                    "You have enough {0} to upgrade",
                    UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white));

                imagePath = costumeItem.image;
                tier = -1;
                miniIcon = costumeItem.miniIcon;

                description = UIUtil.ToNGUIString(UIUtil.ScColor) + costumeUpgrade.GetNodeDescription();

                onOk = () =>
                {
                    if (costumeItem != null)
                    {
                        // After opening the upgrade screen, selects the offered node's plate if
                        // the new screen is an UpgradeScreen.
                        Singleton.nui.OpenUpgradeScreen(costumeItem, lastBackAction);

                        if (Singleton.nui.screen is UpgradeScreen)
                        {
                            (Singleton.nui.screen as UpgradeScreen).SelectPlate(costumeUpgrade, true);
                        }
                    }
                };
            }


            else
            {
                var tree = Singleton.data.upgradeTrees["stats"];
                var statsUpgrade = tree != null ? tree.GetAvailableForBuyUpgradeNode("player") : null;
                if (statsUpgrade != null)
                {
                    // A stats upgrade is illustrated with the costume tied to the suit unlock
                    // level from statsUpgradeSumNode; when there is no such costume, the image
                    // path stays empty.
                    var childSuitLevel = Singleton.data.statsUpgradeSumNode.suitUnlock;

                    haveSomethingToUpgradeOrBuy = true;

                    windowTitle = Strings.GetString("UPGRADE AVAILABLE");
                    windowSubtitle = Strings.GetStringFormat(
                        "You have enough {0} to upgrade",
                        UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white));

                    var costume = Singleton.shopData.GetCostumeShopItemBySuitUnlockLevel(childSuitLevel);
                    imagePath = costume != null ? costume.image : string.Empty;
                    tier = -1;

                    description = UIUtil.ToNGUIString(Color.white) + UIUtil.SuitSymbol + UIUtil.ToNGUIString(UIUtil.ScColor) + " " + statsUpgrade.GetNodeDescription();
                    onOk = () =>
                    {
                        Singleton.nui.OpenStatsUpgradeScreen(lastBackAction);

                        if (Singleton.nui.screen is UpgradeScreen)
                        {
                            (Singleton.nui.screen as UpgradeScreen).SelectPlate(statsUpgrade, true);
                        }
                    };
                }
                else
                {
                    var weaponData = Singleton.playerInfo.weapons.GetEquippedWeaponData();
                    var weaponItem = Singleton.shopData.GetWeaponShopItemByWeapon(weaponData.id);

                    var weaponTree = Singleton.data.upgradeTrees[weaponData.upgradeTreeId];
                    var weaponUpgrade = weaponTree != null ? weaponTree.GetAvailableForBuyUpgradeNode(weaponData.id) : null;
                    if (weaponUpgrade != null)
                    {
                        haveSomethingToUpgradeOrBuy = true;

                        windowSubtitle = Strings.GetStringFormat(
                            "You have enough {0} to upgrade",
                            UIUtil.ToNGUIString(UIUtil.ScColor) + UIUtil.ScSymbol + UIUtil.ToNGUIString(Color.white));

                        imagePath = weaponItem.image;
                        tier = weaponItem.tier;

                        description = Strings.GetString(weaponItem.nameId);
                        // BreakThrough upgrades show only the weapon name, without the node
                        // description.
                        if (weaponUpgrade.GetUpgradeType() != UpgradeTreeData.UpgradeType.BreakThrough)
                        {
                            description += UIUtil.ToNGUIString(UIUtil.ScColor) + " " + weaponUpgrade.GetNodeDescription();
                        }

                        onOk = () =>
                        {
                            if (weaponItem != null)
                            {
                                Singleton.nui.OpenUpgradeScreen(weaponItem, lastBackAction);

                                if (Singleton.nui.screen is UpgradeScreen)
                                {
                                    (Singleton.nui.screen as UpgradeScreen).SelectPlate(weaponUpgrade, true);
                                }
                            }
                        };
                    }
                }
            }

            // In this branch, the title and button text are set after the search, which also gives
            // the weapon-upgrade case its title.
            windowTitle = Strings.GetString("UPGRADE AVAILABLE");
            okButtonText = Strings.GetString("UPGRADE");
        }

        if (haveSomethingToUpgradeOrBuy)
        {
            var popup = EnoughCurrencyPopup.Open();
            popup.Init(
                windowTitle,
                windowSubtitle,
                imagePath,
                tier,
                miniIcon,
                description,
                onOk,
                Strings.GetString("NO, THANKS"),
                okButtonText
            );
        }
    }

    /// <summary>
    /// Offers one weapon from the daily mission's reward list that the player does not own yet, at
    /// the daily discount for the mission's tier. It does so only once the daily progress for that
    /// tier is complete.
    /// </summary>
    private void ShowOneTimeOffer(MissionData lastMission)
    {
        int currentProgress;
        int maxProgress;
        Singleton.playerInfo.missions.ProgressOf("daily", lastMission.tier, out currentProgress, out maxProgress);
        // Returns before setting isOneTimeOfferShowed, so an incomplete daily leaves later offers
        // possible; Update's per-activation guard is already set.
        if (currentProgress != maxProgress)
        {
            return;
        }

        isOneTimeOfferShowed = true;

        WeaponShopItem weaponItem = null;
        // Splits giveWeapon with Util.HumanListToList, maps each name to its weapon data and drops
        // weapons the player already has.
        var dailyWeapons = Util.HumanListToList(lastMission.giveWeapon).
                        Select(s => Singleton.data.weapons[s]).
                        Where(w => !Singleton.playerInfo.weapons.HasWeapon(w.name));
        if (dailyWeapons.Any())
        {
            // Picks the weapon at dailyMissionWeapon - 1 and wraps out-of-range values. With three
            // candidates, a value of 0 gives index -1, so the last weapon (2) is chosen; a value
            // of 5 gives index 4, so the first (0) is chosen.
            int index = Singleton.statistics.globalStatistics.dailyMissionWeapon - 1;
            if (index > dailyWeapons.Count() - 1)
            {
                index = 0;
            }
            else if (index < 0)
            {
                index = dailyWeapons.Count() - 1;
            }
            weaponItem = Singleton.shopData.GetWeaponShopItemByWeapon(dailyWeapons.ElementAt(index).id);
        }
        // No weapon or no discount entry means a discount of 0, which switches the popup to its
        // non-discount texts.
        var dailyDiscountData = weaponItem != null ? Singleton.data.dailyDiscounts[weaponItem.id] : null;
        var discount = dailyDiscountData != null ? dailyDiscountData.GetDiscount(lastMission.tier) : 0f;

        if (weaponItem != null)
        {
            var hasDiscount = discount > 0f;
            var weaponName = Strings.GetString(weaponItem.nameId);
            var dailyPopup = DailyHuntPopup.Open();
            dailyPopup.Init(
                hasDiscount ? Strings.GetString("ONE TIME OFFER") : Strings.GetString("GREAT JOB!"),
                hasDiscount ? Strings.GetStringFormat("You did an excellent job with the {0}! We're so impressed we'd like to offer you this weapon at a great discount!", UIUtil.ToNGUIString(Color.yellow) + weaponName + UIUtil.ToNGUIString(Color.white)) : Strings.GetStringFormat("You did a great job with the {0} and can continue this great experience by purchasing it right now.", UIUtil.ToNGUIString(Color.yellow) + weaponName + UIUtil.ToNGUIString(Color.white)),
                weaponItem,
                Strings.GetString("BUY"),
                UIMainButton.Style.Positive,
                () =>
                {
                    // The price is the base price scaled by the discount and truncated: a base of
                    // 1000 with a discount of 0.25 costs 750.
                    var price = (int)(weaponItem.basePrice * (1f - discount));
                    var isMoneySpended = false;
                    if (Singleton.playerInfo.stats.IsEnoughMoney(weaponItem.currency, price))
                    {
                        // SpendMoney's result decides success, so a failed spend also shows the
                        // not-enough-money message.
                        isMoneySpended = Singleton.playerInfo.stats.SpendMoney(weaponItem.currency, price, weaponItem.id, weaponItem.GetCategory(), "DEBIT_IN_APP_PURCHASE");
                    }

                    if (!isMoneySpended)
                    {
                        Singleton.nui.ShowNotEnoughMoney(weaponItem.currency, price);
                    }
                    else
                    {
                        weaponItem.Give();

                        Singleton.events.onItemPurchased(weaponItem.id);

                        weaponItem.onStateChange();
                        weaponItem.onActualPurchase();

                        dailyPopup.Close();

                        // Decremented after a purchase, so the next offer picks one index lower,
                        // wrapping as above.
                        Singleton.statistics.globalStatistics.dailyMissionWeapon--;

                        // Logs the discount as a whole percentage, for example 0.25 as 25, with
                        // true for a purchase and false for the refusal handler below.
                        GameAnalytics.LogSpecialOffer((int)(100 * discount), weaponItem.id, weaponItem.GetCategory(), true);
                    }
                },
                Strings.GetString("NO, THANKS"),
                UIMainButton.Style.Negative,
                () =>
                {
                    GameAnalytics.LogSpecialOffer((int)(100 * discount), weaponItem.id, weaponItem.GetCategory(), false);
                },
                discount);
        }
    }

    /// <summary>
    /// Shows the rate prompt at most twice, and never after an acceptance: first after at least 2
    /// completed story missions, again after at least 5. With 5 story missions and no prompts, it
    /// shows and counts 1. The next check still qualifies and shows it again; after that the count
    /// is 2 and neither condition holds.
    /// </summary>
    private void PromptRateMe()
    {
        if (!Singleton.Exists())
        {
            return;
        }

        // IsBuildTStore builds never show the prompt.
        if (Properties.IsBuildTStore())
        {
            return;
        }

        var statistics = Singleton.playerInfo.statistics.globalStatistics;
        if (statistics.numRateMeAcceptances > 0)
        {
            return;
        }

        var storyMissionsCount = 0;
        // A missing "story" entry leaves the count at 0, because TryGetValue writes the default
        // value when the key is absent.
        statistics.missionsCompletedByClass.TryGetValue("story", out storyMissionsCount);

        if ((storyMissionsCount >= 2 && statistics.numRateMePrompts == 0) ||
            (storyMissionsCount >= 5 && (statistics.numRateMePrompts == 1 || statistics.numRateMePrompts == 0)))
        {
            var popup = TutorialInfoPopup.Open();
            popup.Init(
                Strings.GetString("ENJOYING THE GAME?"),
                Strings.GetString("IF YOU ENJOY PLAYING [ffff00]ROBOCOP[-], PLEASE RATE US."),
                Strings.GetString("RATE\nNOW"),
                Strings.GetString("LATER"),
                UIMainButton.Style.Positive,
                UIMainButton.Style.Negative,
                Tutorial.Speakers.Kim,
                OnRateMeAccepted,
                () => { }
            );
            // Counted and saved when the popup opens, whatever the player answers.
            ++statistics.numRateMePrompts;

            Singleton.playerInfo.Save();
        }
    }

    /// <summary>
    /// Records the acceptance so PromptRateMe stops prompting, saves, then opens the URL from
    /// Internet.GetGameURL.
    /// </summary>
    private void OnRateMeAccepted()
    {
        ++Singleton.playerInfo.statistics.globalStatistics.numRateMeAcceptances;
        Singleton.playerInfo.Save();

        Application.OpenURL(Internet.GetGameURL());
    }

    /// <summary>
    /// Returns the weapon plate's back sprite as a viewport rectangle (x left, y bottom, z right, w
    /// top). It treats the sprite's position as its top-left corner and its local scale as its size
    /// in screen pixels, and returns all zeros when there is no back sprite. At viewport (0.1, 0.8)
    /// with scale 384 by 216 on a 1920×1080 screen, it gives (0.1, 0.6, 0.3, 0.8).
    /// </summary>
    public Vector4 GetWeaponPlateWindow()
    {
        Vector4 result = new Vector4(0, 0, 0, 0);
        if (_weaponPlate.back != null)
        {
            var screenCoord = Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint(_weaponPlate.back.transform.position);
            result.x = screenCoord.x;
            result.y = screenCoord.y - _weaponPlate.back.transform.localScale.y / UIUtil.ScreenHeight();
            result.z = result.x + _weaponPlate.back.transform.localScale.x / UIUtil.ScreenWidth();
            result.w = screenCoord.y;
        }
        return result;
    }

    /// <summary>
    /// Read-only access to the plates' buttons and the bottom shop buttons for other classes.
    /// </summary>
    public UIMainButton suitUpgradeButton
    {
        get
        {
            return _suitPlate.button1;
        }
    }

    public UIMainButton weaponUpgradeButton
    {
        get
        {
            return _weaponPlate.button1;
        }
    }

    public UIMainButton weaponSwapButton
    {
        get
        {
            return _weaponPlate.button2;
        }
    }

    public UISimpleButton weaponsButton
    {
        get
        {
            return _weaponsButton;
        }
    }

    public UISimpleButton consumablesButton
    {
        get
        {
            return _consumablesButton;
        }
    }

    public UISimpleButton costumesButton
    {
        get
        {
            return _costumesButton;
        }
    }

    public MissionArrowsButton missionsButton
    {
        get
        {
            return _missionsButton;
        }
    }

    #region Buttons Functionality

    /// <summary>
    /// Clones the settings button and replaces, rather than adds to, its onClick; the clone has no
    /// parent until AssignParent is called.
    /// </summary>
    GameObject CreateButton(System.Action onClick)
    {
        var ba = Instantiate(_settingsButton.gameObject) as GameObject;
        UISimpleButton ssb = ba.GetComponent<UISimpleButton>();
        ssb.onClick = onClick;
        return ba;
    }
    /// <summary>
    /// Same cloning as CreateButton, but from any given button.
    /// </summary>
    public static GameObject CopyButton(System.Action onClick, UISimpleButton SimpleButton)
    {
        var ba = Instantiate(SimpleButton.gameObject) as GameObject;
        UISimpleButton ssb = ba.GetComponent<UISimpleButton>();
        ssb.onClick = onClick;
        return ba;
    }

    public static void AssignParent(ref UISimpleButton child, Transform Parent)
    {
        Util.SetParent(child.transform, Parent);
    }

    /// <summary>
    /// Copies only the local position, so the buttons line up only when they share a parent; Awake
    /// assigns the parent before aligning.
    /// </summary>
    public static void AlignWithButton(ref UISimpleButton Button, UISimpleButton ButtonTwo)
    {
        Button.transform.localPosition = ButtonTwo.transform.localPosition;
    }

    /// <summary>
    /// Shifts one button up by Displacement; a negative value moves it down.
    /// </summary>
    public static void DisplaceVertically(ref UISimpleButton Button, float Displacement)
    {
        Vector3 Displaced = Button.transform.localPosition;
        Displaced.y += Displacement;
        Button.transform.localPosition = Displaced;
    }

    /// <summary>
    /// Lays buttons out in a column and skips null or inactive ones without leaving a gap:
    /// InvisCount moves each later button down one slot per skipped button. With spacing 175 and
    /// displacement -150, if the first button is inactive, the second lands at -325 instead of
    /// -150.
    /// </summary>
    public static void DisplaceVertically(float Spacing, float Displacement, params UISimpleButton[] Buttons)
    {
        int InvisCount = 0;
        for (int i = 0; i < Buttons.Length; ++i)
        {
            if (Buttons[i] != null && Buttons[i].gameObject.activeSelf)
            {
                Vector3 Displaced = Buttons[i].transform.localPosition;
                Displaced.y = (Spacing * ((i - InvisCount) - 1)) + Displacement;
                Buttons[i].transform.localPosition = Displaced;
            }
            else
            {
                InvisCount += 1;
            }
        }
    }



    /// <summary>
    /// Loads the atlas prefab from Resources on first access, or again if it has been destroyed,
    /// and keeps it across scene loads so all screens share one instance; the setter ignores
    /// assignments.
    /// </summary>
    public static GameObject AndroidAtlas
    {
        get
        {
            if (atlas == null)
            {
                atlas = Instantiate(Resources.Load("AndroidAtlas/AndroidAtlas", typeof(GameObject))) as GameObject;
                DontDestroyOnLoad(atlas);
            }
            return atlas;
        }
        private set
        {

        }

    }



    /// <summary>
    /// Replaces the button's onPress with one that calls Pressed on press-down and Released on
    /// release, so only the last call for a given button takes effect.
    /// </summary>
    public static void ButtonPressLogic(UISimpleButton Button, System.Action Pressed, System.Action Released)
    {
        UISimpleButton ssb = Button.GetComponent<UISimpleButton>();
        ssb.onPress = delegate (bool pressed)
        {
            if (pressed)
            {
                Pressed();
            }
            else
            {
                Released();
            }
        };
    }
    /// <summary>
    /// Simulates a press-down by calling onPress(true); Released is not called, and nothing happens
    /// if there is no handler.
    /// </summary>
    public static void ButtonPress(UISimpleButton Button)
    {
        UISimpleButton ssb = Button.GetComponent<UISimpleButton>();
        if (ssb.onPress != null)
        {
            ssb.onPress(true);
        }
    }
    /// <summary>
    /// Replaces onClick rather than adding to it, which discards the empty handler given to
    /// CreateButton.
    /// </summary>
    public static void ButtonClickLogic(UISimpleButton Button, System.Action OnClick)
    {
        UISimpleButton ssb = Button.GetComponent<UISimpleButton>();
        ssb.onClick = OnClick;
    }


    /// <summary>
    /// Sets the named child's sprite to the atlas entry at SpriteIndex, using that sprite's own
    /// atlas; nothing changes if the child has no UISprite. The index must lie within the atlas
    /// sprite list.
    /// </summary>
    public static void ChangeButtonSprite(ref UISimpleButton Button, int SpriteIndex, string ChildName = "Icon")
    {
        if (Util.FindChild(Button.gameObject, ChildName).GetComponent<UISprite>() != null)
        {
            Util.FindChild(Button.gameObject, ChildName).GetComponent<UISprite>().spriteName = Util.FindChild(Button.gameObject, ChildName).GetComponent<UISprite>().atlas.spriteList[SpriteIndex].name;
        }
    }

    public void onDisconnectedFromPGSHandler(object sender, System.EventArgs args)
    {
        ChangeButtonSprite(ref _signInButton, 4);
    }
    public void onConnectionToPGSFailed(object sender, System.EventArgs args)
    {
        ChangeButtonSprite(ref _signInButton, 4);
    }

    public void onConnectedToPGSHandler(object sender, System.EventArgs args)
    {
        ChangeButtonSprite(ref _signInButton, 2);
    }
    /// <summary>
    /// Lets other code show or hide the shared sign-in button; it does nothing before the first
    /// Awake or after the button is destroyed.
    /// </summary>
    public static void SignInSetActive(bool OnOff)
    {
        if (_signInButton)
        {
            _signInButton.gameObject.SetActive(OnOff);
        }
    }
    #endregion Buttons Functionality

    /// <summary>
    /// Reverses ShowFullRobocop: slides each panel from its current spot back to its recorded base,
    /// snaps the back button home, calls SetCameraPos(true) and restarts the idle countdown.
    /// </summary>
    public void HideFullRobocop()
    {
        if (!_robocopIsFull ||
            _homeOverlay == null)
        {
            return;
        }

        _robocopIsFull = false;
        // Clears the slides left from the previous show or hide before adding new ones.
        _anims.DestroyAndClear();
        var camera = Home.instance.robocopView;

        _anims.Add(_leftObjectsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(_leftObjectsTransform.localPosition, _basePosLeft));
        _anims.Add(_rightObjectsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(_rightObjectsTransform.localPosition, _basePosRight));
        _anims.Add(_buttonsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(_buttonsTransform.localPosition, _basePosDownButtons));

        // The bottom menu moves only while it is activated.
        if (_bottomMenu.isActivated)
        {
            _anims.Add(_bottomMenu.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(_bottomMenu.transform.localPosition, _basePosDownOverlay));
        }
        _anims.Add(_homeOverlay.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(_homeOverlay.transform.localPosition, _basePosHomeOverlay));

        // Stopped before the snap below, so the slide cannot move the button away from its base
        // afterwards.
        if (_backButtonAnimation != null)
        {
            _backButtonAnimation.Stop();
        }
        Util.SetLocalX(_homeOverlay.backButtonTransform, _basePosBackButton.x);
        Util.SetLocalY(_homeOverlay.backButtonTransform, _basePosBackButton.y);

        _anims.Play();

        camera.SetCameraPos(true);
        _robocopButton.gameObject.SetActive(true);
        _robocopFullButton.gameObject.SetActive(false);
        _timeLeft = camera.TimeBeforeHideAll;

        _homeOverlay.SetBackButtonAction(null);        
    }

    /// <summary>
    /// Slides the left, right and bottom panels from their base positions by the view's shift
    /// vectors and moves the overlay by upShift. It then swaps in the full-screen button and
    /// registers HideFullRobocop as the back action, so pressing back leaves the full view.
    /// </summary>
    private void ShowFullRobocop()
    {
        if (_robocopIsFull ||
            _homeOverlay == null)
        {
            return;
        }

        _robocopIsFull = true;
        _anims.DestroyAndClear();
        var camera = Home.instance.robocopView;

        _anims.Add(_leftObjectsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(_leftObjectsTransform.localPosition, _basePosLeft + camera.leftShift));
        _anims.Add(_rightObjectsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(_rightObjectsTransform.localPosition, _basePosRight + camera.rightShift));
        _anims.Add(_buttonsTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(_buttonsTransform.localPosition, _basePosDownButtons + camera.downShift));

        if (_bottomMenu.isActivated)
        {
            _anims.Add(_bottomMenu.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(_bottomMenu.transform.localPosition, _basePosDownOverlay + camera.downShift));
        }
        _anims.Add(_homeOverlay.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(_homeOverlay.transform.localPosition, _basePosHomeOverlay + camera.upShift));

        // The back button moves from one upShift above its current spot to one upShift below its
        // base; with base y 0, current y 0 and upShift y 100, for example, it goes from 100 to
        // -100.
        _backButtonAnimation = _homeOverlay.backButtonTransform.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(
                new Vector2(_homeOverlay.backButtonTransform.localPosition.x, _homeOverlay.backButtonTransform.localPosition.y) + camera.upShift,
                _basePosBackButton - camera.upShift);
        _anims.Add(_backButtonAnimation);

        _homeOverlay.AddBackButtonActionNoSignInUpdate(HideFullRobocop);

        _anims.Play();

        camera.SetCameraPos(false);
        _robocopButton.gameObject.SetActive(false);
        _robocopFullButton.gameObject.SetActive(true);
    }

    /// <summary>
    /// Finds an active ShopScreen and calls SetLight2Color with black; it does nothing when no shop
    /// window is active.
    /// </summary>
    public void TurnOffShopLights()
    {
        var shop = Singleton.nui.windowManager.FindActiveWindowOfType<ShopScreen>();
        if (shop)
        {
            shop.SetLight2Color(Color.black);
        }
    }
}
