using System;
using UnityEngine;
using Zenmetor.Plugins.ASocial;

/// <summary>
/// The player's game-services account: sign-in, leaderboard and achievements. On Amazon builds
/// the account is the Amazon one. Added while the Singleton is built, so Awake reads no Singleton
/// accessor.
/// </summary>
public class GameCenterManager : MonoBehaviour
{
	public const string LeaderboardId = "daily_total_score";

	public bool IsLoggingIn { get; private set; }

	public bool isAuthenticated
	{
		get { return AJavaTools.Properties.IsBuildAmazon() ? Amazon.IsSignedIn() : PlayGameServicesHelper.isSignedIn; }
	}

	void Awake()
	{
		PlayGameServices.onConnectedToPGSHandler += OnSignInFinished;
		PlayGameServices.onConnectionToPGSFailed += OnSignInFinished;
	}

	void OnDestroy()
	{
		PlayGameServices.onConnectedToPGSHandler -= OnSignInFinished;
		PlayGameServices.onConnectionToPGSFailed -= OnSignInFinished;
	}

	/// <summary>
	/// Starts a sign-in; IsLoggingIn stays true until the service answers.
	/// </summary>
	public void Login()
	{
		if (isAuthenticated || IsLoggingIn || !PlayGameServicesHelper.isPGSSupported)
			return;
		IsLoggingIn = true;
		PlayGameServices.SignIn();
	}

	private void OnSignInFinished(object sender, EventArgs args)
	{
		IsLoggingIn = false;
	}

	// No code of the game unlocks an achievement, so there is nothing kept here to send.
	public void SendAchievements()
	{
	}

	// Nothing is sent while signed out; Home sends the total again each time it opens.
	public void SendLeaderboardScore(int score)
	{
		if (isAuthenticated)
			PlayGameServices.SubmitScore(LeaderboardId, score);
	}

	public void ShowAchievements()
	{
		PlayGameServicesHelper.ShowAchievements();
	}
}
