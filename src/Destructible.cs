/*
 * Keeps a scene object's hit points and lists it with the Scene from Start until OnDestroy.
 * OnDamage caps each hit at the points left and adds the amount taken to the hive's and the
 * source's cover-damage counters, split by whether the source is an enemy. When the points reach
 * zero, it tells the enclosing Cover and the score. Subclasses can change the priority and the
 * damage check.
 */
using UnityEngine;

// Something in the scene that bullets, blasts and shocks wear down: cover walls, barrels, crates.
public class Destructible : MonoBehaviour
{
	public enum Priority
	{
		BeforeEffects,
		AfterEffects
	}

	public float maxHitPoints = 100;
	public bool isVulnerableToPlayerWeapon = true;

	public float hitPoints { get; protected set; }

	public Vector3 center
	{
		get { return GetBounds().center; }
	}

	protected virtual void Awake()
	{
		hitPoints = maxHitPoints;
	}

	protected virtual void Start()
	{
		Scene.AddDestructible(this);
	}

	protected virtual void OnDestroy()
	{
		Scene.RemoveDestructible(this);
	}

	public virtual Priority GetDestructiblePriority()
	{
		return Priority.BeforeEffects;
	}

	public virtual bool CanBeDamaged(HitInfo hitInfo)
	{
		return !IsDestroyed();
	}

	public bool IsDestroyed()
	{
		return hitPoints <= 0;
	}

	public virtual void OnDamage(DamageInfo info)
	{
		if (IsDestroyed())
		{
			return;
		}

		// Capping keeps overkill out of the counters: with 30 points left, a 50 hit counts 30 and
		// leaves 0.
		float damage = Mathf.Min(hitPoints, info.damage);
		hitPoints -= damage;

		// damage to covers is counted apart from damage to characters
		if (Scene.Exists() && Scene.Hive)
		{
			if (info.source != null && info.source.IsEnemy())
				Scene.Hive.realDamageCover += damage;
			else
				Scene.Hive.dealtDamageCover += damage;
		}
		if (info.source != null)
		{
			info.source.dealtDamageCover += damage;
		}

		// Because of the early return above, only the hit that brings the points to zero reports
		// the destruction.
		if (IsDestroyed())
		{
			Cover cover = Util.FindComponentUpwards<Cover>(gameObject);
			if (cover != null && Scene.Exists() && Scene.Score)
			{
				Scene.Score.OnDestructibleWasDestroyed(cover);
			}
			if (cover != null)
			{
				cover.OnDestructibleDestroyed(this);
			}
		}
	}

	public Bounds GetBounds()
	{
		Collider[] colliders = GetComponentsInChildren<Collider>();
		// With no colliders, the bounds are a zero-size box at the transform, so center is the
		// object's position.
		if (colliders.Length == 0)
		{
			return new Bounds(transform.position, Vector3.zero);
		}
		Bounds bounds = colliders[0].bounds;
		for (int i = 1; i < colliders.Length; i++)
		{
			bounds.Encapsulate(colliders[i].bounds.min);
			bounds.Encapsulate(colliders[i].bounds.max);
		}
		return bounds;
	}
}
