/*
 * Tracks hit points for an environment piece whose element renderers stay hidden until HitInfo
 * damage drains its hit points to zero. Destruction then hides the cap collider's decals, swaps
 * its physics material, spawns a timed effect, shows the elements and removes this component.
 */
using UnityEngine;

public class DestructibleEnvironment : Destructible
{
    public GameObject[] elements;

    public Collider      capCollider;
    public PhysicMaterial destructedMaterial;
    public GameObject    destructionEffect;

    float _hitPoints;

    protected override void Start()
    {
        _hitPoints = maxHitPoints;
        foreach (var element in elements)
        {
            element.renderer.enabled = false;
        }
        base.Start();
    }

	public override Priority GetDestructiblePriority()
	{
        return Priority.AfterEffects;
	}

    void Damage(HitInfo hitInfo)
    {
        // Damage is clamped to the remaining hit points: with 30 left, a 50 hit records
        // actualDamage 30.
        hitInfo.actualDamage = Mathf.Min(_hitPoints, hitInfo.damage);
        _hitPoints -= hitInfo.actualDamage;
        if (_hitPoints <= 0)
        {
            if (capCollider)
                Scene.EffectsManager.HideDecals(capCollider.gameObject);

            if (capCollider && destructedMaterial)
                capCollider.material = destructedMaterial;

            if (destructionEffect)
            {
                var effect = Instantiate(destructionEffect, transform.position, transform.rotation) as GameObject;
                // The spawned effect is destroyed after the prefab particle system's start
                // lifetime.
                Destroy(effect, destructionEffect.particleSystem.startLifetime);
            }

            foreach (var element in elements)
            {
                element.renderer.enabled = true;
            }

            // Only this component is removed, so the GameObject and its now visible elements stay
            // in the scene.
            Destroy(this);
        }
    }

	public override void OnDamage(DamageInfo damageInfo)
	{
		if (damageInfo is HitInfo) Damage(damageInfo as HitInfo);
        base.OnDamage(damageInfo);
	}
}
