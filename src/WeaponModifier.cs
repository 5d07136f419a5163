/*
 * Base component whose hooks all return neutral values. It registers with the Weapon on the same
 * object when it wakes and unregisters when destroyed, so the weapon's set of modifiers follows
 * the component's lifetime. For ammunition, a null result means no change, every current type may
 * be overridden, and the shot effect is null.
 */
using UnityEngine;
using Zenmetor.SoundManager;

// A component on a weapon's object that scales its stats; the weapon multiplies together the
// factors of all its modifiers. Every factor is 1 (no change) unless a subclass says otherwise.
public class WeaponModifier : MonoBehaviour
{
	protected Weapon _weapon;

	/// <summary>
	/// A subclass that overrides Awake or OnDestroy must call the base version, or the weapon is
	/// never told of the add or the removal.
	/// </summary>
	protected virtual void Awake()
	{
		_weapon = GetComponent<Weapon>();
		// UnityEngine.Object's bool test is false for null or a destroyed object, so a modifier on
		// an object with no Weapon does nothing.
		if (_weapon)
		{
			_weapon.OnModifierAdd(this);
		}
	}

	protected virtual void OnDestroy()
	{
		if (_weapon)
		{
			_weapon.OnModifierDestroy(this);
		}
	}

	public virtual WeaponData.AmmoType? GetAmmunitionModifier() { return null; }
	public virtual bool CanOverrideAmmunition(WeaponData.AmmoType current) { return true; }
	public virtual ISoundEffect GetShotEffect() { return null; }

	public virtual float GetReloadingTimeModifier() { return 1; }
	public virtual float GetCriticalMultiplierModifier() { return 1; }
	public virtual float GetAccuracyModifier() { return 1; }
	public virtual float GetNumPelletsModifier() { return 1; }
	public virtual float GetMuzzleVelocityModifier() { return 1; }
	public virtual float GetDamageToHumansModifier() { return 1; }
	public virtual float GetDamageToCoversModifier() { return 1; }
	public virtual float GetDamageToRobotsModifier() { return 1; }
	public virtual float GetShockChanceModifier() { return 1; }
	public virtual float GetShockDPSModifier() { return 1; }
	public virtual float GetShockDurationModifier() { return 1; }
	public virtual float GetRateOfFireModifier() { return 1; }
	public virtual float GetBurstNumShotsModifier() { return 1; }
	public virtual float GetBurstRateOfFireModifier() { return 1; }
	public virtual float GetMaxAmmoModifier() { return 1; }
	public virtual float GetAmmoClipModifier() { return 1; }
	public virtual float GetHeatReduceSpeedModifier() { return 1; }
	public virtual float GetHeatPerShotModifier() { return 1; }
}
