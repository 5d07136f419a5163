// Stand-in for the maker's billing plugin (Zenmetor.Plugins.AInAppPurchase): no store. Nothing is owned,
// no localized prices, and every purchase request fails at once (onPurchaseFailed is raised). A test may
// set holdRequests: requests then wait unanswered until the test's own SimulatePurchase(productId) puts
// the purchase through (onPurchaseSucceeded).
using System;
using System.Collections.Generic;

namespace Zenmetor.Plugins.AInAppPurchase
{
	public enum StoreCapability { LocalizedPrice }

	public class InAppPurchaseProperties
	{
		public bool MobileAppTrackingRevenueTracking;
	}

	public class ItemDescription
	{
		public string Price;
	}

	public static class AInAppPurchase
	{
		// Each answers with the product id.
		public static event Action<string> onPurchaseSucceeded;
		public static event Action<string> onPurchaseCancelled;
		public static event Action<string> onPurchaseFailed;

		public static void Init(InAppPurchaseProperties properties) { }

		public static bool IsSupported(StoreCapability capability) { return false; }

		// The store is never reached, so nothing owned is reported.
		public static void QueryOwnedItems() { }

		// Test hook: requests wait for the test's answer instead of failing at once.
		public static bool holdRequests;

		public static void Purchase(string productId)
		{
			if (holdRequests) return;
			if (onPurchaseFailed != null) onPurchaseFailed(productId);
		}

		// Test hook only: the purchase of productId goes through.
		public static void SimulatePurchase(string productId)
		{
			if (onPurchaseSucceeded != null) onPurchaseSucceeded(productId);
		}
	}
}
