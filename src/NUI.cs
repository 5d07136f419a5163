/*
 * Root UI component that owns the UI camera, the window, element and effects managers, colors and
 * icon settings, all set up in Awake. It must wake before any screen opens, because closing a
 * screen touches the UI camera. It keeps exactly one current screen: every Open*Screen method
 * closes the current one first, opens the new one and stores it in _currentScreen. Window open and
 * close events pause game time and hide the HUD while popups are up. Helper methods open loading
 * windows, info popups and purchase-related popups.
 */
using System;

using UnityEngine;

public class NUI : MonoBehaviour
{
	private NUIScreen _currentScreen;

    public UIFont proxyFont;
    public UIFont proxyDistortionFont;
    public UIFont proxyWideFont;

	private FaderWindow _fader;

    /// <summary>
    /// Group that ReloadShopScreen reopens. It starts as the consumables group, so a reload before
    /// any shop visit still has a target.
    /// </summary>
    private string _lastGroup = "consumables";

	public UICamera uiCamera { get; private set; }
	
	public NUIWindowManager windowManager { get; private set; }
	public NUIElementManager elementManager { get; private set; }
	public NUIEffectsManager effectsManager { get; private set; }

    public UIColors colors { get; private set; }

    public MapIconsSetting iconsSetting { get; private set; }

	void Awake()
	{
        // Resources.Load returns null for a missing asset, and `as GameObject` gives null for a
        // wrong type; either way GetComponent then throws.
        proxyFont = (Resources.Load("Fonts/proxy") as GameObject).GetComponent<UIFont>();
        proxyWideFont = (Resources.Load("Fonts/proxyWide") as GameObject).GetComponent<UIFont>();
        proxyDistortionFont = (Resources.Load("Fonts/proxyDistortion") as GameObject).GetComponent<UIFont>();

        uiCamera = GetComponentInChildren<UICamera>();

        // Both managers get the same child UICamera. The handlers subscribed here drive the pause
        // and HUD logic below.
        windowManager = new NUIWindowManager(uiCamera);
        windowManager.onWindowOpen += OnWindowOpen;
        windowManager.onWindowClose += OnWindowClose;

        elementManager = new NUIElementManager(uiCamera);
        effectsManager = GetComponent<NUIEffectsManager>();
        
        colors = gameObject.GetComponent<UIColors>();

        iconsSetting = gameObject.GetComponent<MapIconsSetting>();
	}

    public int GetActivePopupsCount()
    {
	    // Counts only windows whose depth order priority is Popup, so ordinary windows never pause
	    // the game.
	    return windowManager.GetActiveWindowsCount(w => w.GetDepthOrderPriority() == NUIWindow.DepthOrderPriority.Popup);
    }
	
	private void OnWindowOpen(NUIWindow window)
	{
		// Pauses with the Dialog pause type only in a game scene once at least one popup is open.
		// `hud` is null unless the current screen is a HudScreen.
		if (GetActivePopupsCount() > 0 && Loader.IsGameScene())
		{
			TimeControl.Pause(true, TimeControl.PauseTypes.Dialog);
			if (hud != null)
			{
				hud.Show(false, this);
			}
		}		
	}
	
	private void OnWindowClose(NUIWindow window)
	{
		// Unpauses when no popups remain, or whenever the scene is not a game scene.
		if (GetActivePopupsCount() == 0 || !Loader.IsGameScene())
		{
			TimeControl.Pause(false, TimeControl.PauseTypes.Dialog);
			if (hud != null)
			{
				hud.Show(true, this);
			}
		}
	}

	// =========================================================================
	// Screens
	// =========================================================================
    
    public HudScreen hud {get { return _currentScreen as HudScreen; } }
    /// <summary>
    /// Raw current screen. It is null between CloseCurrentScreen and the next Open call.
    /// </summary>
    public NUIScreen screen{ get { return _currentScreen; } }

	public void OpenHudScreen()
	{
		CloseCurrentScreen();

	    // `_currentScreen` is assigned before Init, so the `hud` property already returns this
	    // screen while it initialises.
	    var hud = HudScreen.Open();
		_currentScreen = hud;
        hud.Init();
	}

    public void OpenMissionsScreen()
    {
		CloseCurrentScreen();

	    _currentScreen = MissionsScreen.Open();
    }

    /// <summary>
    /// Depends on the parameterless overload storing a MissionsScreen in `_currentScreen`. The `as`
    /// cast would yield null otherwise.
    /// </summary>
    public void OpenMissionsScreen(string missionClass)
    {
        OpenMissionsScreen();

        (_currentScreen as MissionsScreen).SelectMissionClass(missionClass);
    }

    public void OpenStoryScreen(MissionData mission, bool beforeMission)
    {
		CloseCurrentScreen();

	    var storyScreen = StoryScreen.Open();
		_currentScreen = storyScreen;
	    storyScreen.Init(mission, beforeMission);
    }

    public void OpenEventScreen(MissionData mission, bool beforeMission)
    {
		CloseCurrentScreen();
	    var eventScreen = EventScreen.Open();
		_currentScreen = eventScreen;
		eventScreen.Init(mission, beforeMission);
    }

    public void OpenEventEndScreen()
    {
        CloseCurrentScreen();

        var eventEndScreen = EventEndScreen.Open();
        _currentScreen = eventEndScreen;
        eventEndScreen.Init();
    }

    public void OpenEventReminderScreen()
    {
        CloseCurrentScreen();

        var eventReminderScreen = EventReminderScreen.Open();
        _currentScreen = eventReminderScreen;
        eventReminderScreen.Init();
    }

    public void OpenEventMissionRewardScreen()
    {
        CloseCurrentScreen();

        var eventMissionRewardScreen = EventMissionRewardScreen.Open();
        _currentScreen = eventMissionRewardScreen;
        eventMissionRewardScreen.Init();
    }

    public void OpenDLCDownloadScreen(BaseDataWithDLC data)
    {
        CloseCurrentScreen();

        var dlcDownloadScreen = DLCDownloadScreen.Open();
        _currentScreen = dlcDownloadScreen;
        dlcDownloadScreen.Init(data);
    }

    public void OpenHomeScreen()
    {
		CloseCurrentScreen();

        var homeScreen = HomeScreen.Open();
		_currentScreen = homeScreen;
    }

    public void OpenLevelUpScreen()
    {
		CloseCurrentScreen();

        var homeScreen = LevelUpScreen.Open();
		_currentScreen = homeScreen;
    }
    
    /// <summary>
    /// Uses the group name kept statically by ShopScreen, not this class's `_lastGroup`.
    /// </summary>
    public void OpenShopScreenLastGroup()
    {
        OpenShopScreen(ShopScreen.lastGroupName);
    }

    public void OpenShopScreenWeapons()
    {
        // The default back action returns to the home screen through the singleton NUI instance.
        OpenShopScreenWeapons(Singleton.nui.OpenHomeScreen);
    }

	public void OpenShopScreenWeapons(Action backAction)
	{
        // Opens an empty shop without calling Populate or updating `_lastGroup`. The weapon types
        // list is filled in instead.
        var shopScreen = OpenShopScreen();
		shopScreen.PopulateWithWeaponTypes();
		shopScreen.AddBackButtonAction(backAction);
	}

    public void OpenShopScreenWeapons(WeaponData.Type type)
    {
		OpenShopScreenWeapons(type, Singleton.nui.OpenHomeScreen);
    }

	public void OpenShopScreenWeapons(WeaponData.Type type, Action backAction)
	{
		// Looks up the shop group holding weapons of this type and opens it by id. The group
		// becomes `_lastGroup`.
		OpenShopScreen(Singleton.shopData.GetShopGroupOfWeaponsWithTheSameType(type).id).AddBackButtonAction(backAction);
	}

	public void OpenShopScreen(string shopItemId, Action backAction)
    {
        // Finds the group that contains the item, opens that group and selects the item in it.
        OpenShopScreenAndSelectItem(Singleton.shopData.FindGroupWithItem(shopItemId).id, shopItemId, backAction);
	}

    public void OpenShopScreenItems()
    {
		OpenShopScreen("consumables").AddBackButtonAction(Singleton.nui.OpenHomeScreen);
    }

    public void OpenShopScreenCostumes()
    {
		OpenShopScreenCostumes(Singleton.nui.OpenHomeScreen);
    }

	public void OpenShopScreenCostumes(Action backAction)
	{
		OpenShopScreen("costumes").AddBackButtonAction(backAction);
	}

    /// <summary>
    /// Shared core of the shop openers: close, open, store. Callers decide how to populate it.
    /// </summary>
    private ShopScreen OpenShopScreen()
    {
		CloseCurrentScreen();
        ShopScreen shopScreen = ShopScreen.Open();
		_currentScreen = shopScreen;
        return shopScreen;
    }

    public void OpenShopScreenAndSelectItem(string groupName, string itemName, Action action)
    {
        ShopScreen shopScreen = OpenShopScreen();
        shopScreen.Populate(groupName, itemName);
        // Only the group is remembered; the selected item and back action are lost on
        // ReloadShopScreen.
        _lastGroup = groupName;
        shopScreen.AddBackButtonAction(action);
    }

    public void ReloadShopScreen()
    {
        // Reopens the remembered group with Populate(groupName) only, and adds no back button
        // action.
        if(_lastGroup != string.Empty)
        {
            OpenShopScreen(_lastGroup);
        }
    }

    private ShopScreen OpenShopScreen(string groupName)
    {
        ShopScreen shopScreen = OpenShopScreen();
        shopScreen.Populate(groupName);
        _lastGroup = groupName;
        return shopScreen;
    }

    public void OpenStatsUpgradeScreen()
    {
		OpenStatsUpgradeScreen(Singleton.nui.OpenHomeScreen);
    }
    
	public void OpenStatsUpgradeScreen(Action backAction)
	{
		// The upgrade quest flag is false for the stats tree and costumes and true for weapon
		// trees. It is set before the screen opens.
		GQuestWrapper.Instance.WeaponUpgrade = false;
		Debug.Log ("TMK --> swapping weapon flag");
		OpenUpgradeScreen(backAction).OpenStatsTree();
	}

	public void OpenUpgradeScreenForCurrentWeapon(Action backAction)
	{
		GQuestWrapper.Instance.WeaponUpgrade = true;
		// Resolves the equipped weapon to its shop item, then delegates to the WeaponShopItem
		// overload, which sets the flag again.
		OpenUpgradeScreen(Singleton.shopData.GetWeaponShopItemByWeapon(Singleton.playerInfo.weapons.GetEquippedWeapon()), backAction);
	}
    
	public void OpenUpgradeScreenForCurrentCostume(Action backAction)
	{
		GQuestWrapper.Instance.WeaponUpgrade = false;
		OpenUpgradeScreen(Singleton.shopData.GetCostumeShopItemByCostume(Singleton.playerInfo.costumes.GetEquippedCostume()), backAction);
	}
    
	public void OpenUpgradeScreen(WeaponShopItem weaponItem, Action backAction)
	{
		GQuestWrapper.Instance.WeaponUpgrade = true;
		OpenUpgradeScreen(backAction).OpenTree(weaponItem);
	}

	public void OpenUpgradeScreen(CostumeShopItem costumeItem, Action backAction)
    {
		GQuestWrapper.Instance.WeaponUpgrade = false;
		OpenUpgradeScreen(backAction).OpenTree(costumeItem);
	}

	/// <summary>
	/// Shared core of the upgrade openers. The back action is attached right after opening, before
	/// the screen is stored and the tree is chosen by the caller.
	/// </summary>
	private UpgradeScreen OpenUpgradeScreen(Action backAction)
    {
		CloseCurrentScreen();
        UpgradeScreen screen = UpgradeScreen.Open();
        screen.AddBackButtonAction(backAction);
        _currentScreen = screen;
        return screen;
	}

	public void CloseCurrentScreen()
    {
		if (_currentScreen != null)
        {
			_currentScreen.Close();
			_currentScreen = null;
		}
		// Runs on every call, even when no screen was open. It attaches a fresh input-disabling
		// component to the UI camera's object.
		uiCamera.gameObject.AddComponent<UICameraInputDisableOnFewUpdates>();
	}

	// =========================================================================

	public FaderWindow fader
	{
		get
        {
			// Lazily reopens the fader when none exists or the last one was deactivated, so
			// callers always get an active fader.
			if (_fader == null || ! _fader.isActivated)
            {
				_fader = FaderWindow.Open();
			}
			return _fader;
		}
	}
	
	public bool IsFading()
	{
		// Unlike the `fader` property, this never opens a fader; with no active fader it reports
		// false.
		return _fader != null && _fader.isActivated && _fader.IsFading();
	}

    // =========================================================================
    
    public LoadingWindow OpenLoadingWindow()
    {
        return LoadingWindow.Open();
    }
    
    public void ShowInfoPopup(string text)
    {
        // Uses the localized "Info" string as the title.
        ShowInfoPopup(Zenmetor.Localization.Strings.GetString("Info"), text);
    }
    
    public void ShowInfoPopup(string title, string text)
    {
        var popup = InfoPopup.Open();
        popup.Init(title, text);
        popup.AddButton(Zenmetor.Localization.Strings.GetString("Ok"));
    }
    
    public void ShowNotEnoughMoney(string currency, int count)
    {
        // Hard currency shows an ad placement when quality settings and the app allow it and no
        // video is playing, then opens the bank popup with the missing count.
        if (currency == "hard")
        {
            if (QualitySetter.PlayHavenEnabled && App.Instance.CanShowPlayHaven() && ! Home.adColonyVideoIsPlaying)
            {
                AAds.PlayHaven.Show("insufficient_funds_hc");
            }
            
            BankPopup.Open(count);
            return;
        }
        
        // Each Find takes the first BoxShopItem with that currency. Soft currency offers the "rp"
        // box and any other currency the "hard" box. If the chosen box is missing, nothing is
        // shown.
        var scItem = Singleton.shopData.shopConfig.items.Find(i => i is BoxShopItem && (i as BoxShopItem).currency == "hard") as BoxShopItem;
        var rpItem = Singleton.shopData.shopConfig.items.Find(i => i is BoxShopItem && (i as BoxShopItem).currency == "rp") as BoxShopItem;

        var shopItem = currency == "soft" ? rpItem : scItem;
        
        if (shopItem != null)
        {
            var curIcon       = currency == "soft" ? UIUtil.ScSymbol : UIUtil.RpSymbol;
            var curColor      = currency == "soft" ? UIUtil.ScColor : UIUtil.RpColor;
            var curColorString= UIUtil.ToNGUIString(curColor);
            var whiteNGString = UIUtil.ToNGUIString(Color.white);
            
            // Wraps the currency icon in its color and then switches back to white using NGUI
            // color codes, so the rest of the title stays white.
            var colored = string.Format("{0}{1}{2}", curColorString, curIcon, whiteNGString);
            
            var popup = TutorialInfoPopup.Open();
            popup.Init(Zenmetor.Localization.Strings.GetStringFormat("NOT ENOUGH {0}",  colored),
                       Zenmetor.Localization.Strings.GetStringFormat("You need {0} more.\nDo you want to use a {1} to get more {0}.", colored, Zenmetor.Localization.Strings.GetString(shopItem.nameId)),
                       Zenmetor.Localization.Strings.GetString("YES"), Zenmetor.Localization.Strings.GetString("NO"),
                       UIMainButton.Style.Positive, UIMainButton.Style.Normal, Tutorial.Speakers.Kim,
                       () => { shopItem.Give(); },
                       () => { /* Do nothing */ });
        }
    }
    
    public void ShowAssetBundlesFailDialog()
    {
        ShowInfoPopup(Zenmetor.Localization.Strings.GetString("Unable to connect to the server. 3G, Edge or Wi-Fi internet connection is required."));
    }
    
    public void ShowIAPFailedPopup()
    {
        ShowInfoPopup(Zenmetor.Localization.Strings.GetString("Your purchase failed. Please try again later."));
    }
    
    public void ShowIAPCanceledPopup()
    {
        ShowInfoPopup(Zenmetor.Localization.Strings.GetString("Your purchase cancelled."));
    }
    
    public void ShowIAPNoNetworkPopup()
    {
        ShowInfoPopup(Zenmetor.Localization.Strings.GetString("Unable to connect to store. Please check your connection and try again."));
    }

    public void ShowIAPBoughtPopup(IAPShopItem iap)
    {
        var msg = string.Format(Zenmetor.Localization.Strings.GetString("You successfully purchased the following product: {0}."), iap.GetPurchaseResultString());

        // Hard currency purchases get the currency reward popup. Everything else falls back to the
        // plain info popup with the same message.
        if (iap.currency.Equals("hard"))
        {
            var popup = CurrencyRewardPopup.Open();
            popup.Init(Zenmetor.Localization.Strings.GetString("Info"), msg);
            popup.SetButtonText(Zenmetor.Localization.Strings.GetString("Ok"), 34);
        }
        else
        {
            ShowInfoPopup(msg);
        }
    }

    public void ShowPausePopup()
    {
        PausePopup.Open();
    }

    public void ShowMGMCodePopup()
    {
        MGMCodePopup.Open();
    }

    public void ShowCheatsPopup()
    {
        CheatsPopup.Open();
    }

    public void ShowTimeErrorPopup()
    {
        var popup = InfoPopup.Open();
        popup.Init(Zenmetor.Localization.Strings.GetString("Time Error"), Zenmetor.Localization.Strings.GetString("Time error text"));
        popup.AddButton(Zenmetor.Localization.Strings.GetString("Ok"));
    }
}
