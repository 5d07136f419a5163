// Stand-in for the maker's sign-in plugins (Zenmetor.Plugins.ASocial: Google Play game services, Amazon
// GameCircle): the device supports them, the player is signed out, and a sign-in request fails.
using System;

namespace Zenmetor.Plugins.ASocial
{
	public static class PlayGameServices
	{
		public static event EventHandler<EventArgs> onConnectedToPGSHandler;
		public static event EventHandler<EventArgs> onConnectionToPGSFailed;
		public static event EventHandler<EventArgs> onDisconnectedFromPGSHandler;

		public static bool IsSignedIn { get { return false; } }

		public static void Initialize(bool signInAtStart, bool enableSnapshots, int clientsFlags) { }

		public static bool IsPlayServicesSupportedOnDevice() { return true; }

		public static void SignIn()
		{
			if (onConnectionToPGSFailed != null) onConnectionToPGSFailed(null, EventArgs.Empty);
		}

		// Signed out: no quests, achievements or leaderboards to show, no events counted, no score sent.
		public static void IncrementEvent(string eventId, int amount) { }
		public static int GetOpenQuestCount() { return 0; }
		public static DateTime GetCurrentQuestEndUtc() { return DateTime.MinValue; }
		public static void ShowQuests() { }
		public static void ShowAchievements() { }
		public static void ShowLeaderboards() { }
		public static void SubmitScore(string leaderboardId, long score) { }

		// Cloud snapshots: nothing is saved, and a load answers null (no snapshot).
		public static void SaveSnapshot(string name, string data, bool force) { }
		public static void LoadSnapshot(string name, Action<string> onLoaded) { if (onLoaded != null) onLoaded(null); }
	}

	public static class Amazon
	{
		public static bool IsSignedIn() { return false; }
	}
}
