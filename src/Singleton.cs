/*
 * Keeps one persistent game object that owns the game's global service components and exposes each
 * through a static property. Every property goes through inst, which builds everything on demand
 * in two stages. CreatePart1 makes the object and the core services such as time, loader, events,
 * settings and data. CreatePart2 adds player data, shop, tutorials, the object cache and the UI
 * root, then logs analytics and starts a sign-in and cloud-load coroutine. Exists needs the
 * instance and both stage flags, which OnDestroy clears. The class also runs an
 * asset-unload-plus-GC coroutine with a callback and handles the in-game purchase confirmation
 * dialog.
 */
using Zenmetor.Localization;
using Zenmetor.Plugins.ASocial;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenmetor.SoundManager;

public class Singleton : MonoBehaviour
{
	/// <summary>
	/// Assigned in CreatePart1 right after the component is added.
	/// </summary>
	private static Singleton instance = null;

	public delegate void GCCompletedDelegate();

	private TimeControl _time;
	private GameObjectsCache _gameObjectsCache;
	private NUI _nui;
	private Loader _loader;
	private AppGame _game;
	private Settings _settings;
	private CloudStorageManager _cloudStorage;
	private QualitySetter _quality;
	private Const _const;
	private Visual _visual;
	private PlayerInfo _playerInfo;
	private ShopData _shopData;
	private Data _data;
	private Statistics _statistics;
	private Events _events;
	private Tutorial _tutorial;
	private SideTutorial _sideTutorial;

	private FpsCounter _fpsCounter;
	private PerformanceMeter _perfMeter;
	private LoadingTipsManager _loadingTips;
	private DLCHandler _dlcHandler;
	private CVAManager _cvaManager;
    private GameCenterManager _gameCenter;	

	/// <summary>
	/// Set when the component is destroyed and not cleared anywhere in this class.
	/// </summary>
	public static bool WasDestroyed = false;

	/// <summary>
	/// Separate stage flags let each stage run once; CreatePart2 relies on the object and _data
	/// built by CreatePart1.
	/// </summary>
	private static bool _part1Created = false;
	private static bool _part2Created = false;
    
	
	/// <summary>
	/// Counters reset by PreLoad and reported in the FPS debug text it registers.
	/// </summary>
	private int exceptions, errors, warnings;
	private static OnScreenLog log;

    
    public static bool Exists()
	{
		// True only after both creation stages have run and the object is alive.
		return instance != null && _part1Created && _part2Created;
	}
	
	private void Awake()
	{
		// In CreatePart1, AddComponent runs Awake before instance is assigned, so the first
		// component sees null and survives; a later Singleton component removes itself.
		if (instance != null)
		{
			Destroy(this);
		}
		
		DontDestroyOnLoad(this);
	}

	private static void Create()
	{
        // Returns only when fully built; otherwise each stage checks its own flag, so a half-built
        // state is completed rather than duplicated.
        if (instance && _part2Created)
		{
			Debug.LogWarning("singleton already created");
			return;
		}
        		
		CreatePart1();
		CreatePart2();
	}

	/// <summary>
	/// Cleared at the end of the sign-in coroutine; the early exit for no network leaves it set.
	/// </summary>
	private bool CloudNotReady = true;

    /// <summary>
    /// On first launch, signs in and loads the cloud save where the build and device allow, then
    /// reloads local data. On later launches, it only retries a silent login. Waits poll every 0.1
    /// s.
    /// </summary>
    private IEnumerator PresentSignInAndLoadCloudSave()
	{
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // Without a network connection no sign-in is attempted.
            yield break;
        }
        
		// Pop up a sign in panel if this is the first time the user is launching the game.
		// Else attept to silently load the cloud save. If it fails, no worries; move on to
		// load the local save instead.
		if (AJavaTools.Util.IsFirstLaunch())
		{
			// Cloud sign-in on first launch applies only to Google or TStore builds on devices
			// that support Play Services.
			if ((AJavaTools.Properties.IsBuildGoogle() || 
                AJavaTools.Properties.IsBuildTStore()) &&
				PlayGameServices.IsPlayServicesSupportedOnDevice())
			{
				// Waiting for google plugin to initialize
				if (PlayGameServices.IsSignedIn)
				{
					gameCenter.Login();

					while (gameCenter.IsLoggingIn)
					{
						// WaitForSeconds follows Time.timeScale, so these polls stretch while the
						// game is paused at its 0.001 scale.
						yield return new WaitForSeconds(0.1f);
					}
					
					if (gameCenter.isAuthenticated)
					{
						// The load runs as its own coroutine with a 5 s argument; this loop only
						// polls its busy flag.
						StartCoroutine(cloudStorage.LoadFromCloud(5f));
						while (cloudStorage.IsLoadingFromCloud)
						{
							Debug.Log("KRT Waiting for cloud loading to be complete...");
							yield return new WaitForSeconds(0.1f);
						}
						Debug.Log("KRT Cloud loading is complete.");
					
						// After the cloud load finishes, player, data, shop and tutorial state are
						// rebuilt from the save.
						ReloadLocalSaveFile();
					}
					else
					{
						Debug.Log("KRT User skipped signing in. No cloud save loaded!");
					}
				}
				else
				{
					Debug.Log("KRT User skipped signing in. No cloud save loaded!");
				}
			}
			else if (AJavaTools.Properties.IsBuildAmazon())
			{
				// Amazon builds skip sign-in and just reload the local save on first launch.
				ReloadLocalSaveFile();
			}
		} 
		else 
		{
			// Attempt silent sign in again only if the player has not explicitly signed out from within the game
			if (AJavaTools.Properties.IsBuildGoogle() || 
                AJavaTools.Properties.IsBuildTStore())
			{
				if (PlayGameServices.IsPlayServicesSupportedOnDevice())
				{
					// Silent login runs only when not already authenticated and the MaintainSignIn
					// setting is on.
					if (!gameCenter.isAuthenticated && settings.MaintainSignIn)
					{
						// Waiting for google plugin to initialize
						gameCenter.Login();
						
						while (gameCenter.IsLoggingIn)
						{
							yield return new WaitForSeconds(0.1f);
						}
					}
				}
			}
		}
		
		CloudNotReady = false;
	}

	private void ReloadLocalSaveFile()
	{
		// Player save loads first because the later steps read from it, including the tutorial
		// state taken from playerInfo.stats.
		playerInfo.ReloadSave();
		data.Reload_Android();
		playerInfo.missions.Refresh();
		shopData.ReloadConfig();
		data.RefreshUpgrades(null);
		tutorial.SetState(playerInfo.stats.tutorialState);
	}
	
	private void OnDestroy()
	{
		// Clearing the flags makes Exists false, so the next static access rebuilds the whole
		// object.
		_part1Created = false;
		_part2Created = false;
		WasDestroyed = true;
	}
	
	public static void MakeSureItExists()
	{
		if (!Exists())
		{
            Create();
		}
	}

	public static Singleton inst
	{
		get
		{
			// Every static accessor passes through here, so the first access to any service can
			// build everything.
			MakeSureItExists();
			return instance;
		}
	}

	public static TimeControl timeControl
	{
		get { return inst._time; }
	}

	public static Loader loader
	{
		get { return inst._loader; }
	}

	public static AppGame game
	{
		get { return inst._game; }
	}

	public static Settings settings
	{
		get { return inst._settings; }
	}

	public static CloudStorageManager cloudStorage
	{
		get { return inst._cloudStorage; }
	}

	public static QualitySetter quality
	{
		get { return inst._quality; }
	}

	public static NUI nui
	{
		get
		{
			return inst._nui;
		}
	}

	public static GameObjectsCache cache
	{
		get
		{
			return inst._gameObjectsCache;
		}
	}
	
	public static Visual visual
	{
		get { return inst._visual; }
	}

	public static PlayerInfo playerInfo
	{
		get
		{
			return inst._playerInfo;
		}
	}

	public static ShopData shopData
	{
		get
		{
			return inst._shopData;
		}
	}
	
	public static Data data
	{
		get
		{
			return inst._data;
		}
	}

	public static Statistics statistics
	{
		get
		{
			return inst._statistics;
		}
	}

	public static Tutorial tutorial
	{
		get { return inst._tutorial; }
	}

	public static Events events
	{
		get { return inst._events; }
	}

	public static FpsCounter fpsCounter
	{
		get { return inst._fpsCounter; }
	}

	public static LoadingTipsManager loadingTips
	{
		get { return inst._loadingTips; }
	}

	public static DLCHandler dlc
	{
		get { return inst._dlcHandler; }
	}

	public static CVAManager cva
	{
		get { return inst._cvaManager; }
	}
    
    public static GameCenterManager gameCenter
    {
        get { return inst._gameCenter; }
    }
	
	public static void GC()
	{
		inst.StartGC(null);
	}
	
	public static void GC(GCCompletedDelegate onGCCompleted)
	{
		inst.StartGC(onGCCompleted);
	}

	private void StartGC(GCCompletedDelegate onGCCompleted)
	{
		StartCoroutine(ProcessGarbageCollection(onGCCompleted));
	}

	/// <summary>
	/// Waits for Resources.UnloadUnusedAssets to finish, then forces a managed collection and waits
	/// for finalizers before calling the optional callback.
	/// </summary>
	IEnumerator ProcessGarbageCollection(GCCompletedDelegate onGCCompleted)
	{
		AsyncOperation async = Resources.UnloadUnusedAssets();
		yield return async;
		System.GC.Collect();
		System.GC.WaitForPendingFinalizers();

		if (onGCCompleted != null)
			onGCCompleted();
	}
	
	public static void InitAssetMapping()
	{
		// Runs the Locale setter with its current value, then resets the current font.
		Strings.Locale = Strings.Locale;
        FontSetter.ResetCurrentFont();
	}

	public static void CreatePart1()
	{
		if (_part1Created)
		{
			return;
		}
		
		// Set before any component is added, so a nested call during construction returns at once
		// instead of building a second object.
		_part1Created = true;
		
		GameObject go = new GameObject(typeof (Singleton).Name);
		go.name = "$Singleton"; // to make it sort first in editor
		// AddComponent runs the new component's Awake here, before instance is assigned.
		instance = go.AddComponent<Singleton>();

        if(SoundManager.Instance == null)
        {
            global::Zenmetor.SoundManager.SoundManager.Init();
        }

		Strings.Locale = Strings.Locale;

		ServerTime.Init(true);
		DailyBonus.Init();

		// Events is created first because AppGame, PerformanceMeter, Statistics and Data receive
		// it in Init; Loader comes before QualitySetter for the same reason.
		instance._time = go.AddComponent<TimeControl>();
		instance._loader = go.AddComponent<Loader>();
		instance._events = go.AddComponent<Events>();
		instance._game = go.AddComponent<AppGame>();
		instance._game.Init(instance._events);
		instance._settings = go.AddComponent<Settings>();
		instance._cloudStorage = go.AddComponent<CloudStorageManager>();
		instance._quality = go.AddComponent<QualitySetter>();
		instance._quality.Init(instance._loader);
		instance._const = go.AddComponent<Const>();
		instance._visual = go.AddComponent<Visual>();
		instance._perfMeter = go.AddComponent<PerformanceMeter>();
		instance._perfMeter.Init(instance._events);
		instance._statistics = go.AddComponent<Statistics>();
		instance._statistics.Init(instance._events);
		instance._data = go.AddComponent<Data>();
		instance._data.Init(instance._events);
        instance._gameCenter = go.AddComponent<GameCenterManager>();
	}

    public static void CreatePart2()
	{
		if (_part2Created)
		{
			return;
		}
		
		_part2Created = true;
		
		// Reuses the object from CreatePart1 and throws if that stage never ran.
		GameObject go = instance.gameObject;

		instance._loadingTips = go.AddComponent<LoadingTipsManager>();
		instance._dlcHandler = go.AddComponent<DLCHandler>();

		instance._cvaManager = go.AddComponent<CVAManager>();

		instance._playerInfo = go.AddComponent<PlayerInfo>();
		instance._playerInfo.statistics.SaveStartGameTime();
		instance._shopData = go.AddComponent<ShopData>();
		// Data.PostInit runs only after PlayerInfo and ShopData have been added.
		instance._data.PostInit();
		instance._tutorial = go.AddComponent<Tutorial>();
		instance._tutorial.Init();
		instance._sideTutorial = go.AddComponent<SideTutorial>();
		instance._sideTutorial.Init();

		GameObject goCache = new GameObject("GameObjectsCache");
		goCache.transform.parent = go.transform;
		instance._gameObjectsCache = goCache.AddComponent<GameObjectsCache>();
        
		// The UI root prefab is loaded from Resources, parented under this object and moved 1000
		// units up.
		GameObject uiroot = (GameObject) Instantiate(Resources.Load("UIRoot"));
		uiroot.transform.parent = go.transform;
		uiroot.transform.localPosition = new Vector3(0, 1000, 0);
        Util.RemoveClonePostfix(uiroot);
        
        // NUI comes from the prefab rather than being added.
        instance._nui = uiroot.GetComponent<NUI>();
		
		instance._fpsCounter = uiroot.AddComponent<FpsCounter>();

		instance._fpsCounter.updateInterval = 0.5f;
		instance._fpsCounter.debugInfoOffsetX = 50f;
		instance._fpsCounter.debugInfoOffsetY = 60f;

		FontSetter.ResetCurrentFont();
        // The jailbreak and root checks are combined into one flag for the app-start log.
        bool j = Integrity.IsJailbroken();
		j |= AJavaTools.DeviceInfo.IsDeviceRooted();
		GameAnalytics.LogAppStart(j);
		GameAnalytics.LogSessionStart();
		// The sign-in coroutine starts last, after all services exist.
		instance.StartCoroutine(instance.PresentSignInAndLoadCloudSave());
	}

	/// <summary>
	/// Each call zeroes the counters and adds another debug-info delegate to the FPS counter.
	/// </summary>
	public void PreLoad()
	{
		exceptions = errors = warnings = 0;
		_fpsCounter.debugInfo += () =>
		{
			// Returns "all ok" when all counters are zero, otherwise, for example, "exceptions: 0,
			// errors: 2, warnings: 1".
			return exceptions + errors + warnings == 0 ? "all ok" : string.Format("exceptions: {0}, errors: {1}, warnings: {2}", exceptions, errors, warnings);
		};
	}

	public void InGamePurchaseConfirmation(string SKU)
	{
		IAPShopItem sku = shopData.GetIAPShopItemByProductId(SKU);

		// Passes this object's name and "InGamePurchaseResults", which matches the handler below,
		// along with the localized confirmation text filled with amount and price.
		AJavaTools.UI.ShowAlert(name, "InGamePurchaseResults", String.Empty,
			String.Format(Strings.GetString("PURCHASE_CONFIRM"), sku.amount, sku.GetPriceAsString()),
			Strings.GetString("OK"), Strings.GetString("Cancel"), String.Empty);
	}

	public void InGamePurchaseResults(string info)
	{
		// Convert.ToInt32 throws on non-numeric text. A value of -1 buys the current SKU, -2 does
		// nothing, and any other value is ignored.
		int choice = Convert.ToInt32(info);

		if (choice == -1) //OK
		{
			AAds.PlayHaven.PurchaseCurrentSKU();
		}
		else if (choice == -2) //Cancel
		{
			// DO Nothing
		}
	}
}
