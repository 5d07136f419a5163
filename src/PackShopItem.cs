/*
 * Represents a shop pack that bundles several common shop items, read from XML. The pack's
 * contents are fetched once by id and cached, and purchase state, DLC queries and downloads are
 * all derived from those contained items. An optional timer measured from the game start time
 * makes the pack a time-limited special, which also drives its sale state and the end time shown
 * on its plate. SetupShopPlate fills a common item plate with the pack's price, descriptions and
 * image adjustments.
 */
using System;
using UnityEngine;
using System.Linq;
using System.Xml.Serialization;
using System.Collections.Generic;
using Zenmetor.Localization;
using Zenmetor.Plugins.AStats;

[XmlType("packItem")]
public class PackShopItem : CommonShopItem
{
    [XmlAttribute("timerInMinutes")]
    public int? _timerInMinutes;

    [XmlAttribute("imagePos")]
    public string imagePos;

    [XmlAttribute("imageScale")]
    public string imageScale;

    [XmlAttribute("imageColor")]
    public string imageColor;

    [XmlAttribute("justOnStart")]
    public bool? _justOnStart;

    /// <summary>
    /// Never null despite the nullable type: a missing attribute yields 0.
    /// </summary>
    public int? timerInMinutes => _timerInMinutes ?? 0;

    public bool justOnStart => _justOnStart ?? false;

    [XmlAttribute("saleDescription")]
    public string saleDescription = string.Empty;

    [XmlAttribute("description")]
    public string description = string.Empty;

    public override string GetShopPrefabPath()
    {
        return "WeaponShopItemPlate";
    }
    
    public override ShopConfigItem Clone()
    {
		var psIcopy = new PackShopItem();
	    this.Override(psIcopy);
	    return psIcopy;
    }

	/// <summary>
	/// Copies the pack-specific values onto other after the base copy; Clone depends on this to
	/// duplicate a pack.
	/// </summary>
	public override void Override(ShopConfigItem other)
	{
		base.Override(other);
        
	    var item = other as PackShopItem;
        OverrideValue(ref item._timerInMinutes, _timerInMinutes);
        OverrideValue(ref item.saleDescription, saleDescription);
        OverrideValue(ref item.description, description);
        OverrideValue(ref item.imagePos, imagePos);
        OverrideValue(ref item.imageScale, imageScale);
        OverrideValue(ref item.imageColor, imageColor);
        OverrideValue(ref item._justOnStart, _justOnStart);
    }

    public override bool readyToShow
    {
        get
        {
            // A pack marked justOnStart is shown only while its start timer runs; every pack is
            // hidden once all its contents count as bought.
            return (!IsBought() 
                && (!justOnStart || (justOnStart && IsOnSpecialActive()))
                && base.readyToShow);
        }
    }

    List<CommonShopItem> _allItemsInPack;
    public List<CommonShopItem> AllItemsInPack
    {
        get
        {
            // Loaded on first access and cached for the object's lifetime, so later changes to the
            // pack data are not picked up.
            if (_allItemsInPack == null)
            {
                _allItemsInPack = ShopPackData.GetAllCommonItemsInPack(id);
            }
            return _allItemsInPack;
        }
    }

    public override bool IsLockedByDLC()
    {
        return AllItemsInPack.Any(ci => ci.IsLockedByDLC());
    }

    public override void DownloadDLC()
    {
        foreach (var shopItem in AllItemsInPack)
        {
            if (shopItem.IsLockedByDLC())
            {
                shopItem.DownloadDLC();
            }
        }
        base.DownloadDLC();
    }

    /// <summary>
    /// Sums sizes across all items and merges states: the first non-Downloaded state replaces
    /// Downloaded, and InProgress is replaced by DownloadRequired. For items in Downloaded,
    /// InProgress and DownloadRequired states the result is DownloadRequired. An empty pack reports
    /// Downloaded with zero sizes.
    /// </summary>
    public override DLCHandler.PacksState GetDLCPacksState(out float size, out float loadedSize)
    {
        size = 0;
        loadedSize = 0;
        var res = DLCHandler.PacksState.Downloaded;
        foreach (var item in AllItemsInPack)
        {
            var itemsSize = 0f;
            var itemsLoadedSize = 0f;
            var state = item.GetDLCPacksState(out itemsSize, out itemsLoadedSize);

            if (res == DLCHandler.PacksState.Downloaded)
            {
                res = state;
            }
            else if (res == DLCHandler.PacksState.InProgress)
            {
                if (state == DLCHandler.PacksState.DownloadRequired)
                {
                    res = state;
                }
            }
            size += itemsSize;
            loadedSize += itemsLoadedSize;
        }
        return res;
    }

    /// <summary>
    /// Grants each pack entry individually rather than calling the base Give, then refreshes the
    /// shop screen.
    /// </summary>
    public override void Give()
    {
        var list = ShopPackData.GetPackById(id);
        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                ShopPackData.GivePackItem(list[i]);
            }
        }
        Singleton.nui.ReloadShopScreen();
    }

    public override void SetupShopPlate(BaseShopItemPlate plate_)
    {
        // End time is the game start time plus the timer; it is recorded in overrideEnd only while
        // still in the future, before the base setup runs.
        var endTime = Singleton.playerInfo.statistics.startGameTime.AddMinutes(timerInMinutes.Value);
        if (endTime > System.DateTime.Now)
        {
            overrideEnd = endTime;
        }

        base.SetupShopPlate(plate_);
        var plate = plate_ as CommonShopItemPlate;

        // The hard price label is written only when the plate has a prices block, while the soft
        // label is always cleared.
        if (plate.pricesBlock != null) {
            plate.priceHardLabel.text = UIUtil.FormatCurrencyString(price, currency, true);
        }

        plate.priceSoftLabel.text = string.Empty;
        plate.statusLabel.text = Strings.GetString("SPECIAL!");
        plate.SetStatusBackRed(true);
        
        plate.SetSpecialBlock(CommonShopItemPlate.SpecialBlockState.NONE);

        plate.SetTier(-1);
        plate.SetPower(false, 0, 0);

        // The sale text is formatted with saleDiscount only when on sale; the second description
        // receives the number of items in the pack.
        var description1 = IsOnSale() ? Strings.GetStringFormat(saleDescription, saleDiscount) : string.Empty;
        var description2 = Strings.GetStringFormat(description, AllItemsInPack.Count);
        plate.SetDescriptions(description1, description2);

        var imgPos = Util.StringToVector(imagePos);
        var imgScale = Util.StringToVector(imageScale);
        // Both position and scale resize and move the image; scale alone passes true and position
        // alone passes false as the third argument.
        if (!string.IsNullOrEmpty(imagePos) && !string.IsNullOrEmpty(imageScale))
        {
            plate.ChangeTextureSize(imgScale.x, imgScale.y, imgPos.x, imgPos.y);
        }
        else if (!string.IsNullOrEmpty(imageScale))
        {
            plate.ChangeTextureSize(imgScale.x, imgScale.y, true);
        }
        else if (!string.IsNullOrEmpty(imagePos))
        {
            plate.ChangeTextureSize(imgPos.x, imgPos.y, false);
        }
        if (!string.IsNullOrEmpty(imageColor))
        {
            plate.ChangeTextureColor(Util.RGBAFromString(imageColor));
        }
    }

    /// <summary>
    /// Returns true while the current time is before start time plus timerInMinutes, e.g. start
    /// 10:00 with a 30-minute timer is active until 10:30; as a side effect it records that end
    /// time in overrideEnd.
    /// </summary>
    public bool IsOnSpecialActive()
    {
        var endTime = Singleton.playerInfo.statistics.startGameTime.AddMinutes(timerInMinutes.Value);
        if (endTime > System.DateTime.Now)
        {
            overrideEnd = endTime;
            return true;
        }
        return false;
    }

    public override bool IsOnSale()
    {
        return justOnStart && IsOnSpecialActive() || base.IsOnSale();
    }

    /// <summary>
    /// An empty pack is never bought; otherwise every item must be bought or be a consumable, so a
    /// pack of one bought item and one consumable counts as bought.
    /// </summary>
    public override bool IsBought()
    {
        if (AllItemsInPack.Count == 0)
        {
            return false;
        }

        var result = true;
        for (int i = 0; i < AllItemsInPack.Count; i++)
        {
            result &= AllItemsInPack[i].IsBought() || AllItemsInPack[i] is ConsumableShopItem;
        }
        return result;
    }

    /// <summary>
    /// Overridden with an empty body, so the base Check does not run for packs.
    /// </summary>
    public override void Check()
    {
    }
}
