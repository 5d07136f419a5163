using Zenmetor;

/// <summary>
/// The player's Facebook account: a one-time reward for the first login and level-up posts.
/// </summary>
public static class FacebookManager
{
	public const int FirstLoginReward = 10;

	public static bool WasLoggedIn()
	{
		return Singleton.playerInfo.stats.facebookLoggedInOnce;
	}

	/// <summary>
	/// Credits the first-login reward and returns its amount; the caller shows it and marks the
	/// login as rewarded.
	/// </summary>
	public static int GetRewardAmountForFirstLogin()
	{
		Singleton.playerInfo.stats.EarnMoney("hard", FirstLoginReward, "Facebook", "FirstLogin", "CREDIT_IN_GAME_AWARD");
		return FirstLoginReward;
	}

	/// <summary>
	/// Posts the level-up message; a logged-out player is asked to log in first and nothing is
	/// posted. True when the post was made.
	/// </summary>
	public static bool PostLevelUpMessageToWall(int level)
	{
		if (!Facebook.IsLoggedIn())
		{
			Facebook.Login();
			return false;
		}
		return Facebook.PostToWall(Zenmetor.Localization.Strings.GetStringFormat("I reached level {0}!", level));
	}
}
