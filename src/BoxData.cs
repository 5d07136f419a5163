using System.Collections.Generic;
using System.Linq;
using Zenmetor.Localization;

/// <summary>
/// One possible content of a mystery box: a shop item or one of the numerics, in an amount, drawn
/// with a weight of chance against the box's other rows.
/// </summary>
public class BoxData : BaseData {
	public string box;
	public string item;
	public int amount = 1;
	public float chance = 1;
	public bool valuable;

	/// <summary>
	/// These items are currency or experience and are paid to the stats, not given as shop items.
	/// </summary>
	public static HashSet<string> numerics = new HashSet<string>() { "xp", "sc", "hc", "rp" };

	/// <summary>
	/// The rows of the box in data order; an unknown box gives an empty sequence.
	/// </summary>
	public static IEnumerable<BoxData> AllInBox(string box) {
		return Singleton.data.boxes.Values.Where(b => b.box == box);
	}

	/// <summary>
	/// Draws one row of the box at random, each row weighted by its chance.
	/// </summary>
	public static BoxData GetFromBox(string box) {
		List<BoxData> rows = AllInBox(box).ToList();
		float roll = UnityEngine.Random.Range(0f, rows.Sum(b => b.chance));
		foreach (BoxData row in rows) {
			roll -= row.chance;
			if (roll < 0) return row;
		}
		return rows.LastOrDefault();
	}

	public bool IsValuable() {
		return valuable;
	}

	/// <summary>
	/// The shop item id to give for a row that is not a numeric.
	/// </summary>
	public string GetItem() {
		return item;
	}

	public string GetItemName() {
		if (numerics.Contains(item)) {
			return Strings.GetStringFormat("{0} " + item.ToUpper(), amount);
		}
		var shopItem = Singleton.shopData.GetShopItem(GetItem()) as BaseShopItem;
		string name = shopItem != null ? shopItem.name : item;
		return amount > 1 ? amount + " x " + name : name;
	}
}
