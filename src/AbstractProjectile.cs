using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Base for rigidbody projectiles. Besides the physics contacts, it raycasts along the path between
/// physics steps, so fast projectiles can't tunnel through thin colliders.
/// </summary>
public class AbstractProjectile : MonoBehaviourExt
{
    protected enum CollisionMode
    {
        Primitive,
        Trajectory,
        Velocity
    }

    // Lifetime of the projectile in seconds
    public float MaxLifeTime = 60.0f;
    // Number of seconds the projectile has been alive
    private float _lifeTime;
    public float LifeTime
    {
        get { return _lifeTime; }
    }

    // Number of physics frames the projectile has been alive
    private int _numUpdateFrames;
    public int NumUpdateFrames
    {
        get { return _numUpdateFrames; }
    }

    // Number of collisions the projectile has had within it's lifetime
    private int _numCollisions;
    public int NumCollisions
    {
        get { return _numCollisions; }
    }

    // Number of hitable collisions the projectile has had within it's lifetime
    private int _numHitableCollisions;
    public int NumHitableCollisions
    {
        get { return _numHitableCollisions; }
    }

    // Linear velocity in the last update frame
    private Vector3 _prevVel = Vector3.zero;
    // Position in the last update frame
    private Vector3 _prevPos = Vector3.zero;

    // Rigidbody of the projectile
    private Rigidbody _rigidbody;
    // Collider of the projectile
    private Collider _collider;
    // All colliders to ingore within a collision
    private HashSet<Collider> _ignoreCollisions = new HashSet<Collider>();
    public HashSet<Collider> IgnoreCollisions
    {
        get { return _ignoreCollisions; }
    }
    // Last and actual collision hit position
    private Vector3 _hitPoint = Vector3.zero;
    // ...normal direction of hit force
    private Vector3 _hitNormal = Vector3.up;

	// Last hit object
	private GameObject _hitObject;

    /*
     * Allows to apply a custom gravity to the projectile
     */
    public float CustomGravity;

    public Character Source
    { get; set; }

    public Consumable Consumable
    { get; set; }

    public Vector3 PrevPos
    {
        get { return _prevPos; }
    }

    public Vector3 PrevVel
    {
        get { return _prevVel; }
    }

    public bool Active
    { get; set; }

    protected virtual void OnCollision(GameObject hitObject, Vector3 hitPoint, Vector3 hitNormal, CollisionMode collisionMode)
    {

    }

    protected virtual void Awake()
    {
        LogTo("Other.Projectile");

        _rigidbody = base.rigidbody;
        _collider = base.GetComponentInChildren<Collider>();
    }

    protected virtual void Start()
    {
        // With custom gravity, Unity's own gravity is turned off so the two don't add up.
        if( CustomGravity != 0f )
        {
            _rigidbody.useGravity = false;
        }

        _prevPos = transform.position;
        Active = true;
    }

    protected virtual void Update()
    {

    }

    protected virtual void FixedUpdate()
    {
        if( !Active )
        { return; }

        _lifeTime += Time.fixedDeltaTime;
        // The lifetime counts physics steps only while Active, so the time spent inactive doesn't
        // count.
        if( _lifeTime >= MaxLifeTime )
        {
            Active = false;
            Destroy( this.gameObject );
            return;
        }

        if( CustomGravity != 0f && _rigidbody )
        {
            // Multiplying by mass makes CustomGravity an acceleration, the same for any projectile
            // mass; negative values pull down.
            _rigidbody.AddForce(new Vector3(0f, CustomGravity, 0f) * _rigidbody.mass);
        }

        FixedUpdateCollision();
    }

    void OnCollisionEnter(Collision collision)
    {
        // Contacts after deactivation or while disabled are dropped, so OnCollision doesn't fire
        // again after an explosion.
        if( !Active || !enabled )
        {
            return;
        }

        if( 0 < collision.contacts.Length )
        {
			_hitObject = collision.collider.gameObject;
            _hitPoint = collision.contacts[0].point;
            _hitNormal = collision.contacts[0].normal;

            _numCollisions++;
            OnCollision(_hitObject, _hitPoint, _hitNormal, CollisionMode.Primitive );

            // If we hit an 'actual' hitable object
            if( (1 << collision.collider.gameObject.layer & Const.MaskAllHitable) != 0 )
            {
                // And this is our first actual hit
                if( _numHitableCollisions == 0 )
                {
                    // Stop it from moving
                    if( !_rigidbody.isKinematic )
                    { _rigidbody.velocity = Vector3.zero; }
                }

                _numHitableCollisions++;
            }
        }
    }

    private void FixedUpdateCollision()
    {
        // Cache number of collisions, to be able to identify if we had a collision within this frame
        int numCollisionsBefore = _numCollisions;
        // If this is not the first frame...
        if (0 < _numUpdateFrames)
        {
            // Calculate the trajectory vector
            var trajectory = transform.position - _prevPos;

            // Collision check for fast moving rigidbodies and layer massks that have physics enabled on them
            if (trajectory.magnitude > float.Epsilon && gameObject.layer != LayerMask.NameToLayer("Ignore Raycast"))
            {
                // Create a temporary ray for our trajectory
                var ray = new Ray(_prevPos, trajectory);
                // The raycast runs the full distance moved since the last physics frame, so hits
                // that fell between two frames are still found.
                var distance = trajectory.magnitude;
                
                // Ray's constructor already normalizes the direction, and this call only
                // normalizes a copy, so the ray is unchanged.
                ray.direction.Normalize();

                // Collect all hit informations on the trajectory
                var hits = Physics.RaycastAll(ray, distance, Const.MaskHitByProjectile);

                // Find all hits that are closer than the real collision point. They are also not allowed to collide with our own collider ;-)
                bool hasHit = false;
                RaycastHit hit = new RaycastHit();
                hit.distance = Mathf.Infinity;

                // RaycastAll returns hits in no fixed order, so the closest one is picked here,
                // skipping our own hierarchy and ignored colliders.
                foreach (var raycastHit in hits)
                {
                    // Collided with this object ?
                    if (raycastHit.collider.transform.root.gameObject == this.gameObject)
                        continue;
					
					// Collided with an ignored collider ?
					if ( _ignoreCollisions.Contains( raycastHit.collider ) )
						continue;

                    hasHit = true;

                    // If this hit is closer than all previous hits... save it away
                    if ( hit.distance > raycastHit.distance)
                        hit = raycastHit;
                }
                
                // Handle missile collision at low frame rates
                if (hasHit)
                {
					// Update to actual hit informations
					_hitObject = hit.collider.gameObject;
					_hitPoint = hit.point;
					_hitNormal = hit.normal;

                    // Moves the projectile back out of the surface by the collider's
                    // half-diagonal, so it doesn't start the next frame inside the object it hit.
                    transform.position = (hit.point + (hit.normal * _collider.bounds.extents.magnitude));

					OnCollision( _hitObject, _hitPoint, _hitNormal, CollisionMode.Trajectory );

					// Handle bounciness
					if( Active )
					{
                        var bouncyness = _collider.material.bounciness;
                        var other_bounciness = hit.collider.material.bounciness;
                        // The average is the Average combine mode; the switch below replaces it
                        // for Maximum, Minimum and Multiply. Example: 0.4 and 0.8 give 0.6 on
                        // average, 0.32 when multiplied.
                        var b = ((bouncyness + other_bounciness) / 2f);
                        switch (_collider.material.bounceCombine)
                        {
                            case PhysicMaterialCombine.Maximum:
                                b = Mathf.Max(bouncyness, other_bounciness);
                                break;

                            case PhysicMaterialCombine.Minimum:
                                b = Mathf.Min(bouncyness, other_bounciness);
                                break;

                            case PhysicMaterialCombine.Multiply:
                                b = bouncyness * other_bounciness;
                                break;
                        }


                        var friction = _collider.material.dynamicFriction;
                        var other_friction = hit.collider.material.dynamicFriction;
                        var f = ((friction + other_friction) / 2);
                        switch (_collider.material.frictionCombine)
                        {
                            case PhysicMaterialCombine.Maximum:
                                f = Mathf.Max(friction, other_friction);
                                break;

                            case PhysicMaterialCombine.Minimum:
                                f = Mathf.Min(friction, other_friction);
                                break;

                            case PhysicMaterialCombine.Multiply:
                                f = friction * other_friction;
                                break;
                        }


                        // OnCollision may have made the body kinematic; then the velocity is left
                        // as is, and only the counters below change.
                        var velocity_normal = hit.normal * Vector3.Dot(hit.normal, _rigidbody.velocity);
                        var velocity_plane = _rigidbody.velocity - velocity_normal;
                        if (!_rigidbody.isKinematic)
                        { _rigidbody.velocity = -velocity_normal * b + velocity_plane * (1f - Mathf.Clamp01(f)); }

						// Track collisions
						++_numCollisions;

						// If we hit an 'actual' hitable object
						if( (1 << hit.collider.gameObject.layer & Const.MaskAllHitable) != 0 )
						{
							// And this is our first actual hit
							if( _numHitableCollisions == 0 )
							{
								// Stop it from moving
								if( !_rigidbody.isKinematic )
								{ _rigidbody.velocity = Vector3.zero; }
							}

							_numHitableCollisions++;
						}
					}
                }
            }
        }

        // No collision took place, be tolerant and perform additional, less accurate collision detection (i.e. raycast in fly direction)
        if (Active && numCollisionsBefore == _numCollisions)
        {
            // The fallback only runs when velocity turned back on itself since the last frame,
            // which means the physics engine bounced the body and no hit was recorded.
            if (Vector3.Dot(_rigidbody.velocity, _prevVel) < 0 ) //It always needs to be close to -1...
            {
                // Raycast in the normalized velocity direction of our rigidbody
                var ray = new Ray(transform.position, -_rigidbody.velocity.normalized);
                // Twice the distance covered in one physics step. Example: 50 m/s at 0.02 s gives
                // a 2 m ray.
                var distance = _rigidbody.velocity.magnitude * Time.fixedDeltaTime * 2;//solves weapon-not-hitting-kinematic-rigidbody-bug

                RaycastHit[] hits = Physics.RaycastAll(ray, distance, Const.MaskHitByProjectile);
                bool hasHit = false;
                RaycastHit hit = new RaycastHit();
                hit.distance = Mathf.Infinity;

                foreach (var raycastHit in hits)
                {
                    // Collided with this object ?
                    if (raycastHit.collider.transform.root.gameObject == this.gameObject)
                        continue;

					// Collided with an ignored collider ?
					if ( _ignoreCollisions.Contains( raycastHit.collider ) )
						continue;

                    hasHit = true;

                    // If this hit is closer than all previous hits... save it away
                    if (hit.distance > raycastHit.distance)
                        hit = raycastHit;
                }

                if (hasHit)
                {
                    // Track collisions
                    ++_numCollisions;

					// Update to actual hit informations
					_hitObject = hit.collider.gameObject;
					_hitPoint = hit.point;
					_hitNormal = hit.normal;

                    transform.position = _hitPoint;
					OnCollision( _hitObject, _hitPoint, _hitNormal, CollisionMode.Velocity );
                }
            }
        }

        // Save velocity for next frame...
        _prevVel = _rigidbody.velocity;

        // Keeps _prevPos at most 1 unit behind the current position, so the next trajectory ray
        // starts no more than 1 unit back. Example: a 3 unit move moves _prevPos 2 units forward.
        var dist = transform.position - _prevPos;
        if( dist.magnitude > 1f )
        {
            _prevPos = _prevPos + dist.normalized * (dist.magnitude - 1f);
        }

        _numUpdateFrames++;
    }

	public static GameObject Create( GameObject prefab, Vector3 position, Vector3 velocity, Character owner, Consumable consumable )
    {
        var go = (GameObject) Instantiate( prefab, position, Quaternion.identity );
        // Parenting happens after Instantiate, so the position is set again to keep it in world
        // space.
        go.transform.parent = Scene.Groups.Projectiles;
        go.transform.position = position;
        go.rigidbody.velocity = velocity;
        var projectile = go.GetComponent<AbstractProjectile>();
        if( projectile )
        {
            // Only the owner's enabled colliders are ignored, both by the physics engine and by
            // the raycast checks; colliders enabled later are not covered.
            foreach( var other in owner.gameObject.GetComponentsInChildren<Collider>().Where( c => c.enabled ) )
            {
                projectile.IgnoreCollisions.Add( other );
                Physics.IgnoreCollision( go.collider, other );
            }

            projectile.Source = owner;
            projectile.Consumable = consumable;
        }

        return go;
    }

    private void ImpactDamage( GameObject obj, Vector3 hitPoint )
    {
        var character = Util.FindComponentUpwards<Character>(obj);
        if( character )
        {
            character.DeferredDamage(new HitInfo(base.rigidbody.velocity.magnitude, 
                                                DamageInfo.Type.Bullet, 
                                                WeaponData.AmmoType.Jacketed, 
                                                Source, 
                                                base.rigidbody.velocity,
                                                0f, 
                                                0f, 
                                                100f, 
                                                1f, 
                                                hitPoint, 
                                                obj, 
                                                50.0f,
                                                0f ));
        }
    }
}
