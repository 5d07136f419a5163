// The costume's weapon power-up: factors set by the player from the costume's bonuses (and the
// golden drones' ammo).
public class PowerupModifier : WeaponModifier
{
	/// <summary>
	/// Null until an ammo type is assigned; GetAmmunitionModifier hands it back as it stands, null
	/// included.
	/// </summary>
	public WeaponData.AmmoType? ammunition;
	/// <summary>
	/// Each factor starts at 1 and the matching getter below returns it unchanged; nothing here
	/// clamps or combines the factors.
	/// </summary>
	public float heatReductionModifier = 1;
	public float accuracyModifier = 1;
	public float damageToHumansModifier = 1;
	public float damageToRobotsModifier = 1;
	public float damageToCoversModifier = 1;
	public float rateOfFireModifier = 1;

	public override WeaponData.AmmoType? GetAmmunitionModifier() { return ammunition; }
	/// <summary>
	/// The heat reduction factor is what answers the heat reduce speed query.
	/// </summary>
	public override float GetHeatReduceSpeedModifier() { return heatReductionModifier; }
	public override float GetAccuracyModifier() { return accuracyModifier; }
	public override float GetDamageToHumansModifier() { return damageToHumansModifier; }
	public override float GetDamageToRobotsModifier() { return damageToRobotsModifier; }
	public override float GetDamageToCoversModifier() { return damageToCoversModifier; }
	public override float GetRateOfFireModifier() { return rateOfFireModifier; }
}
