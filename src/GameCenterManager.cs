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

	// The best score that waits for the player to sign in.
	private int _pendingScore = -1;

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
		if (isAuthenticated)
		{
			SendAchievements();
		}
	}

	/// <summary>
	/// Sends what waited for the sign-in; nothing while signed out.
	/// </summary>
	public void SendAchievements()
	{
		if (!isAuthenticated || _pendingScore < 0)
			return;
		PlayGameServices.SubmitScore(LeaderboardId, _pendingScore);
		_pendingScore = -1;
	}

	/// <summary>
	/// Submits a score; while signed out the best one is kept until the player signs in.
	/// </summary>
	public void SendLeaderboardScore(int score)
	{
		_pendingScore = Mathf.Max(_pendingScore, score);
		SendAchievements();
	}

	public void ShowAchievements()
	{
		PlayGameServicesHelper.ShowAchievements();
	}
}
