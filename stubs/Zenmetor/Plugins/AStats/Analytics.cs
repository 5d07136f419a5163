// Stand-in for the maker's analytics plugins (Zenmetor.Plugins.AStats: Flurry, Kontagent, AdX,
// Nanigans, MobileAppTracking): nothing is sent anywhere; every call is kept, as a line
// "<Service>.<Call> <arguments>", in the list AStats.Sent that a test can read.
using System;

namespace Zenmetor.Plugins.AStats
{
	public class Flurry
	{
		protected Flurry() { }
		public static void StartSession() { global::AStats.Record("Flurry.StartSession"); }
		public static void EndSession() { global::AStats.Record("Flurry.EndSession"); }
		public static void LogEvent(string name, string[] parameters) { global::AStats.Record("Flurry.LogEvent " + name + " " + string.Join(",", parameters ?? new string[0])); }
	}

	public class Kontagent
	{
		protected Kontagent() { }
		public static void Init() { }
		public static void LogEvent(string name) { global::AStats.Record("Kontagent.LogEvent " + name); }
		public static void TrackRevenueInUsd(decimal amount) { global::AStats.Record("Kontagent.TrackRevenueInUsd " + amount); }
	}

	public class AdX
	{
		protected AdX() { }
		public static void Init() { }
		public static void LogEvent(string name) { global::AStats.Record("AdX.LogEvent " + name); }
		public static void TrackRevenueInUsd(decimal amount) { global::AStats.Record("AdX.TrackRevenueInUsd " + amount); }
	}

	public class Nanigans
	{
		protected Nanigans() { }
		public static void Init(string appId) { }
		public static void LogEvent(string name, string value) { global::AStats.Record("Nanigans.LogEvent " + name + " " + value); }
		public static void TrackRevenue(string productId, decimal amount) { global::AStats.Record("Nanigans.TrackRevenue " + productId + " " + amount); }
	}

	public class MobileAppTracking
	{
		protected MobileAppTracking() { }
		public static void Init() { }
		public static void TrackAction(string name) { global::AStats.Record("MobileAppTracking.TrackAction " + name); }
		public static void TrackRevenue(string name, decimal amount) { global::AStats.Record("MobileAppTracking.TrackRevenue " + name + " " + amount); }
	}
}
