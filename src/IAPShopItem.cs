/*
 * Describes one real-money store product loaded from XML and handles its purchase flow. Optional
 * attributes are nullable fields with default-bearing accessors, and the amount is kept encrypted
 * in memory. Buy logs the click and opens the purchase popup. Deliver later credits the player by
 * currency type, saves, reports revenue and shows a confirmation. Price helpers prefer the
 * store-supplied product description from GetProduct and fall back to the configured default price
 * and symbol.
 */
using System;
using System.Xml.Serialization;
using System.Globalization;
using Zenmetor.RuntimeDataProtection;
using Zenmetor.Plugins.AInAppPurchase;

[XmlType("iapShopItem")]
public class IAPShopItem : BaseShopItem
{
    private const bool IsIAPTrackingEnabled = true;

    [XmlAttribute("productId")]
    public string productId;

    [XmlAttribute("iTunesHash")]
    public string iTunesHash;

    [XmlAttribute("defaultPrice")]
    public decimal? _defaultPrice;

    [XmlAttribute("defaultCurrencySymbol")]
    public string defaultCurrencySymbol;

    /// <summary>
    /// The XML serializer reads and writes the amount through this property, so the plain value is
    /// only seen during (de)serialization while _amountEnc holds it at runtime.
    /// </summary>
    [XmlAttribute("amount")]
    public int _amount
    {
        get
        {
            return (int)_amountEnc;
        }

        set
        {
            _amountEnc = (Encrypted<int>)value;
        }
    }

    Encrypted<int> _amountEnc;

    public decimal defaultPrice => _defaultPrice ?? 0m;

    /// <summary>
    /// Falls back to zero when no encrypted value has been set, e.g. when the attribute was absent
    /// from the XML.
    /// </summary>
    public int amount => _amountEnc ?? 0;

    [XmlAttribute("currency")]
    public string currency;

    [XmlAttribute("bonusPercent")]
    public int? _bonusPercent;

    [XmlAttribute("discountPercent")]
    public int? _discountPercent;


    [XmlAttribute("mostPopular")]
    public bool? _mostPopular;

    public int bonusPercent => _bonusPercent ?? 0;

    public int discountPercent => _discountPercent ?? 0;

    public bool mostPopular => _mostPopular ?? false;

    [XmlAttribute("availableOnlyIfFirst")]
    public bool? _availableOnlyIfFirst;

    public bool availableOnlyIfFirst => _availableOnlyIfFirst ?? false;

    [XmlAttribute("missionDependsOn")]
    public string missionDependsOn;

    [XmlAttribute("itemId")]
    public string itemId;

    public override string GetShopPrefabPath() 
    {
        return "CommonShopItemPlate";
    }
    
    /// <summary>
    /// Copies this item's values onto other, field by field through OverrideValue. Clone relies on
    /// this to build its copy, so a new field must be added here or copies will lose it.
    /// </summary>
    public override void Override(ShopConfigItem other)
    {
        base.Override(other);

        var item = other as IAPShopItem;
        OverrideValue(ref item.productId, productId);
        OverrideValue(ref item.iTunesHash, iTunesHash);
        OverrideValue(ref item._defaultPrice, _defaultPrice);
        OverrideValue(ref item.defaultCurrencySymbol, defaultCurrencySymbol);
        OverrideValue(ref item._amountEnc, _amountEnc);
        OverrideValue(ref item.currency, currency);
        OverrideValue(ref item._bonusPercent, _bonusPercent);
        OverrideValue(ref item._discountPercent, _discountPercent);
        OverrideValue(ref item._mostPopular, _mostPopular);
        OverrideValue(ref item._availableOnlyIfFirst, _availableOnlyIfFirst);
        OverrideValue(ref item.missionDependsOn, missionDependsOn);
        OverrideValue(ref item.itemId, itemId);
    }

    public override ShopConfigItem Clone()
    {
		var iapSIcopy = new IAPShopItem();
	    this.Override(iapSIcopy);
	    return iapSIcopy;
    }

    public enum State
    {
        Undefined,
        AvailableForPurchase,
        UnavailableForPurchase
    }

    public State state => State.AvailableForPurchase;

    public override void RefreshState()
    {
    }

    public override bool readyToShow 
    {
        get
        {
            if (state == State.UnavailableForPurchase) 
            {
                return false;
            }

            // Items flagged as first-purchase-only are hidden once a purchase of this id is
            // recorded in the global statistics.
            if (availableOnlyIfFirst)
            {
                if (Singleton.statistics.globalStatistics.iapsPurchasedById.ContainsKey(id))
                {
                    return false;
                }
            }

            // A non-empty missionDependsOn keeps the item hidden until that mission is completed.
            if (missionDependsOn != null && missionDependsOn.Length > 0)
            {
                if (!Singleton.playerInfo.missions.IsMissionCompleted(missionDependsOn)) {
                    return false;
                }
            }
            return true;
        }
    }

    bool _isVGPBuy;

    public void Buy(bool isVGPBuy)
    {
        if (state != State.AvailableForPurchase) 
        {
            return;
        }
        _isVGPBuy = isVGPBuy;

        // The price is sent in hundredths, truncated by the int cast: a defaultPrice of 4.99 is
        // logged as 499.
        GameAnalytics.LogIAPPurchaseClicked(productId, (int)(defaultPrice*100), productId, currency);
        // Purchase is completed through the popup; Deliver, OnPurchaseCanceled and
        // OnPurchaseFailed handle its outcomes.
        IAPBuyPopup.Open().Init(this);
    }

    public override void Purchase()
    {
        Buy( false );
    }

    /// <summary>
    /// Credits the purchase, then persists and reports it. A currency other than soft, hard, rp or
    /// item credits nothing but still runs the saving and reporting below.
    /// </summary>
    public void Deliver() 
    {
        if (QualitySetter.PlayHavenEnabled)
        {
            AAds.PlayHaven.ReportResolution(productId, 1, "buy");
        }
        
        if (currency.Equals("soft"))
        {
            Singleton.playerInfo.stats.EarnMoney("soft", amount, productId, "IAP", "CREDIT_GC_PURCHASE");
        }
        else if (currency.Equals("hard"))
        {
            Singleton.playerInfo.stats.EarnMoney("hard", amount, productId, "IAP", "CREDIT_GC_PURCHASE");
        }
        else if (currency.Equals("rp"))
        {
            Singleton.playerInfo.stats.EarnRP(amount, "Shop", "IAP");
        }
        else if (currency.Equals("item"))
        {
            CommonShopItem item = Singleton.shopData.GetShopItem(itemId) as CommonShopItem;
            // A missing or non-common linked item gives nothing, without an error.
            if (item != null)
                item.PurchaseFree();
        }
        
        // Player data is saved right after crediting, before any reporting or UI.
        Singleton.playerInfo.Save();
        SnapshotWrapper.Instance.CanSave = true;

        var purchaseEvnet = "iap_purchased";
        // Revenue is reported with the configured defaultPrice, not the store's parsed price that
        // GetPrice returns for the event below.
        AStats.MobileAppTracking.TrackRevenue(purchaseEvnet, Convert.ToDecimal(defaultPrice));
        Zenmetor.Plugins.AStats.Kontagent.TrackRevenueInUsd(defaultPrice);
        AStats.Nanigans.TrackRevenue(productId, defaultPrice);
        AStats.Nanigans.LogEvent(purchaseEvnet, string.Empty);
        Zenmetor.Plugins.AStats.AdX.TrackRevenueInUsd(defaultPrice);

        var showIAPPopup = true;

        // The bought popup is skipped on builds where this build-type check returns true.
        if (AJavaTools.Properties.IsBuildAmazon())
        {
            showIAPPopup = false;
        }
        
        Singleton.playerInfo.statistics.globalStatistics.ReportIAPPurchased(this);
        // Listeners get whether hard currency was bought, the amount, and the store-aware price.
        Singleton.events.onIapPurchased.Invoke(currency.Equals("hard"), amount, GetPrice());

        if (showIAPPopup) Singleton.nui.ShowIAPBoughtPopup(this);
    }

    /// <summary>
    /// Returns the formatted amount for currency purchases, the linked item's name for item
    /// purchases, or an empty string when that item cannot be found.
    /// </summary>
    public string GetPurchaseResultString()
    {
        if (!currency.Equals("item"))
        {
            return UIUtil.FormatCurrencyString(amount, currency, true);
        }
        else 
        {
            CommonShopItem item = Singleton.shopData.GetShopItem(itemId) as CommonShopItem;
            if (item != null)
                return item.name;
        }
        return string.Empty;
    }

    public void OnPurchaseCanceled()
    {
        AAds.ChartBoost.Show("iap_cancelled_in_store");

        if (QualitySetter.PlayHavenEnabled && App.Instance.CanShowPlayHaven() && !Loader.IsGameScene() && !Home.adColonyVideoIsPlaying)
        {
            AAds.PlayHaven.Show("iap_cancelled_in_store");
        }

        if (QualitySetter.PlayHavenEnabled)
        {
            AAds.PlayHaven.ReportResolution(productId, 1, "cancel");
        }
    }

    public void OnPurchaseFailed() 
    {
        AAds.PlayHaven.ReportResolution(productId, 1, "error");
    }

    public string GetCurrencySymbol()
    {
        return defaultCurrencySymbol;
    }
    
    public decimal GetPrice()
    {
        var itemDesc = GetProduct();
        if (itemDesc != null)
        {
            var price = _defaultPrice ?? default(decimal);
		    // The first character of the store price string is skipped before parsing with the
		    // current culture.
		    decimal.TryParse(itemDesc.Price.Substring(1), NumberStyles.Number | NumberStyles.AllowCurrencySymbol, CultureInfo.CurrentCulture, out price);
		    return price;
        }
        return defaultPrice;
    }
    
    public string GetPriceAsString()
    {
        var itemDesc = GetProduct();
        // When the store supports localized prices this returns an empty string, even if a product
        // description exists.
        if (AInAppPurchase.IsSupported(StoreCapability.LocalizedPrice)) return string.Empty;
		if(itemDesc != null && !string.IsNullOrEmpty(itemDesc.Price)) return itemDesc.Price;
        return defaultCurrencySymbol + defaultPrice;
    }
    
    public bool IsOnSale()
    {
        // An item counts as on sale only if both a store product and a configured default price
        // exist and the parsed store price is below the default.
        var itemDesc = GetProduct();
		if(itemDesc != null && _defaultPrice != null)
		{
			var price =  _defaultPrice ?? default(decimal);
			if(decimal.TryParse(itemDesc.Price.Substring(1), NumberStyles.Number | NumberStyles.AllowCurrencySymbol, CultureInfo.CurrentCulture, out price))
			return (price < _defaultPrice);     
		}
        return false;
    }
    
    public ItemDescription GetProduct()
    {
        ItemDescription item = null;
		var itms = Singleton.shopData.ItemsRecieved;
        if (itms != null)
		    itms.TryGetValue(productId.Trim().ToLower(), out item);
        return item;
    }
    
    /// <summary>
    /// Item purchases are available only if the linked common item exists and can still be bought;
    /// every currency purchase is available.
    /// </summary>
    public bool CheckVGPAvailability()
    {
        if (currency.Equals("item"))
        {
            CommonShopItem item = Singleton.shopData.GetShopItem(itemId) as CommonShopItem;
            if (item != null)
                return item.CanBeBought();

            return false;
        }

        return true;
    }
}
