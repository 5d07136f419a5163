using UnityEngine;
using Zenmetor.Localization;
using Zenmetor.Plugins.AInAppPurchase;

/// <summary>
/// Waiting popup for a store purchase: it asks the billing plugin for the item's product and hands
/// the store's answer back to the item (Deliver, OnPurchaseCanceled, OnPurchaseFailed), then
/// closes. The popup has no close button, so the purchase cannot be left half done.
/// </summary>
public class IAPBuyPopup : NUIPopup
{
	private IAPShopItem _item;
	private UILabel _textLabel;

	public static IAPBuyPopup Open()
	{
		return NUIWindow.Open<IAPBuyPopup>();
	}

	public override bool IsCached()
	{
		return false;
	}

	protected override void OnActivate()
	{
		var back = AttachPrefab<UISprite>("PopupBack", transform);
		UIUtil.SetSize(back, 800f, 300f);

		_textLabel = AttachLabel(34, 700);
		SetZOrder(_textLabel, -1);
		LayoutAbsolute(_textLabel, UIAnchorCustom.Side.Center, 0, 0, back);
		_textLabel.text = Strings.GetString("Connecting to store...");

		base.OnActivate();
	}

	protected override void OnDeactivate()
	{
		Unsubscribe();
		base.OnDeactivate();
	}

	public void Init(IAPShopItem item)
	{
		_item = item;
		if (Application.internetReachability == NetworkReachability.NotReachable)
		{
			Close();
			Singleton.nui.ShowIAPNoNetworkPopup();
			return;
		}
		AInAppPurchase.onPurchaseSucceeded += OnPurchaseSucceeded;
		AInAppPurchase.onPurchaseCancelled += OnPurchaseCancelled;
		AInAppPurchase.onPurchaseFailed += OnPurchaseFailed;
		AInAppPurchase.Purchase(_item.productId);
	}

	private void Unsubscribe()
	{
		AInAppPurchase.onPurchaseSucceeded -= OnPurchaseSucceeded;
		AInAppPurchase.onPurchaseCancelled -= OnPurchaseCancelled;
		AInAppPurchase.onPurchaseFailed -= OnPurchaseFailed;
	}

	// The store answers with the product id; an answer about another product is not ours.
	private bool IsOurs(string productId)
	{
		return _item != null && string.Equals(productId, _item.productId, System.StringComparison.OrdinalIgnoreCase);
	}

	private void OnPurchaseSucceeded(string productId)
	{
		if (!IsOurs(productId))
			return;
		Close();
		// The store's answer carries no transaction id.
		GameAnalytics.LogIAPPurchaseSucceed(_item.productId, (int)(_item.defaultPrice*100), string.Empty, _item.productId, _item.currency);
		_item.Deliver();
	}

	private void OnPurchaseCancelled(string productId)
	{
		if (!IsOurs(productId))
			return;
		Close();
		GameAnalytics.LogIAPCancelClicked(_item.productId, (int)(_item.defaultPrice*100), _item.productId, _item.currency);
		_item.OnPurchaseCanceled();
		Singleton.nui.ShowIAPCanceledPopup();
	}

	private void OnPurchaseFailed(string productId)
	{
		if (!IsOurs(productId))
			return;
		Close();
		// The store's answer carries no failure code.
		GameAnalytics.LogIAPPurchaseFailed(_item.productId, (int)(_item.defaultPrice*100), string.Empty, _item.productId, _item.currency);
		_item.OnPurchaseFailed();
		Singleton.nui.ShowIAPFailedPopup();
	}
}
