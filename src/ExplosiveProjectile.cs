/*
 * Turns a projectile into a delayed explosive. OnCollision records each hit and, when Sticky,
 * freezes the body and parents it to what it struck. Start copies ActionDelay into timeout.
 * FixedUpdate then counts timeout down once the projectile has collided at least once, or while it
 * sits on the Ignore Raycast layer. When timeout reaches zero, FixedUpdate calls Action, which
 * spawns the effect, deals area damage, plays the sound, stops and hides the body, and clears
 * Active.
 */
using UnityEngine;

public class ExplosiveProjectile : GuidedProjectile
{
    // Effect what shall be spawned at the point of explode
    public GameObject EffectPrefab;
    // Some smoke visual effects, attached to the flying missile
    public GameObject Smoke;
    public float SmokeLifetime;

    /**
     * Area within we apply damage
     */
    public float ActionInnerRadius;
    /// <summary>
    /// Outer damage radius passed to Util.ExplosionDealsDamage; ActionInnerRadius is passed
    /// alongside it as the inner radius.
    /// </summary>
    public float ActionRadius = 7.5f;
    public float ActionDelay = 1.0f;
    /// <summary>
    /// Remaining fuse time. If ActionDelay is 0 or negative, Start leaves this at its default 0, so
    /// Action fires on the first qualifying FixedUpdate.
    /// </summary>
    public float timeout { get; private set; }
    public string ActionSound = string.Empty;

    // If the missile has any explosive action
    public float MinDamage = 50f;
    public float MaxDamage = 750f;
    public float DamageRandomness = 0.2f;
    public float MaxImpulse = 20.0f;
    public bool AutoAiming;
    public bool Sticky;

    // Last hit fields
    private Vector3 _lastHitPoint = Vector3.zero;
    private Vector3 _lastHitNormal = Vector3.up;
    private GameObject _lastHitObject = null;


    public ExplosiveProjectile()
    {
    }

    protected override void OnCollision(GameObject hitObject, Vector3 hitPoint, Vector3 hitNormal, CollisionMode collisionMode)
    {
        // The last hit is kept so Action can orient its effect by the surface normal, even though
        // the explosion itself is centered on the projectile's own position.
        _lastHitObject = hitObject;
        _lastHitPoint = hitPoint;
        _lastHitNormal = hitNormal;

        if (Sticky)
        {
            // Only the first hit on a non-kinematic body sticks. Once it is kinematic, later
            // collisions update the last-hit fields but never re-parent it.
            if (!rigidbody.isKinematic)
            {
                rigidbody.velocity = Vector3.zero;
                rigidbody.angularVelocity = Vector3.zero;
                rigidbody.isKinematic = true;

                //"Sticking" the missile to the object that it hit
                Util.SetParent(transform, hitObject.transform);
            }
        }
    }

    protected override void Awake()
    {
        base.Awake();
    }

    protected override void Start()
    {
        if (this.ActionDelay > 0f)
        {
            timeout = this.ActionDelay;
        }

        base.Start();
    }

    protected override void FixedUpdate()
    {
        if( Active )
        {
            // The countdown does not start until a collision has been counted, so an in-flight
            // missile never times out on its own. Ignore Raycast objects start counting at once.
            if (NumCollisions > 0 || gameObject.layer == LayerMask.NameToLayer("Ignore Raycast"))
            {
                timeout -= Time.fixedDeltaTime;
                // timeout may go below zero. Any value at or under 0 triggers Action.
                if (timeout <= 0f)
                {
                    Action();
                }
            }
        }

        base.FixedUpdate();
    }

    public virtual void Action()
    {
        // Stop smoke soon
        if( Smoke )
        {
            Smoke.transform.parent = transform.parent;
            Destroy( Smoke, SmokeLifetime );
        }

        // Create effect
        if (EffectPrefab)
        {
            var hitNormal = _lastHitNormal;
            // Downward components are dropped before up is added, so the effect never points below
            // the horizon. For example, a ceiling normal (0,-1,0) becomes (0,1,0), and a wall
            // normal (1,0,0) becomes (1,1,0) normalized, tilted 45 degrees.
            hitNormal.y = hitNormal.y < 0.0f ? 0.0f : hitNormal.y;
            hitNormal = (hitNormal + Vector3.up).normalized;

            var rotation = Quaternion.LookRotation(hitNormal);
            var effect = (GameObject)Instantiate(EffectPrefab, transform.position, rotation);

            var renderer = GetComponent<TrailRenderer>();
            if (renderer)
            {
                // With a trail, the object lingers for the trail's time instead of vanishing at
                // once. Destruction happens only inside the EffectPrefab branch.
                Destroy(base.gameObject, renderer.time);
            }
            else
            {
                Destroy(base.gameObject);
            }

            Destroy(effect.gameObject, 5.0f);
        }

        Util.ExplosionDealsDamage(MaxDamage, MinDamage, DamageRandomness, transform.position, ActionRadius, ActionInnerRadius, Source, this.Consumable, MaxImpulse
            , c => {
                return true;
            });

        if (ActionSound != string.Empty)
        {
            // The effect returned by GetEffect is disposed as soon as Play has been called.
            using (var effect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect(ActionSound))
            {
                if (effect != null)
                {
                    effect.Play(transform.position);
                }
            }
        }

        if (rigidbody && !rigidbody.isKinematic)
        {
            // Turning off collision detection and sleeping the body ends physics contacts for the
            // exploded projectile.
            rigidbody.detectCollisions = false;
            rigidbody.velocity = Vector3.zero;
            rigidbody.angularVelocity = Vector3.zero;
            rigidbody.Sleep();
        }

        // Disable all mesh renderers
        var meshes = GetComponentsInChildren<MeshRenderer>();
        foreach (var mesh in meshes)
        {
            mesh.enabled = false;
        }

        // Camera shake
        Scene.Camera.OnExplosion(transform.position);

        // Clearing Active keeps the FixedUpdate check above from calling Action again. It also
        // makes AbstractProjectile ignore further contacts.
        Active = false;
    }

}
