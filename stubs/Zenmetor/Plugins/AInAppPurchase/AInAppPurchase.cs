// Stand-in for the maker's billing plugin (Zenmetor.Plugins.AInAppPurchase): no store. Nothing is owned,
// no localized prices, and every purchase request fails (onPurchaseFailed is raised). Only a test's own
// call, SimulatePurchase(productId), puts a purchase through (onPurchaseSucceeded).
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
		public string ProductId;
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

		public static void Purchase(string productId)
		{
			if (onPurchaseFailed != null) onPurchaseFailed(productId);
		}

		// Test hook only: the purchase of productId goes through.
		public static void SimulatePurchase(string productId)
		{
			if (onPurchaseSucceeded != null) onPurchaseSucceeded(productId);
		}
	}
}
