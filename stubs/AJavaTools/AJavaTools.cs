// Stand-in for the maker's Android device bridge (AJavaTools): a plain Android device of the Google
// build (not Amazon, not T-Store), locale "en", signature fine, not rooted, not the first launch
// unless a test says so. Alerts are not shown.
using UnityEngine;

public static class AJavaTools
{
	public static void Init(GameObject listener) { }

	public static class Properties
	{
		public static bool IsBuildGoogle() { return true; }
		public static bool IsBuildAmazon() { return false; }
		public static bool IsBuildTStore() { return false; }
	}

	public static class Util
	{
		public static bool FirstLaunch = false;
		public static bool IsFirstLaunch() { return FirstLaunch; }
		public static void VerifySignature() { }
		public static void LogEventOBB() { }
	}

	public static class DeviceInfo
	{
		public static string GetDeviceLocale() { return "en"; }
		public static bool IsDeviceRooted() { return false; }
	}

	public static class Internet
	{
		public static string GetMoreGamesURL() { return "https://example.com/more-games"; }
		public static string GetGameURL() { return "https://example.com/game"; }
	}

	public static class UI
	{
		// The answer would come back by SendMessage(objectName, method, "-1"/"-2"); no one answers here.
		public static void ShowAlert(string objectName, string method, string title, string message, string ok, string cancel, string neutral) { }
	}
}
