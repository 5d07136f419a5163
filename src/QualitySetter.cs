/*
 * Chooses a Unity quality level for the device and turns it into feature switches and shader LOD
 * limits that other code reads. Awake caps the frame rate at 60 and maps the Android device class
 * to a quality level name. It then runs UpdateQualitySetup, which tests the active level's name
 * against lists to set each flag. That method also picks separate shader LOD values for gameplay
 * scenes and for all other scenes. Init subscribes to the loader so the right value is reapplied
 * after each level load, because which one applies depends on the scene that is active.
 */
using UnityEngine;
using System;
using System.Linq;
using Zenmetor;

public class QualitySetter : MonoBehaviourExt 
{
	/// <summary>
	/// Static switches shared by every instance; nothing in this class sets them.
	/// </summary>
	public static bool PlayHavenEnabled = true;
	public static bool BurstlyEnabled = true;
	public static bool TapjoyVideoEnabled = true;
	public static bool FacebookEnabled = true;
	public bool PostEffects { get; set; }
	public bool VREffect { get; set; }
	public bool EyeCandyOnScene { get; set; }
	public bool DecalsOnScene { get; set; }
	public bool HitEffectsOnScene { get; set; }
	public bool ShellEffectsOnScene { get; set; }
	public bool ComplexShadows { get; set; }
	public bool HitSoundsOnScene { get; set; }
	public bool PrecacheSoundEffects { get; set; }
	public bool MuzzleFireLightEnabled { get; set; }
	public bool MuzzleFireFlaresEnabled { get; set; }
	public bool ElectroShockLightEnabled { get; set; }
	public bool ProjectedTexturesEnabled { get; set; }
	public bool BlastWaveEnabled { get; set; }
	public bool DepthShadows { get; set; }
	public bool SoftDepthShadows { get; set; }
	public bool AdvancedUIAnimations { get; set; }
	public bool ClearUICacheOnLoading { get; set; }
	public bool simplifiedHudUI { get; set; }
	public bool smokeInMainMenu { get; set; }
	/// <summary>
	/// Set to 30 on every UpdateQualitySetup call, whatever the quality level.
	/// </summary>
	public float DecalLayerCullDistance { get ; private set ; }
	public float EyeCandyLayerCullDistance { get ; private set ; }
	public bool isTablet { get; private set;}
	public bool canSetMaxAntiAliasingOnMenu { get; private set; }
	public bool canCreateTutorialDarkEffect { get; private set; }

	/// <summary>
	/// Starting values only; UpdateQualitySetup overwrites both on every call, and UpdateShaderLOD
	/// chooses between them.
	/// </summary>
	private int _shaderLODGame = 600;
	private int _shaderLODHome = 600;

	private void Awake()
	{
		LogTo("Other.Quality");

		Application.targetFrameRate = 60;
		
		SetupQualitySettings();
		// Order matters: the quality level must be set before the flags are derived, since every
		// flag reads the active level's name.
		UpdateQualitySetup();
	}

	public void Init(Loader loader)
	{
		// Each call adds another subscription, and none is removed here.
		loader.onLevelLoaded += OnLevelLoaded;
	}

	void OnLevelLoaded(string l)
	{
		UpdateShaderLOD();
	}

	void UpdateShaderLOD()
	{
		// Gameplay scenes get _shaderLODGame and all others get _shaderLODHome; on the medium tier
		// that is 400 in game and 600 elsewhere.
		Shader.globalMaximumLOD = Loader.IsGameScene() ? _shaderLODGame : _shaderLODHome;
	}

	void SetupQualitySettings()
	{
		SetupQualitySettingsAndroid();
	}

	private bool ContainsQuality( params string[] list)
	{
		// The match is an exact, case-sensitive comparison with the active level's name, and an
		// empty list gives false.
		string q = QualitySettings.names[QualitySettings.GetQualityLevel()];
		foreach(var s in list)
			if (s == q)
				return true;
		return false;
	}
	
	/// <summary>
	/// True when the active level is not listed, so a feature stays on for any level not in the
	/// list, including unknown names.
	/// </summary>
	private bool OffForQualities(params string[] list)
	{
		return !ContainsQuality(list);
	}
	
	private bool OnForQualities(params string[] list)
	{
		return ContainsQuality(list);
	}
	
	/// <summary>
	/// Public so it can be rerun after the quality level changes; it recomputes every flag from
	/// scratch and ends by reapplying the shader LOD.
	/// </summary>
	public void UpdateQualitySetup()
	{
		PostEffects = OnForQualities("iPhone4S", "iPad2", "iPad3", "iPad4", "iPhone5", "AndroidHigh", "PC&Mac", "AndroidHigh_NoVr");
		// VR effect follows post effects, except on "AndroidHigh_NoVr".
		VREffect = PostEffects && OffForQualities("AndroidHigh_NoVr");
		EyeCandyOnScene = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		DecalsOnScene = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		HitEffectsOnScene = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		ShellEffectsOnScene = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		ComplexShadows = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		HitSoundsOnScene = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		
		AdvancedUIAnimations = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		
		PrecacheSoundEffects = OffForQualities("iPod4");
		
		ElectroShockLightEnabled = OffForQualities("iPod4", "iPhone4", "AndroidLow", "iPad2", "iPhone4S", "AndroidMedium");
		
		MuzzleFireLightEnabled = OffForQualities("iPod4", "AndroidLow", "iPhone4");
		MuzzleFireFlaresEnabled = OffForQualities("iPod4", "AndroidLow", "iPhone4");
		ProjectedTexturesEnabled = OffForQualities("iPod4", "AndroidLow", "iPhone4", "iPad2", "iPad3");
		
		BlastWaveEnabled = OffForQualities("iPod4", "AndroidLow", "iPhone4"); 
		
		DepthShadows = OnForQualities("iPhone4S", "iPad2", "iPad3", "iPad4", "iPhone5", "AndroidHigh", "PC&Mac");
		// For graphics devices with this name prefix, the second list leaves out the high Android
		// tier, so that tier loses depth shadows; the other tiers keep their first result.
		if (SystemInfo.graphicsDeviceName.StartsWith("NVIDIA Tegra"))
			DepthShadows = OnForQualities("iPhone4S", "iPad2", "iPad3", "iPad4", "iPhone5", "PC&Mac");
			
		SoftDepthShadows = OnForQualities("iPad3", "iPad4", "iPhone5", "AndroidHigh", "PC&Mac");
		ClearUICacheOnLoading = true;
		
		simplifiedHudUI = OnForQualities("iPod4", "iPhone4", "AndroidLow"); 
		smokeInMainMenu = OffForQualities("iPod4", "iPhone4", "AndroidLow");
		
		canSetMaxAntiAliasingOnMenu = OnForQualities("iPad2", "iPad4", "iPhone4S", "iPhone5", "PC&Mac");


		// The global physics step is the same on every tier: 0.025 s, which gives 40 fixed updates
		// per second.
		TimeControl.PhysicsFixedTimestep = 0.025f;
		
		DecalLayerCullDistance = 30.0f;
		EyeCandyLayerCullDistance = 30.0f;

		canCreateTutorialDarkEffect = true;

		// Any level name not matched here falls to default, which keeps both LOD values at 600.
		switch (QualitySettings.names[QualitySettings.GetQualityLevel()])
		{
			case "iPod4":
			case "iPad":
				_shaderLODGame = 200;
				_shaderLODHome = 200;
				break;
			case "iPhone4":
			case "AndroidLow":
				_shaderLODGame = 200;
				_shaderLODHome = 200;
				canCreateTutorialDarkEffect = false;
				break;			
			case "iPad2":
			case "iPhone4S":
			case "AndroidMedium":
				_shaderLODGame = 400;
				_shaderLODHome = 600;
			  	break;
			case "iPad3":
				_shaderLODGame = 500;
				_shaderLODHome = 600;
				break;
			case "iPhone5":
			case "AndroidHigh":
			case "AndroidHigh_NoVr":
			case "PC&Mac":
				_shaderLODGame = 500;
				_shaderLODHome = 600;
				break;
			case "iPad4":
				_shaderLODGame = 600;
				_shaderLODHome = 600;
				break;
			default:
				_shaderLODGame = 600;
				_shaderLODHome = 600;
				break;
		}

		// Device-model override, placed after the switch so it takes precedence over the tier
		// values.
		if (SystemInfo.deviceModel.Contains("SGH-I337"))
		{
			_shaderLODGame = 500;
			_shaderLODHome = 500;
		}

		// Applied now as well as on level load, so the current scene also gets the new limit.
		UpdateShaderLOD();
	}
	
	private void SetupQualitySettingsEditor()
	{
		SetQualitySettingByName("PC&Mac");
		
		isTablet = false;
		canSetMaxAntiAliasingOnMenu = true;
	}
	
	private void SetupQualitySettingsAndroid()
	{
		// Every device class ends on one named level, with unknown classes sent through default to
		// the lowest.
		switch(AndroidQualitySettings.Quality)
		{
			case AndroidQuality.GalaxyNote: SetQualitySettingByName("AndroidLow"); break;
			case AndroidQuality.GalaxyS: SetQualitySettingByName("AndroidLow"); break;
			case AndroidQuality.MotoRazrMaxx: SetQualitySettingByName("AndroidMedium"); break;
			case AndroidQuality.NexusOne: SetQualitySettingByName("AndroidHigh_NoVr"); break;
			case AndroidQuality.NexusS: SetQualitySettingByName("AndroidHigh"); break;
			case AndroidQuality.NexusSII: SetQualitySettingByName("AndroidHigh"); break;
			default: SetQualitySettingByName("AndroidLow"); break;
		}
		
		isTablet = false;
		canSetMaxAntiAliasingOnMenu = false;
	}
	
	/// <summary>
	/// Linear search of the configured names; if nothing matches, i ends at Length and is reset to
	/// 0, so an unknown name selects the first level.
	/// </summary>
	private void SetQualitySettingByName(string qualitySettingName)
	{
		int i = 0;
		for (; i < QualitySettings.names.Length; i++)
		{
			if (QualitySettings.names[i].Equals(qualitySettingName))
			{
				break;
			}
		}
		
		if (i >= QualitySettings.names.Length)
			i = 0;
		
		QualitySettings.SetQualityLevel(i);
	}
}
