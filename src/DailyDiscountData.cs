using System.Collections.Generic;

/// <summary>
/// One-time discount on a weapon after a daily mission, keyed by the weapon's shop item id.
/// discounts lists fractions of the base price by tier, the first entry for tier 1.
/// </summary>
public class DailyDiscountData : BaseData {
	public string discounts;

	public float GetDiscount(int tier) {
		List<string> list = Util.HumanListToList(discounts);
		if (tier < 1 || tier > list.Count) return 0f;
		return Util.ConvertGeneric<float>(list[tier - 1]);
	}
}
