using Zenmetor.Plugins.ASocial;

/// <summary>
/// Google Play game services as the home screen sees them: whether they can be used on this build
/// and device, whether the player is signed in, and the service's own screens.
/// </summary>
public static class PlayGameServicesHelper
{
	/// <summary>
	/// Amazon builds never use the Google services.
	/// </summary>
	public static bool isPGSSupported
	{
		get { return !AJavaTools.Properties.IsBuildAmazon() && PlayGameServices.IsPlayServicesSupportedOnDevice(); }
	}

	public static bool isSignedIn
	{
		get { return isPGSSupported && PlayGameServices.IsSignedIn; }
	}

	/// <summary>
	/// A signed-out player is asked to sign in instead.
	/// </summary>
	public static void ShowAchievements()
	{
		if (!isSignedIn)
		{
			Singleton.gameCenter.Login();
			return;
		}
		PlayGameServices.ShowAchievements();
	}

	public static void ShowLeaderboards()
	{
		if (!isSignedIn)
		{
			Singleton.gameCenter.Login();
			return;
		}
		PlayGameServices.ShowLeaderboards();
	}
}
