using UnityEngine;

// A projectile hit: the damage info plus where and what it hit and the weapon's hit chances,
// rolled once when the hit is made.
public class HitInfo : DamageInfo
{
	public WeaponData.AmmoType ammoType;
	public float criticalMod;
	public Vector3 hitPoint;
	public GameObject hitObject;
	public float weakSpotDistance;

	public HitInfo(float damage, Type type, WeaponData.AmmoType ammoType, Character source, Vector3 momentum,
		float stunChance, float stunTime, float painChance, float criticalMod, Vector3 hitPoint,
		GameObject hitObject = null, float impulse = 0, float weakSpotDistance = 0)
		: base(damage, type, source, momentum)
	{
		this.ammoType = ammoType;
		this.stunned = stunChance > 0 && Util.Chance(stunChance);
		this.pained = painChance > 0 && Util.Chance(painChance);
		this.criticalMod = criticalMod;
		this.hitPoint = hitPoint;
		this.hitObject = hitObject;
		this.weakSpotDistance = weakSpotDistance;
	}
}
