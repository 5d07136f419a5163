using System;
using UnityEngine;

/// <summary>
/// The first-launch tutorial. Its state name is kept in the player's stats; the tutorial runs until
/// that state is FinalStateName. The scripted steps of the tutorial are not part of this code, so a
/// new profile moves straight to the final state.
/// </summary>
public class Tutorial : MonoBehaviour
{
	public enum Speakers
	{
		Kim,
		Maddox,
	}

	public enum Step
	{
		Completed,
	}

	public const string FinalStateName = "Completed";

	/// <summary>Called once the tutorial finishes.</summary>
	public static Action OnFinsh;
	/// <summary>Tutorial steps may hold the player's fire; outside them shooting is free.</summary>
	public static bool playerCanShoot = true;
	/// <summary>Whether the last point-shooting kill gets the bullet camera.</summary>
	public static bool pointShootingBulletCameraEnabled = true;

	private static Tutorial _instance;

	public string state { get; private set; }

	public static bool IsRunning()
	{
		return _instance != null && _instance.state != FinalStateName;
	}

	void Awake()
	{
		_instance = this;
		state = string.Empty;
	}

	void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
	}

	/// <summary>
	/// Takes up the state saved in the profile.
	/// </summary>
	public void Init()
	{
		SetState(Singleton.playerInfo.stats.tutorialState);
	}

	public void SetState(string newState)
	{
		state = newState ?? string.Empty;
		if (state != FinalStateName)
		{
			// No step of the tutorial exists here to resume, so it ends at once.
			Finish();
		}
	}

	public void Finish()
	{
		bool wasRunning = state != FinalStateName;
		state = FinalStateName;
		Singleton.playerInfo.stats.tutorialState = FinalStateName;
		playerCanShoot = true;
		if (wasRunning)
		{
			GameAnalytics.LogTutorialStepCompleted(Step.Completed);
			if (OnFinsh != null)
				OnFinsh();
		}
	}
}
