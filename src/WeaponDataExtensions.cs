using Zenmetor.Localization;

public static class WeaponDataExtensions {
	/// <summary>
	/// The id of the shop group that lists the weapons of this type.
	/// </summary>
	public static string ToShopGroupName(this WeaponData.Type type) {
		return type.ToString().ToLower();
	}

	public static string ToSpriteName(this WeaponData.Type type) {
		return "WeaponType" + type;
	}

	public static string ToLocalizedName(this WeaponData.Type type, bool plural) {
		return Strings.GetString(type.ToString().ToUpper() + (plural ? "S" : string.Empty));
	}

	public static string ToLocalizedName(this WeaponData.AmmoType ammo) {
		return Strings.GetString(ammo.ToString().ToUpper());
	}
}
