using UnityEngine;

// Damage from a blast, with the point it came from.
public class ExplosionInfo : DamageInfo
{
	public Vector3 epicenter;

	public ExplosionInfo(float damage, Character source, Vector3 momentum, Vector3 epicenter)
		: base(damage, Type.Explosion, source, momentum)
	{
		this.epicenter = epicenter;
	}
}
