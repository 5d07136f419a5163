// Stand-ins for the maker's plugin shortcuts in the Zenmetor namespace (Tapjoy, ChartBoost, PlayHaven
// badge, Nanigans, Facebook, Kontagent user id): the same plain stand-ins as under Zenmetor.Plugins.
using System;

namespace Zenmetor
{
	public class Tapjoy : Zenmetor.Plugins.AAds.Tapjoy { }
	public class ChartBoost : Zenmetor.Plugins.AAds.ChartBoost { }
	public class Nanigans : Zenmetor.Plugins.AStats.Nanigans { }

	public static class PlayHavenInterface
	{
		public static string GetBadgeNumber() { return string.Empty; }
		public static void CancelCurrentContentRequest() { }
	}

	// Signed out; a login request fails.
	public static class Facebook
	{
		public static event EventHandler<FacebookEventArgs> FacebookLoginHandler;
		public static void Init() { }
		public static bool IsLoggedIn() { return false; }

		public static bool PostToWall(string message) { return false; }

		public static void Login()
		{
			if (FacebookLoginHandler != null) FacebookLoginHandler(null, new FacebookEventArgs(FacebookEventArgs.FaceBookLoginStatus.Failed));
		}
	}

	public class FacebookEventArgs : EventArgs
	{
		public enum FaceBookLoginStatus { Sucess, Cancelled, Failed }

		readonly FaceBookLoginStatus _status;
		public FacebookEventArgs(FaceBookLoginStatus status) { _status = status; }
		public FaceBookLoginStatus GetStatus() { return _status; }
	}
}

namespace Zenmetor.Kontagent
{
	public class Kontagent : Zenmetor.Plugins.AStats.Kontagent
	{
		public static string GetUserID() { return string.Empty; }
	}
}
