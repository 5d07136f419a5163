using UnityEngine;

// What a hit or blast does to a character or a destructible.
public class DamageInfo
{
	public enum Type
	{
		Bullet,
		Explosion,
		Elemental,
		Impact
	}

	public float damage;
	// the damage after the target's modifiers, set by the target
	public float actualDamage;
	public Type type;
	public Character source;
	public Vector3 momentum;
	public bool stunned;
	public bool pained;

	public DamageInfo(float damage, Type type, Character source, Vector3 momentum)
	{
		this.damage = damage;
		this.actualDamage = damage;
		this.type = type;
		this.source = source;
		this.momentum = momentum;
	}
}
