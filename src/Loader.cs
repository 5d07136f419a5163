using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Switches scenes. A load fades the screen out (if asked), shows the loading window, pauses
/// time, clears the caches, loads the level, runs the given actions, and then opens the first
/// screen of the new scene: the home screen in "Home", the HUD in a mission scene. The Singleton
/// and App survive the switch. Added while the Singleton is built: it reads no Singleton accessor
/// in Awake.
/// </summary>
public class Loader : MonoBehaviour
{
	public enum LoaderState
	{
		Ready,
		FadingOut,
		Loading,
	}

	public const string HomeLevelName = "Home";

	/// <summary>
	/// Raised with the level's name once it is loaded and set up.
	/// </summary>
	public event Action<string> onLevelLoaded = delegate { };

	/// <summary>
	/// The level being loaded; null when no load runs.
	/// </summary>
	public string levelToLoad { get; set; }

	private LoaderState _state = LoaderState.Ready;
	private LoadingWindow _loadingWindow;
	private FaderWindow _fader;

	/// <summary>
	/// Mission scenes are every scene but the boot scene (index 0) and "Home"; before any scene is
	/// loaded there is none. Reads only the loaded level, so it can be asked at any time, even
	/// before the Singleton exists.
	/// </summary>
	public static bool IsGameScene()
	{
		string level = Application.loadedLevelName;
		return !string.IsNullOrEmpty(level) && Application.loadedLevel != 0 && level != HomeLevelName;
	}

	public bool IsLoading()
	{
		return _state != LoaderState.Ready;
	}

	public bool IsLoadingOrFading()
	{
		return IsLoading() || Singleton.nui.IsFading();
	}

	/// <summary>
	/// For a scene opened directly (no load ran): AutoLoader walks through the states itself.
	/// </summary>
	public void SetStateForSimulation(LoaderState state)
	{
		_state = state;
		if (state == LoaderState.Ready)
		{
			levelToLoad = null;
		}
	}

	public void LoadLevel(string levelName)
	{
		LoadLevel(levelName, null, false);
	}

	/// <summary>
	/// Starts a load; actions run once the new level is in place. A load asked for while another
	/// runs is ignored.
	/// </summary>
	public void LoadLevel(string levelName, Action[] actions, bool withFade)
	{
		if (IsLoading())
		{
			return;
		}
		levelToLoad = levelName;
		StartCoroutine(Load(levelName, actions, withFade));
	}

	private IEnumerator Load(string levelName, Action[] actions, bool withFade)
	{
		if (withFade)
		{
			_state = LoaderState.FadingOut;
			// The fader fades the screen to black as it opens and stays until the load is done.
			_fader = Singleton.nui.fader;
			while (Singleton.nui.IsFading())
			{
				yield return null;
			}
		}

		_state = LoaderState.Loading;
		PreLoad();
		// One frame with the loading window up before the scene goes.
		yield return null;

		Application.LoadLevel(levelName);
		// The new scene's objects get their Start (and the mission its Init) on this frame.
		yield return null;

		bool collected = false;
		Singleton.GC(() => collected = true);
		while (!collected)
		{
			yield return null;
		}

		if (actions != null)
		{
			foreach (var action in actions)
			{
				action();
			}
		}

		PostLoad();
		_state = LoaderState.Ready;
		levelToLoad = null;

		if (_fader != null)
		{
			_fader.Close();
			_fader = null;
		}
	}

	/// <summary>
	/// Before the level goes: the open windows close, the loading window opens with a tip, time
	/// stops, and the caches are emptied if the quality level asks for it.
	/// </summary>
	public void PreLoad()
	{
		_state = LoaderState.Loading;
		TimeControl.Pause(true, TimeControl.PauseTypes.Loading);
		Singleton.inst.PreLoad();

		// Windows live on the Singleton and would outlast the scene: all but the fader close.
		Singleton.nui.CloseCurrentScreen();
		foreach (var window in Singleton.nui.windowManager.activeWindows.ToArray())
		{
			if (!(window is FaderWindow))
				window.Close();
		}
		if (_loadingWindow == null)
		{
			_loadingWindow = Singleton.nui.OpenLoadingWindow();
			GameObject tip = Util.FindChild(_loadingWindow, "TipLabel");
			if (tip != null)
			{
				tip.GetComponent<UILabel>().text = Singleton.loadingTips.GetNextTip();
			}
		}

		if (Singleton.quality.ClearUICacheOnLoading)
		{
			Singleton.cache.PerStringCache.Clear();
			Singleton.cache.PerPrefabCache.Clear();
			Singleton.cache.PerResourceCache.Clear();
		}
	}

	/// <summary>
	/// Once the level is in place: time runs again, the loading window closes, listeners hear of
	/// the new level, and its first screen opens.
	/// </summary>
	public void PostLoad()
	{
		string levelName = levelToLoad ?? Application.loadedLevelName;
		TimeControl.Pause(false, TimeControl.PauseTypes.Loading);

		if (_loadingWindow != null)
		{
			_loadingWindow.Close();
			_loadingWindow = null;
		}

		onLevelLoaded(levelName);

		if (IsGameScene())
		{
			Singleton.nui.OpenHudScreen();
		}
		else if (Application.loadedLevelName == HomeLevelName)
		{
			Singleton.nui.OpenHomeScreen();
		}
	}
}
