/*
 * Defines the XML-configured shop items that have prices: a common base for priced, sale-aware
 * items and a costume item built on it. Prices are stored in Encrypted<uint> fields and read back
 * through getters that fall back to 0 when the attribute was never set. A purchase goes through
 * Purchase or PurchaseForSecondPrice, which take the money through Singleton.playerInfo.stats and
 * then run OnPurchase. OnPurchase gives the item and raises the purchase event and the change
 * delegates. IsOnSale picks between the base and sale price and drives both the price and the shop
 * plate's sale display.
 */
using UnityEngine;
using System;
using System.Xml;
using System.Xml.Serialization;
using Zenmetor.Localization;
using Zenmetor.RuntimeDataProtection;

using Object = UnityEngine.Object;
using Type = System.Type;

/// <summary>
/// Shared base for shop items that cost money, can be on sale or locked, and fill a
/// CommonShopItemPlate. Nullable XML fields stay null when their attribute is absent, and each is
/// paired with a getter that supplies the default.
/// </summary>
public abstract class CommonShopItem : BaseShopItem
{
    [XmlAttribute("currency")]
    public string currency;

    /// <summary>
    /// Backing store for the price attribute; the int properties cast it through uint, so the
    /// stored value is never negative.
    /// </summary>
    Encrypted<uint> _basePriceEnc;
    [XmlAttribute("price")]
    public int _basePrice {
        get {
            return (int)(uint)_basePriceEnc;
        }
        set {
            _basePriceEnc = (uint)value;
        }
    }

    /// <summary>
    /// Reads 0 when no price attribute was ever assigned and _basePriceEnc is still null.
    /// </summary>
    public int basePrice
    {
        get {
            return (int)(uint)(_basePriceEnc ?? (Encrypted<uint>)0u);
        }
    }

    Encrypted<uint> _price2Enc;
    [XmlAttribute("price2")]
    public int? _price2
    {
        get {
            return (int)(uint)_price2Enc;
        }
        set {
            _price2Enc = (uint)value.Value;
        }
    }

    public int price2
    {
        get {
            return (int)(uint)(_price2Enc ?? (Encrypted<uint>)0u);
        }
    }

    [XmlAttribute("currency2")]
    public string currency2;

    /// <summary>
    /// Extra amount in currencyAdd2 that is charged together with price2 when both are set.
    /// </summary>
    Encrypted<uint> _priceAdd2Enc;
    [XmlAttribute("priceAdd2")]
    public int? _priceAdd2
    {
        get {
            return (int)(uint)_priceAdd2Enc;
        }
        set {
            _priceAdd2Enc = (uint)value.Value;
        }
    }

    public int priceAdd2
    {
        get {
            return (int)(uint)(_priceAdd2Enc ?? (Encrypted<uint>)0u);
        }
    }

    [XmlAttribute("currencyAdd2")]
    public string currencyAdd2;

    [XmlAttribute("hidden")]
    public bool? _hidden;
    public bool hidden
    {
        get {
            return _hidden ?? false;
        }
    }

    [XmlAttribute("isSale")]
    public bool? _isSale;
    public bool isSale
    {
        get {
            return _isSale ?? false;
        }
    }

    [XmlAttribute("isSaleWithTimer")]
    public bool? _isSaleWithTimer;
    public bool isSaleWithTimer
    {
        get {
            return _isSaleWithTimer ?? false;
        }
    }

    [XmlAttribute("isEventOnly")]
    public bool? _isEventOnly;
    public bool isEventOnly
    {
        get {
            return _isEventOnly ?? false;
        }
    }

    Encrypted<uint> _salePriceEnc;
    [XmlAttribute("salePrice")]
    public int _salePrice {
        get {
            return (int)(uint)_salePriceEnc;
        }
        set {
            _salePriceEnc = (uint)value;
        }
    }
    public int salePrice
    {
        get {
            return (int)(uint)(_salePriceEnc ?? (Encrypted<uint>)0u);
        }
    }

    [XmlAttribute("saleDiscount")]
    public int? _saleDiscount;
    /// <summary>
    /// When the attribute is absent, the discount is derived from the two prices. For example,
    /// basePrice 200 and salePrice 150 give 150*100/200 = 75, so the discount is 100-75 = 25.
    /// </summary>
    public int? saleDiscount
    {
        get {
            return _saleDiscount ?? (100 - Mathf.RoundToInt(salePrice * 100f / basePrice));
        }
    }

    /// <summary>
    /// Effective price: salePrice while IsOnSale holds, basePrice otherwise.
    /// IsDefaultPriceAvailable, formattedPrice and Purchase all go through this.
    /// </summary>
    public int price
    {
        get {
            return IsOnSale() ? salePrice : basePrice;
        }
    }

    [XmlAttribute("unlockLevel")]
    public int? _unlockLevel;
    public int? unlockLevel
    {
        get {
            return _unlockLevel ?? 0;
        }
    }

    [XmlAttribute("minLevel")]
    public int? _minLevel;
    public int? minLevel
    {
        get {
            return _minLevel ?? 0;
        }
    }

    [XmlAttribute("maxLevel")]
    public int? _maxLevel;
    /// <summary>
    /// An absent attribute means no upper bound. Together with minLevel's default of 0, the level
    /// test in readyToShow passes for items without level attributes.
    /// </summary>
    public int? maxLevel
    {
        get {
            return _maxLevel ?? int.MaxValue;
        }
    }

    [XmlAttribute("notifyWhenAvailable")]
    public bool? _notifyWhenAvailable;
    public bool notifyWhenAvailable
    {
        get {
            return _notifyWhenAvailable ?? false;
        }
    }

    /// <summary>
    /// Starts as an empty delegate, so OnPurchase, RefreshState and Equip can invoke it with no
    /// subscriber attached.
    /// </summary>
    [XmlIgnore]
    public Action onStateChange = delegate
    {
    };
    [XmlIgnore]
    public Action onActualPurchase = delegate
    {
    };

    /// <summary>
    /// Hands each of this item's fields to OverrideValue with a reference to the matching field of
    /// other. other must be a CommonShopItem, or o is null and the first ref access throws.
    /// </summary>
    public override void Override(ShopConfigItem other)
    {
        base.Override(other);

        var o = other as CommonShopItem;

        OverrideValue(ref o._basePriceEnc, _basePriceEnc);
        OverrideValue(ref o.currency, currency);
        OverrideValue(ref o._price2Enc, _price2Enc);
        OverrideValue(ref o._priceAdd2Enc, _priceAdd2Enc);
        OverrideValue(ref o.currency2, currency2);
        OverrideValue(ref o.currencyAdd2, currencyAdd2);
        OverrideValue(ref o._isSale, _isSale);
        OverrideValue(ref o._isSaleWithTimer, _isSaleWithTimer);
        OverrideValue(ref o._isEventOnly, _isEventOnly);
        OverrideValue(ref o._hidden, _hidden);
        OverrideValue(ref o._salePriceEnc, _salePriceEnc);
        OverrideValue(ref o._saleDiscount, _saleDiscount);
        OverrideValue(ref o._unlockLevel, _unlockLevel);
        OverrideValue(ref o._minLevel, _minLevel);
        OverrideValue(ref o._maxLevel, _maxLevel);
        OverrideValue(ref o._notifyWhenAvailable, _notifyWhenAvailable);
    }

    /// <summary>
    /// Visibility gate. An event-only item shows while its event is upcoming or running. A hidden
    /// item shows only while on sale. The player level must lie between minLevel and maxLevel
    /// inclusive.
    /// </summary>
    public override bool readyToShow
    {
        get {
            if (isEventOnly && !Singleton.data.missionEvent.IsUpcoming() && !Singleton.data.missionEvent.IsRunning())
                return false;
            if (hidden && !IsOnSale())
                return false;
            if (minLevel > Singleton.playerInfo.stats.level || maxLevel < Singleton.playerInfo.stats.level)
                return false;
            return true;
        }
    }

    public virtual bool IsPurchasedWhenGiven()
    {
        return false;
    }

    public virtual bool CanBeBought()
    {
        return !IsLocked();
    }

    public virtual bool CanBeEquipped()
    {
        return false;
    }

    public virtual bool CanBeUpgraded()
    {
        return false;
    }

    /// <summary>
    /// True if any lock applies. CanBeBought refuses while locked, and IsOnSale relies on
    /// CanBeBought, so a locked item is never on sale.
    /// </summary>
    public virtual bool IsLocked()
    {
        return IsLockedByEvent() || IsLockedByDLC() || IsLockedByLevel();
    }

    public virtual bool IsBought()
    {
        return false;
    }

    public virtual bool IsEquipped()
    {
        return false;
    }

    public abstract void Give();

    public virtual void Upgrade()
    {
    }

    public virtual void Equip()
    {
    }

    public bool IsDefaultPriceAvailable()
    {
        return price > 0;
    }

    public bool IsSecondPriceAvailable()
    {
        return price2 > 0;
    }

    public bool IsAdditionalSecondPriceAvailable()
    {
        return IsSecondPriceAvailable() && priceAdd2 > 0;
    }

    public string formattedPrice
    {
        get {
            return UIUtil.FormatCurrencyString(price, currency, true);
        }
    }

    public string formattedPrice2
    {
        get {
            return UIUtil.FormatCurrencyString(price2, currency2, true) + (IsAdditionalSecondPriceAvailable() ? " + " + UIUtil.FormatCurrencyString(priceAdd2, currencyAdd2, true) : string.Empty);
        }
    }

    /// <summary>
    /// Fixed order: the item is given before the purchase event and the change delegates fire, so
    /// handlers see the new ownership.
    /// </summary>
    protected virtual void OnPurchase()
    {
        Give();
        Singleton.events.onItemPurchased(id);
        onStateChange();
        onActualPurchase();
    }

    public virtual void PurchaseFree()
    {
        OnPurchase();
    }

    /// <summary>
    /// Category string passed to SpendMoney. Types not matched here fall through to "Abstract".
    /// </summary>
    public string GetCategory()
    {
        if (this is WeaponShopItem)
            return "Weapon";
        else if (this is ConsumableShopItem)
            return "Consumable";
        else if (this is BoxShopItem)
            return "MysteryBox";
        else if (this is AbilityShopItem)
            return "Ability";
        return "Abstract";
    }
    /// <summary>
    /// Items that count as purchased when given skip payment and go straight to OnPurchase.
    /// Otherwise the charge is the effective price, so a sale price is what gets spent. A failed
    /// check or spend shows the not-enough-money UI and gives nothing.
    /// </summary>
    public override void Purchase()
    {
        if (!IsPurchasedWhenGiven())
        {
            bool purchaseIsSucceed = false;

            if (Singleton.playerInfo.stats.IsEnoughMoney(currency, price))
            {
                purchaseIsSucceed = Singleton.playerInfo.stats.SpendMoney(currency, price, nameId + " " + id,
                    GetCategory(), "DEBIT_IN_APP_PURCHASE");
            }

            if (!purchaseIsSucceed)
            {
                Singleton.nui.ShowNotEnoughMoney(currency, price);
                return;
            }
        }

        OnPurchase();
    }

    /// <summary>
    /// Both currencies are checked before either is spent. A shortfall in the additional currency
    /// therefore stops the purchase before the main currency is touched. With neither currency set,
    /// nothing is spent and OnPurchase runs.
    /// </summary>
    public virtual void PurchaseForSecondPrice()
    {
        var playerStats = Singleton.playerInfo.stats;
        bool requiredMoneyAvailable = true;

        //проверяем, достаточно ли денег для покупки
        if (!string.IsNullOrEmpty(currency2) && !playerStats.IsEnoughMoney(currency2, price2))
        {
            Singleton.nui.ShowNotEnoughMoney(currency2, price2);
            return;
        }
        else if (!string.IsNullOrEmpty(currencyAdd2) && !playerStats.IsEnoughMoney(currencyAdd2, priceAdd2))
        {
            Singleton.nui.ShowNotEnoughMoney(currencyAdd2, priceAdd2);
            return;
        }

        //тратим деньги, но только те виды валюты, которые требуется для покупки из-за особенностей работы playerStats.IsEnoughMoney и playerStats.SpendMoney
        if (!string.IsNullOrEmpty(currency2))
        {
            // &= keeps any failed spend; if either SpendMoney returns false, OnPurchase is
            // skipped.
            requiredMoneyAvailable &= playerStats.SpendMoney(currency2, price2, id,
             GetCategory(), "DEBIT_IN_APP_PURCHASE");
        }
        if (!string.IsNullOrEmpty(currencyAdd2))
        {
            requiredMoneyAvailable &= playerStats.SpendMoney(currencyAdd2, priceAdd2, id,
             GetCategory(), "DEBIT_IN_APP_PURCHASE");
        }

        //Проверка на случай если деньги должны были все же списаться, но не хватило по какой-то причине или ситуация изменилась
        if (requiredMoneyAvailable)
            OnPurchase();
    }

    /// <summary>
    /// Tick count of overrideTimeLeft. IsOnSale and the plate treat any positive value as sale time
    /// remaining.
    /// </summary>
    public long GetSaleTimeLeft()
    {
        return overrideTimeLeft.Ticks;
    }

    /// <summary>
    /// Needs isSale and a buyable item. A timed sale also needs time left, so an expired timer
    /// reverts price to basePrice.
    /// </summary>
    public virtual bool IsOnSale()
    {
        if (CanBeBought() && isSale)
        {
            if (!isSaleWithTimer)
            {
                return true;
            }
            else
            {
                if (GetSaleTimeLeft() > 0L)
                    return true;
            }
        }
        return false;
    }

    public virtual bool IsLockedByDLC()
    {
        return false;
    }

    /// <summary>
    /// Stricter than readyToShow: during an upcoming event the item is shown but stays locked until
    /// the event runs, unless it is already bought.
    /// </summary>
    public virtual bool IsLockedByEvent()
    {
        return isEventOnly && !IsBought() && !Singleton.data.missionEvent.IsRunning();
    }

    /// <summary>
    /// unlockLevel never reads null (absent means 0), so an item without the attribute is locked
    /// only below level 0.
    /// </summary>
    public virtual bool IsLockedByLevel()
    {
        return unlockLevel.HasValue && Singleton.playerInfo.stats.level < unlockLevel.Value;
    }

    public virtual void DownloadDLC()
    {
        Singleton.shopData.RegisterDLCDownloadingStart(this);
    }

    /// <summary>
    /// Default for items with no downloadable packs: both sizes are 0 and the state is Downloaded.
    /// </summary>
    public virtual DLCHandler.PacksState GetDLCPacksState(out float size, out float loadedSize)
    {
        size = 0;
        loadedSize = 0;
        return DLCHandler.PacksState.Downloaded;
    }

    public override void RefreshState()
    {
        onStateChange();
        base.RefreshState();
    }

    public virtual string GetUpgradeTreeId()
    {
        return "";
    }

    public virtual string GetUpgradeTreeEntity()
    {
        return "";
    }

    public virtual string GetShopDescription()
    {
        return "";
    }

    /// <summary>
    /// plate_ must be a CommonShopItemPlate. This fills the sale and price areas, then resets the
    /// status back, hexagon and mini icon, which subclasses set again after calling base.
    /// </summary>
    public override void SetupShopPlate(BaseShopItemPlate plate_)
    {
        base.SetupShopPlate(plate_);
        var plate = plate_ as CommonShopItemPlate;

        // timerBlock and the sale labels are used only when saleBlock exists, and are assumed
        // present with it.
        if (plate.saleBlock != null)
        {
            bool isOnSale = IsOnSale();
            plate.saleBlock.SetActive(isOnSale);
            plate.timerBlock.SetActive(isOnSale && isSaleWithTimer);

            if (isOnSale)
            {
                plate.saleLabel.text = Strings.GetStringFormat("Sale!\n{0}%", saleDiscount);
                // Shows the original basePrice beside the sale price.
                plate.priceHardPrevLabel.text = UIUtil.FormatCurrencyString(basePrice, currency, true);
            }
            var sale = GetSaleTimeLeft();
            if (isSaleWithTimer && sale > 0 && plate.timerShop != null)
            {
                plate.timerShop.SetTime(this);
            }
        }


        if (plate.pricesBlock != null)
        {
            // Box items get no price block.
            plate.pricesBlock.gameObject.SetActive(!(this is BoxShopItem));
            plate.priceHardBack.gameObject.SetActive(true);
            // An effective price of 0 leaves the label blank instead of showing a zero price.
            plate.priceHardLabel.text = price > 0 ? UIUtil.FormatCurrencyString(price, currency, true) : string.Empty;
            plate.alternativeLabel.text = string.Empty;
        }

        plate.SetStatusBackBlue(false);
        plate.SetHexagonEnabled(false);
        plate.SetMiniIcon(null);
    }
}

/// <summary>
/// Costume shop item: buying adds the costume to the player's collection and equips it. Some
/// costumes are unlocked by stats upgrades instead of purchase.
/// </summary>
[XmlType("costumeItem")]
public class CostumeShopItem : CommonShopItem
{
    [XmlAttribute("costume")]
    public string costume;
    [XmlAttribute("iconImage")]
    public string iconImage;

    public override string GetShopPrefabPath()
    {
        return "WeaponShopItemPlate";
    }

    public override void Override(ShopConfigItem other)
    {
        base.Override(other);

        var o = other as CostumeShopItem;

        OverrideValue(ref o.costume, costume);
        OverrideValue(ref o.iconImage, iconImage);
    }

    public override ShopConfigItem Clone()
    {
        var clone = new CostumeShopItem();
        Override(clone);
        return clone;
    }

    /// <summary>
    /// An owned costume stays visible even when event, hidden or level rules would hide it.
    /// </summary>
    public override bool readyToShow
    {
        get {
            if (IsBought())
                return true;
            return base.readyToShow;
        }
    }

    public override int selectionPriority
    {
        get {
            // An equipped costume gets 10 and any other costume gets 1.
            return IsEquipped() ? 10 : 1;
        }
    }

    /// <summary>
    /// A purchase equips the costume right away; Equip also adds the costume if it is missing.
    /// </summary>
    public override void Give()
    {
        if (!Singleton.playerInfo.costumes.HasCostume(costume))
        {
            Singleton.playerInfo.costumes.AddCostume(costume);
        }
        Equip();
    }

    public override string GetShopDescription()
    {
        return "Some Description TBD";
    }

    public override void Equip()
    {
        if (!Singleton.playerInfo.costumes.HasCostume(costume))
        {
            Singleton.playerInfo.costumes.AddCostume(costume);
        }
        Singleton.playerInfo.costumes.EquipCostume(costume);
        // Marks player data as savable after the equip change.
        SnapshotWrapper.Instance.CanSave = true;
        onStateChange();
    }

    public override bool IsEquipped()
    {
        return Singleton.playerInfo.costumes.IsEquipped(costume);
    }

    /// <summary>
    /// Costumes unlocked by stats upgrades count as bought once suitUnlock reaches the required
    /// level. For example, suitUnlock 3 against statsSuitLevelToUnlock 2 counts as bought, whether
    /// or not the costume is in the collection.
    /// </summary>
    public override bool IsBought()
    {
        if (GetCostumeData().IsUnlockedThroughStatsUpgrades())
        {
            return Singleton.data.statsUpgradeSumNode.suitUnlock >= GetCostumeData().statsSuitLevelToUnlock;
        }
        return Singleton.playerInfo.costumes.HasCostume(costume);
    }

    /// <summary>
    /// Stats-upgrade costumes can never be bought, so IsOnSale is also false for them.
    /// </summary>
    public override bool CanBeBought()
    {
        return !IsBought() && !GetCostumeData().IsUnlockedThroughStatsUpgrades() && base.CanBeBought();
    }

    public override bool CanBeEquipped()
    {
        return IsBought() && !IsEquipped();
    }

    public override bool CanBeUpgraded()
    {
        return IsBought() && GetCostumeData().HasUpgrades();
    }

    /// <summary>
    /// Looks up the costume id in Singleton.data.costumes. The methods below call into the result
    /// directly, so the id must be present there.
    /// </summary>
    public CostumeData GetCostumeData()
    {
        CostumeData data;
        Singleton.data.costumes.TryGetValue(costume, out data);
        return data;
    }

    public override bool IsLockedByDLC()
    {
        return GetCostumeData().IsLockedByDLC();
    }

    /// <summary>
    /// Costume data starts its own download before the base registers the item with shopData.
    /// </summary>
    public override void DownloadDLC()
    {
        GetCostumeData().DownloadDLC();
        base.DownloadDLC();
    }

    public override DLCHandler.PacksState GetDLCPacksState(out float size, out float loadedSize)
    {
        return GetCostumeData().GetDLCPacksState(out size, out loadedSize);
    }

    public override string GetUpgradeTreeId()
    {
        return GetCostumeData().upgradeTreeId;
    }

    public override string GetUpgradeTreeEntity()
    {
        return costume;
    }

    public override void Check()
    {
    }

    Texture _miniIcon;
    /// <summary>
    /// Loaded on first access and cached. A failed load leaves the field null, so the next access
    /// tries again.
    /// </summary>
    public Texture miniIcon
    {
        get
        {
            if (_miniIcon == null)
            {
                _miniIcon = Util.LoadFromResourcesOrBundles<Texture>("Assets/UI/Shop/Textures/Bundles", iconImage);
            }
            return _miniIcon;
        }
    }

    public override void SetupShopPlate(BaseShopItemPlate plate_)
    {
        base.SetupShopPlate(plate_);

        var plate = plate_ as CommonShopItemPlate;

        var dataCostume = GetCostumeData();

        bool isEquipped = IsEquipped();
        bool isBought = IsBought();
        bool canBeUpgraded = CanBeUpgraded();
        // Status precedence: equipped, then bought, then locked, then for sale. A DLC-only lock
        // falls through to "FOR SALE".
        if (isEquipped)
        {
            plate.statusLabel.text = Strings.GetString("Equipped");
            plate.SetStatusBackBlue(true);
        }
        else if (isBought)
        {
            plate.statusLabel.text = Strings.GetString("Bought");
            plate.SetStatusBackBlue(false);
        }
        else if (IsLocked() && !IsLockedByDLC())
        {
            plate.statusLabel.text = Strings.GetString("LOCKED");
            plate.SetStatusBackBlue(false);
        }
        else
        {
            plate.statusLabel.text = Strings.GetString("FOR SALE");
            plate.SetStatusBackBlue(false);
        }

        // Stats-upgrade costumes show no price at all. Bought costumes show upgrade progress
        // instead of a price. Others show the second price only while no sale is running.
        if (dataCostume.IsUnlockedThroughStatsUpgrades())
        {
            if (plate.pricesBlock != null)
            {
                plate.priceHardBack.gameObject.SetActive(false);
                plate.alternativeLabel.text = string.Empty;
                plate.priceHardLabel.text = string.Empty;
                plate.priceSoftLabel.text = string.Empty;
            }
        }
        else if (isBought)
        {
            plate.alternativeLabel.text = canBeUpgraded ? Strings.GetStringFormat("UPGRADES:\n{0}", formattedUpgrades) : string.Empty;
            plate.priceHardLabel.text = string.Empty;
            plate.priceSoftLabel.text = string.Empty;
        }
        else
        {
            plate.priceSoftLabel.text = IsSecondPriceAvailable() && !IsOnSale() ? UIUtil.FormatCurrencyString(price2, currency2, true) : string.Empty;
        }

        plate.SetSpecialBlock(isEventOnly && !IsOnSale() ? CommonShopItemPlate.SpecialBlockState.EVENT : CommonShopItemPlate.SpecialBlockState.NONE);
        plate.SetPower(false, 0, 0);
        plate.SetTier(-1);

        // Hexagon opacity marks state: 1 when equipped, 0.7 when bought, 0.3 otherwise.
        plate.SetHexagonEnabled(true, isEquipped ? 1f : isBought ? 0.7f : 0.3f);
        plate.SetMiniIcon(miniIcon);
        plate.ChangeTextureSize(0.95f, 0.95f, -202f, 0f);
    }

    /// <summary>
    /// Upgrade nodes taken over the total, for example "3/10".
    /// </summary>
    public string formattedUpgrades
    {
        get
        {
            UpgradeTreeData.CostumeNodeData temp = Singleton.playerInfo.upgrades.GetSummaryCostumeUpgrade(costume);
            return string.Format("{0}/{1}", temp.summedNodes, temp.summedNodesMax);
        }
    }

    /// <summary>
    /// Fraction of upgrade nodes taken, for example 3 of 10 gives 0.3.
    /// </summary>
    public float upgradeProgress
    {
        get
        {
            UpgradeTreeData.CostumeNodeData temp = Singleton.playerInfo.upgrades.GetSummaryCostumeUpgrade(costume);
            // Clamp01 keeps the value in 0 to 1; a costume with no nodes (summedNodesMax of 0)
            // gives 0.
            return temp.summedNodesMax > 0 ? Mathf.Clamp01((float)temp.summedNodes / (float)temp.summedNodesMax) : 0f;
        }
    }
}
