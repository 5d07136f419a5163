// Stand-in for the maker's ad plugins (Zenmetor.Plugins.AAds: interstitials, offer walls, video ads,
// sponsor rewards, gifting): nothing is shown, no reward comes unless a test raises one with
// VideoAds.SimulateRewardsForTest. Requests made are kept in AdsLog.Requests.
using System;
using System.Collections.Generic;

namespace Zenmetor.Plugins.AAds
{
	public static class AdsLog
	{
		public static readonly List<string> Requests = new List<string>();
	}

	public class PlayHaven
	{
		protected PlayHaven() { }
		public static void Init(string listenerName) { }
		public static void Show(string placement) { AdsLog.Requests.Add("PlayHaven.Show " + placement); }
		public static void ReportResolution(string productId, int quantity, string resolution) { AdsLog.Requests.Add("PlayHaven.ReportResolution " + productId + " " + resolution); }
		public static void PurchaseCurrentSKU() { }
	}

	public class ChartBoost
	{
		protected ChartBoost() { }
		public static void Init() { }
		public static void Show(string location) { AdsLog.Requests.Add("ChartBoost.Show " + location); }
		public static void ShowInterstitial(string location) { Show(location); }
	}

	public class Tapjoy
	{
		protected Tapjoy() { }
		public static bool isOfferwallOpen = false;
		public static void Init(string listenerName, string bannerSize) { }
		public static bool IsAvailable() { return false; }
		// No points are ever earned, so no points callback comes.
		public static void GetPoints() { }
		public static void ClearPoints() { }
		public static void ActionComplete(string actionId) { AdsLog.Requests.Add("Tapjoy.ActionComplete " + actionId); }
	}

	public static class VideoAds
	{
		public static event EventHandler<RewardsReceivedEventArgs> RewardsReceived;
		// No video ever plays, so its status never changes.
		public static event EventHandler<VideoAdsStatusChangedEventArgs> VideoAdStatusChanged { add { } remove { } }

		public static void Init() { }
		public static void Preload() { }
		// No video to show.
		public static void Show() { AdsLog.Requests.Add("VideoAds.Show"); }

		public static void SimulateRewardsForTest(RewardsReceivedEventArgs e)
		{
			if (RewardsReceived == null) return;
			// Only live receivers: a game object that an earlier test's reset destroyed is still subscribed.
			foreach (EventHandler<RewardsReceivedEventArgs> h in RewardsReceived.GetInvocationList())
			{
				var o = h.Target as UnityEngine.Object;
				if (ReferenceEquals(o, null) || o != null) h(null, e);
			}
		}
	}

	public enum VideoAdsStatus { Preloaded, Started, Finished, Failed }

	public class VideoAdsStatusChangedEventArgs : EventArgs
	{
		public VideoAdsStatus Status;
		public string Source;
		public bool Completed;
		public string Error;
	}

	public class VideoAdsReward
	{
		public int Amount;
		public string Network;
		public string Currency;
	}

	public class VideoAdsAwardEventArgs : EventArgs
	{
		public List<VideoAdsReward> Rewards = new List<VideoAdsReward>();
		public int Sum;
	}

	public static class SponsorPay
	{
		public static event EventHandler<RewardsReceivedEventArgs> RewardsReceived;
		public static void Init() { }
		// The query finds no rewards.
		public static void QueryRewards() { }
	}

	public static class Gifting
	{
		public static event EventHandler<RewardsReceivedEventArgs> RewardsReceived;
		public static bool Supported = false;
		public static void Init() { }
		public static void Launch() { }
	}

	public static class Advertising
	{
		public static void LaunchGetFreeCredits() { AdsLog.Requests.Add("Advertising.LaunchGetFreeCredits"); }
	}
}

// The ad plugin's entry point as the game names it (AAds.PlayHaven, AAds.ChartBoost, AAds.Tapjoy).
public static class AAds
{
	public static void Init(UnityEngine.GameObject listener) { }

	public class PlayHaven : Zenmetor.Plugins.AAds.PlayHaven { }
	public class ChartBoost : Zenmetor.Plugins.AAds.ChartBoost { }
	public class Tapjoy : Zenmetor.Plugins.AAds.Tapjoy { }
}
