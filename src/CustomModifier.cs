using UnityEngine;

// A named modifier the weapon switches on and off by name. "stun" (shooting at a human bot) makes
// the weapon's shocks twice as likely and twice as long.
public class CustomModifier : WeaponModifier
{
	public string modifierName { get; private set; }

	public void Init(string name)
	{
		modifierName = name;
	}

	public void Release()
	{
		if (_weapon)
		{
			_weapon.OnModifierDestroy(this);
			_weapon = null;
		}
		Destroy(this);
	}

	public override float GetShockChanceModifier() { return modifierName == "stun" ? 2 : 1; }
	public override float GetShockDurationModifier() { return modifierName == "stun" ? 2 : 1; }
}
