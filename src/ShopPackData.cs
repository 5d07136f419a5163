/*
 * Each row names one item and its amount in a pack, and all rows that share a pack id make up that
 * pack. GetPackById collects those rows from Singleton.data.ftbPacks. GivePackItem grants one row
 * to the player. GetAllCommonItemsInPack resolves a pack's non-currency rows to shop items.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ShopPackData : BaseData {
	public string	pack;
    public string 	item;
    public int 	    amount = 1;
    public int	    isExclusive;
	
	public static List<ShopPackData> GetPackById(string pack) {
		var packs = Singleton.data.ftbPacks.Values.Where(b=>b.pack==pack);
        return packs.ToList();
    }

    /// <summary>
    /// Item ids treated as currencies: xp, sc, hc and rp are credited by amount instead of being
    /// looked up in the shop.
    /// </summary>
    public static HashSet<string> numerics = new HashSet<string>() { "xp", "sc", "hc", "rp" };

	public static void GivePackItem(ShopPackData item) {
		if (numerics.Contains(item.item)) {
            StatsSave.Controller stats = Singleton.playerInfo.stats;
            if (item.item == "xp") {
                stats.xp += item.amount;
            } else if (item.item == "sc") {
                stats.EarnMoney("soft", item.amount, "Shop", "BuyFTBPack", "CREDIT_GC_PURCHASE");
            } else if (item.item == "hc") {
                stats.EarnMoney("hard", item.amount, "Shop", "BuyFTBPack", "CREDIT_GC_PURCHASE");
            } else if (item.item == "rp") {
                stats.EarnRP(item.amount, "Shop", "BuyFTBPack");
            }
		} else {
            CommonShopItem commonItem = Singleton.shopData.GetShopItem(item.item) as CommonShopItem;
            // Non-currency items are given once per unit, so an amount of 3 calls Give three times
            // and an amount of 0 gives nothing.
            for (int i = 0; i < item.amount; i++) {
                commonItem.Give();
            }
		}
	}

    public static List<CommonShopItem> GetAllCommonItemsInPack(string id) {
        List<CommonShopItem> shopItems = new List<CommonShopItem>();

        var list = ShopPackData.GetPackById(id);

        if (list != null)
        {
            for (int i = 0; i < list.Count; i++)
            {
                ShopPackData dataItem = list[i];
                //item is not currency
                if (!numerics.Contains(dataItem.item))
                {
                    // The as cast yields null for items that are not CommonShopItem, and those
                    // rows are left out.
                    CommonShopItem ct = Singleton.shopData.GetShopItem(dataItem.item) as CommonShopItem;
                    if (ct != null)
                        shopItems.Add(ct);
                }
            }
        }

        return shopItems;
    }

}
