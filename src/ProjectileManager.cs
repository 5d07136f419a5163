/*
 * Spawns bullet-style projectiles from a fixed pool and drives the fire timing of registered
 * firearms. Init must run first: it creates one hidden GameObject per slot and the trail arrays,
 * and Update does nothing until it has. Each frame Update splits the frame into sub-steps bounded
 * by the cooldown of the triggered firearm due next. It moves projectiles and calls Generate when
 * that cooldown reaches zero; Generate fills the next ring slot, or spawns a physics prefab for
 * launchers. Update then linecasts each projectile's path for the frame to resolve hits, ricochets
 * and penetration, and finally positions the tracer meshes and trail line renderers, whose state
 * lives in arrays indexed by the same slot as _projectiles.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Projectile manager.
/// </summary>
public class ProjectileManager : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Velocity factor applied on each over-penetrating hit, so a speed of 400 becomes 300 after
    /// one hit and 225 after two.
    /// </summary>
    private const float PiercingDecelerationRate = 0.75f;
    /// <summary>
    /// On a ricochet the velocity part along the surface is scaled by this factor.
    /// </summary>
    private const float BouncingFriction = 0.55f;
    /// <summary>
    /// On a ricochet the velocity part along the normal is scaled by this factor and reversed; a
    /// velocity of (10,-10,0) hitting floor normal (0,1,0) becomes (5.5,4.5,0).
    /// </summary>
    private const float BouncingRestitution = 0.45f;
    /// <summary>
    /// After a ricochet the tracer tail (startPos) stays put for this many seconds, then follows
    /// the projectile.
    /// </summary>
    private const float MaxRicochetTime = 0.15f;
    /// <summary>
    /// Capacity of each slot's row in _trailVertices; once a row is full, no more trail points are
    /// added for that slot.
    /// </summary>
    private const int MaxTrailVertices = 16;

	#endregion

	#region Properties

    /// <summary>
    /// Sizes the pool and every parallel array in Init, and bounds each loop in Update, so it must
    /// not change after Init.
    /// </summary>
    public int MaxProjectiles = 32;
    /// <summary>
    /// Seconds a pool slot stays enabled after Generate; Update also uses it as the reference point
    /// when working out a trail's age.
    /// </summary>
    public float MaxLifeTime = 2.0f;

    #endregion

	#region Members

    /// <summary>
    /// Trail and bullet look for one ammunition type, picked in Generate by the first entry whose
    /// type matches firearm.ammunition. Each "0" color and width is used when the trail is new and
    /// each "1" value once trailLifeTime has passed; Update blends between them.
    /// </summary>
    [Serializable]
    public class AmmoMaterial
    {
        public WeaponData.AmmoType type;
        public Material bulletMaterial;
        public Material trailMaterial;
        public Color trailStartColor0 = Color.white;
        public Color trailStartColor1 = Color.white;
        public Color trailEndColor0 = Color.black;
        public Color trailEndColor1 = Color.black;
        public float trailStartWidth0 = 0.01f;
        public float trailStartWidth1 = 0.01f;
        public float trailEndWidth0 = 0.01f;
        public float trailEndWidth1 = 0.01f;
        /// <summary>
        /// Seconds of age over which the trail fades; Update divides by it and turns the line
        /// renderer off once the fade is almost complete.
        /// </summary>
        public float trailLifeTime = 1.0f;
        public float trailAnimationSpeed = 1.0f;
        /// <summary>
        /// Texture repeats per unit of trail length, applied through mainTextureScale.
        /// </summary>
        public float trailTextureScale = 0.25f;
        /// <summary>
        /// Exponents for the fade curves; a fade value of 0.75 with power 0.5 gives about 0.87, so
        /// colors move more slowly toward their "1" values early on.
        /// </summary>
        public float trailColorFadePower = 0.5f;
        public float trailWidthFadePower = 1.0f;
    }

    /// <summary>
    /// Prefab that Generate instantiates for launcher weapons whose data.ammunition matches type.
    /// </summary>
    [Serializable]
    public class AmmoObject
    {
        public WeaponData.AmmoType type;
        public GameObject prefab;
    }

    /// <summary>
    /// A pool slot, held by value in _projectiles, so the code writes through
    /// _projectiles[p].field; any local copy would not change the pool.
    /// </summary>
    public struct Projectile
    {
        public GameObject gameObject;
        public MeshFilter meshFilter;
        public MeshRenderer meshRenderer;
        public LineRenderer lineRenderer;

        public bool enabled;
        public float lifeTimeLeft;

        /// <summary>
        /// Tail of the drawn tracer; set at spawn and moved to the bounce point after a ricochet.
        /// </summary>
        public Vector3 startPos;
        /// <summary>
        /// Position at the start of the frame and the start point of that frame's linecast.
        /// </summary>
        public Vector3 prevPos;
        public Vector3 pos;
        public Vector3 vel;

        /// <summary>
        /// Counts ricochets and penetrations; a value above zero starts the ricochet timer in
        /// Update and limits further penetration.
        /// </summary>
        public int collisions;

        public float ricochetTime;

        public Firearm source;

        /// <summary>
        /// Layer mask for this slot's linecast, chosen in Generate from whether the owner is the
        /// player or a friendly character.
        /// </summary>
        public int collisionMask;

        /// <summary>
        /// Last thing hit, kept so that one collider, character or destructible is not handled
        /// twice while the projectile passes through it.
        /// </summary>
        public Vector3 lastCollisionPos;
        public Collider lastCollider;
        public Character lastCharacter;
        public Destructible lastDestructible;
    }

    /// <summary>
    /// Per-collider component lookups, filled lazily in Update and kept in _colliderMap so
    /// GetComponent searches are not repeated on later hits.
    /// </summary>
    private class ColliderData
    {
        /// <summary>
        /// Character found on the collider's own GameObject; the hitbox check in Update reads it.
        /// </summary>
        public Character siblingCharacterComponent;

        /// <summary>
        /// Character found by searching upward from the collider; a null result is looked up again
        /// on the next hit.
        /// </summary>
        public Character parentCharacterComponent;

        public Destructible destructible;
    }

    /// <summary>
    /// Mesh and material given to every pool slot in Init; DefaultMaterial is also the bullet
    /// material when no AmmoMaterial supplies one.
    /// </summary>
    public Mesh DefaultMesh;
    public Material DefaultMaterial;
    public AmmoMaterial[] AmmoMaterials;
    public AmmoObject[] AmmoObjects;

    /// <summary>
    /// Registered firearms, null when there are none; Update picks among them to decide when to
    /// fire.
    /// </summary>
    private Firearm[] _generators = null;
    /// <summary>
    /// The pool; Generate reuses its slots in ring order through _nextProjectileID.
    /// </summary>
    private Projectile[] _projectiles = null;

    /// <summary>
    /// Per slot, the AmmoMaterials index written when Generate starts a trail; Update skips trails
    /// whose index is -1.
    /// </summary>
    private int[] _trailAmmoIndices = null;
    private float[] _trailLengths = null;
    /// <summary>
    /// Firearm tracerWidth captured at spawn, so the trail width does not follow later changes to
    /// the firearm.
    /// </summary>
    private float[] _trailTracerWidth = null;
    /// <summary>
    /// Row p holds the trail points of slot p, and _numTrailVertices[p] says how many of them are
    /// in use.
    /// </summary>
    private Vector3[,] _trailVertices = null;
    private int[] _numTrailVertices = null;

    /// <summary>
    /// Count of enabled slots; Generate clamps it at MaxProjectiles.
    /// </summary>
    private int _numActiveProjectiles = 0;
    /// <summary>
    /// Slot that Generate writes next; it wraps to 0, so the oldest slot is overwritten even if it
    /// is still flying.
    /// </summary>
    private int _nextProjectileID = 0;

    /// <summary>
    /// Set at the end of Init; Update returns at once until then.
    /// </summary>
    private bool _isInitialized = false;

    private Dictionary<Collider, ColliderData> _colliderMap = new Dictionary<Collider, ColliderData>();

    #endregion

    #region Methods

    /// <summary>
    /// Returns a copy of the slot struct; id is the slot index also passed to
    /// firearm.OnCreateProjectile, and it must be within 0..MaxProjectiles-1 after Init.
    /// </summary>
    public Projectile GetProjectileById(int id)
    {
        return this._projectiles[id];
    }

    /// <summary>
    /// Returns the unsigned angle between v1 and v2 in degrees, given a sign by which side of axis
    /// their cross product falls. Parallel vectors keep a positive sign. The out-of-range dot
    /// products fall back to 0 and 180.
    /// </summary>
    public static float GetAngle(Vector3 v1, Vector3 v2, Vector3 axis)
    {
        // The dot product equals the cosine only for unit vectors; for example v1=(1,0,0),
        // v2=(0,1,0) and axis=(0,0,1) give 90, and axis=(0,0,-1) gives -90.
        float dirAngle = Vector3.Dot(v1, v2);

        if (dirAngle > 1.0f)
        {
            dirAngle = 0.0f;
        }
        else if (dirAngle < -1.0f)
        {
            dirAngle = 180.0f;
        }
        else
        {
            dirAngle = Mathf.Rad2Deg * Mathf.Acos(dirAngle);
        }

        Vector3 cross = Vector3.Cross(v1, v2);

        // A near-zero cross product means the vectors are parallel or opposite, so there is no
        // side to take a sign from.
        if (!Mathf.Approximately(cross.sqrMagnitude, 0.0f))
        {
            dirAngle *= Mathf.Sign(Vector3.Dot(cross, axis));
        }

        return dirAngle;
    }

	#endregion

	#region Methods

    /// <summary>
    /// Builds the pool: each slot gets its own GameObject with a MeshFilter, MeshRenderer and
    /// LineRenderer, all hidden until Generate enables them. It must run before Update does any
    /// work.
    /// </summary>
    public void Init()
    {
        this._projectiles = new Projectile[this.MaxProjectiles];

        for (int i = 0; i < this.MaxProjectiles; ++i)
        {
            this._projectiles[i].gameObject = new GameObject(string.Format("Projectile_{0}", i));
            // Pool objects sit at the scene root, so moving the manager does not move them.
            this._projectiles[i].gameObject.transform.parent = null;
            this._projectiles[i].meshFilter = this._projectiles[i].gameObject.AddComponent<MeshFilter>();
            this._projectiles[i].meshFilter.mesh = this.DefaultMesh;
            this._projectiles[i].meshRenderer = this._projectiles[i].gameObject.AddComponent<MeshRenderer>();
            this._projectiles[i].meshRenderer.material = this.DefaultMaterial;
            this._projectiles[i].meshRenderer.transform.localScale = Vector3.one;
            this._projectiles[i].meshRenderer.enabled = false;

            this._projectiles[i].lineRenderer = this._projectiles[i].gameObject.AddComponent<LineRenderer>();
            // A slot starts with no trail material, so Generate finds nothing to destroy the first
            // time it uses the slot.
            this._projectiles[i].lineRenderer.material = null;
            this._projectiles[i].lineRenderer.enabled = false;

            this._projectiles[i].pos = Vector3.zero;
            this._projectiles[i].startPos = Vector3.zero;
            this._projectiles[i].prevPos = Vector3.zero;
            this._projectiles[i].vel = Vector3.zero;
            this._projectiles[i].enabled = false;
            this._projectiles[i].lifeTimeLeft = 0.0f;
            this._projectiles[i].collisions = 0;
            this._projectiles[i].ricochetTime = 0.0f;
            this._projectiles[i].source = null;
            this._projectiles[i].collisionMask = 0;
            this._projectiles[i].lastCollisionPos = Vector3.zero;
            this._projectiles[i].lastCollider = null;
            this._projectiles[i].lastCharacter = null;
            this._projectiles[i].lastDestructible = null;

            Util.SetLayer(this._projectiles[i].gameObject, Const.LayerTransparentFX);
        }

        // Parallel per-slot arrays, indexed by the same slot number as _projectiles.
        this._trailLengths = new float[this.MaxProjectiles];
        this._trailTracerWidth = new float[this.MaxProjectiles];
        this._trailAmmoIndices = new int[this.MaxProjectiles];
        this._trailVertices = new Vector3[this.MaxProjectiles, MaxTrailVertices];
        this._numTrailVertices = new int[this.MaxProjectiles];

        // New C# arrays already hold zeros; this loop sets the same values.
        for (int i = 0; i < this.MaxProjectiles; ++i)
        {
            this._numTrailVertices[i] = 0;
            this._trailLengths[i] = 0.0f;
            this._trailTracerWidth[i] = 0.0f;
        }

        this._isInitialized = true;
    }

	#endregion

	#region Methods

    /// <summary>
    /// Fires one shot from firearm: numBarrels times numPellets pellets. A launcher instantiates an
    /// AmmoObject prefab for each pellet; any other weapon fills pool slot _nextProjectileID and
    /// advances it. Update calls this when the chosen firearm's cooldown reaches zero.
    /// </summary>
    private void Generate(Firearm firearm, bool muzzleFlash)
    {
        Transform tf;
        Vector3 pos, vel, dir;
        Vector3 up = Vector3.zero;
        Vector3 right = Vector3.zero;
        Quaternion rotation;
        Matrix4x4 rotationMatrix;
        Vector3 rotatedDir;
        bool visible = true;

        // create projectile
        firearm.OnCreateProjectile(this._nextProjectileID);

        // Left false here, so pellets spawn at the muzzle and cameraOffsetPos is not used.
        bool hipfire = false;

        // A point 0.25 units ahead of the camera, 0.1 to its left and 0.1 below it.
        Vector3 cameraOffsetPos = Scene.Camera.transform.position + Scene.Camera.transform.forward * 0.25f - Scene.Camera.transform.right * 0.1f - Scene.Camera.transform.up * 0.10f;

        int numBarrels = firearm.NumBarrels;
        int numPellets = firearm.numPellets;
        // Several pellets get the fixed radial pattern below; a single pellet gets a random cone
        // instead.
        bool shouldSplitVelocity = numPellets > 1;

        Material bulletMaterial = this.DefaultMaterial;
        Material trailMaterial = null;
        // Stays -1 when no AmmoMaterial matches; trailMaterial then stays null and no trail is
        // started.
        int ammoIndex = -1;

        if (this.AmmoMaterials != null)
        {
            for (int i = 0; i < this.AmmoMaterials.Length; ++i)
            {
                if (this.AmmoMaterials[i].type == firearm.ammunition)
                {
                    // Unity's implicit bool on Object keeps DefaultMaterial when the entry has no
                    // bullet material.
                    bulletMaterial = this.AmmoMaterials[i].bulletMaterial ? this.AmmoMaterials[i].bulletMaterial : bulletMaterial;
                    trailMaterial = this.AmmoMaterials[i].trailMaterial;
                    ammoIndex = i;
                    break;
                }
            }
        }

        float muzzleVelocity = firearm.muzzleVelocity;
        float spreadAngle = firearm.GetSpreadAngle();

        int currentBarrel = 0;
        int currentPellet  = 0;

        // For example, 2 barrels with 6 pellets give 12 passes: pellets 0 to 5 from barrel 0, then
        // pellets 0 to 5 from barrel 1.
        int totalPellets = numBarrels * numPellets;

        for (int i = 0; i < totalPellets; ++i)
        {
            // get barrel's local position
            tf = firearm.GetMuzzle(currentBarrel);

            // get spawn point and shooting direction
            pos = hipfire ? cameraOffsetPos : tf.position;
            // Every pellet aims at the same ShootingTo point; spread is added further down by
            // rotating the velocity.
            dir = (firearm.ShootingTo - pos).normalized;

            visible = true;
            Rigidbody launched = null;

            // calculate base rotation
            up = Vector3.up;
            // Builds right and up perpendicular to dir, without normalizing them; when dir points
            // straight up or down, right has zero length.
            right = Vector3.Cross(up, dir);
            up = Vector3.Cross(dir, right);

            if (firearm.data.type == WeaponData.Type.Launcher)
            {
                // Multiplier on launch speed; it stays 1 for anything other than grenades.
                float c = 1.0f;

                if (firearm.data.ammunition == WeaponData.AmmoType.Grenade)
                {
                    // Grenades: the angle from Firearm.GetAngle between dir and its horizontal
                    // projection p is divided by 45 and clamped to 0..1, then lerps c from 1 to 2.
                    // An angle of 22.5 gives t 0.5 and c 1.5.
                    Vector3 p = new Vector3(dir.x, 0.0f, dir.z);
                    p.Normalize();

                    float angle = Firearm.GetAngle(dir, p, right);

                    float t = Mathf.Clamp01(angle / 45.0f);

                    c = Mathf.Lerp(1.0f, 2.0f, t);
                }

                // Uses the first AmmoObject matching the ammunition; if none matches, nothing
                // spawns for this pellet and launched stays null.
                foreach (AmmoObject o in this.AmmoObjects)
                {
                    if (o.type == firearm.data.ammunition)
                    {
                        // Spawned one unit ahead of the muzzle facing dir, with a random roll
                        // about its forward axis.
                        GameObject projObj = Instantiate(o.prefab, pos + dir, Quaternion.LookRotation(dir)) as GameObject;
                        projObj.transform.Rotate(Vector3.forward, Util.Range(-180.0f, 180.0f), Space.Self);
                        // Launch speed comes from data.muzzleVelocity, while pool shots use
                        // firearm.muzzleVelocity.
                        projObj.rigidbody.velocity = dir * firearm.data.muzzleVelocity * c;
                        launched = projObj.rigidbody;

                        ExplosiveProjectile component = projObj.GetComponent<ExplosiveProjectile>();
                        if (component)
                        {
                            // set the projectile values of the object
                            component.ActionInnerRadius = 0.0f;
                            component.ActionRadius = 2.0f;
                            // Average of the three damage values: 90, 60 and 30 give 60, and
                            // MinDamage below becomes 30.
                            component.MaxDamage = (float)(firearm.damageToCovers + firearm.damageToHumans + firearm.damageToRobots) / 3.0f;

                            // In point-shooting mode the damage is also multiplied by rateOfFire
                            // and the HUD damageModifier.
                            if (Singleton.nui.hud.hudPointShooting.IsActive())
                            {
                                // point and shoot mode uses high damage
                                component.MaxDamage *= firearm.rateOfFire * Singleton.nui.hud.hudPointShooting.damageModifier;
                            }

                            component.MinDamage = component.MaxDamage / 2.0f;
                            component.Source = firearm.owner as Character;

                            // guidance depending on scanned enemies
                            if (component.GuidanceEnabled)
                            {
                                if (Singleton.nui.hud.hudPointShooting.IsActive())
                                {
                                    // point and shoot mode enables guided projectile
                                    component.GuidanceEnabled = true;
                                }
                                else
                                {
                                    // scanning an enemy enables the guidance
                                    component.GuidanceEnabled = false;
                                    foreach (Character c2 in Scene.Enemies)
                                    {
                                        if (c2.IsScanned())
                                        {
                                            component.GuidanceEnabled = true;
                                            break;
                                        }
                                    }
                                }

                                // set the values of the constant force component
                                // if the guidance is disabled, remove the torque to fly straight
                                if (!component.GuidanceEnabled)
                                {
                                    // With guidance off, torque and world force are cleared and
                                    // the relative force keeps its forward part and 10% of its up
                                    // part, so (0,5,20) becomes (0,0.5,20).
                                    ConstantForce constantForce = projObj.GetComponent<ConstantForce>();
                                    if (constantForce)
                                    {
                                        constantForce.torque = Vector3.zero;
                                        constantForce.force = Vector3.zero;
                                        constantForce.relativeForce = Vector3.up * constantForce.relativeForce.y * 0.1f + Vector3.forward * constantForce.relativeForce.z;
                                    }
                                }
                            }

                        }

                        // call the event handlers
                        if (firearm.data.type == WeaponData.Type.Launcher)
                        {
                            // Handlers receive the firearm and the spawned object.
                            firearm.onLaunchAmmoObject(firearm, projObj);
                        }

                        break;
                    }
                }
            }
            else
            {
                // update projectile
                this._projectiles[this._nextProjectileID].enabled = true;
                this._projectiles[this._nextProjectileID].meshRenderer.enabled = visible;
                this._projectiles[this._nextProjectileID].meshRenderer.material = bulletMaterial;

                // visible is reset to true for each pellet above, so only trailMaterial decides
                // whether a trail starts.
                if (visible && trailMaterial)
                {
                    this._trailLengths[this._nextProjectileID] = 0.0f;
                    this._trailTracerWidth[this._nextProjectileID] = firearm.tracerWidth;
                    this._trailAmmoIndices[this._nextProjectileID] = ammoIndex;

                    this._projectiles[this._nextProjectileID].lineRenderer.enabled = true;

                    // The slot's previous trail material copy is destroyed before the new one is
                    // made, so each slot holds at most one copy.
                    Material tempMaterial = this._projectiles[this._nextProjectileID].lineRenderer.material;

                    if (tempMaterial != null)
                    {
                        this._projectiles[this._nextProjectileID].lineRenderer.material = null;

                        DestroyImmediate(tempMaterial);
                    }

                    // A per-slot copy, so the texture scale and offset set in Update do not touch
                    // the shared asset.
                    this._projectiles[this._nextProjectileID].lineRenderer.material = Instantiate(trailMaterial) as Material;
                    // Trail points are fed to the renderer by Update as the projectile moves.
                    this._projectiles[this._nextProjectileID].lineRenderer.SetVertexCount(0);
                    this._projectiles[this._nextProjectileID].lineRenderer.SetColors(this.AmmoMaterials[ammoIndex].trailStartColor0, this.AmmoMaterials[ammoIndex].trailEndColor0);
                    // Start widths are the AmmoMaterial "0" widths times tracerWidth, so 0.01
                    // times 2 gives 0.02.
                    this._projectiles[this._nextProjectileID].lineRenderer.SetWidth(this.AmmoMaterials[ammoIndex].trailStartWidth0 * firearm.tracerWidth, this.AmmoMaterials[ammoIndex].trailEndWidth0 * firearm.tracerWidth);
                }
                else
                {
                    this._projectiles[this._nextProjectileID].lineRenderer.enabled = false;
                }

                this._projectiles[this._nextProjectileID].pos = pos;
                this._projectiles[this._nextProjectileID].prevPos = pos;
                this._projectiles[this._nextProjectileID].startPos = pos;
                this._projectiles[this._nextProjectileID].vel = dir * muzzleVelocity;
                this._projectiles[this._nextProjectileID].lifeTimeLeft = this.MaxLifeTime;
                this._projectiles[this._nextProjectileID].collisions = 0;
                this._projectiles[this._nextProjectileID].ricochetTime = 0.0f;
                this._projectiles[this._nextProjectileID].source = firearm;
                // Shots from the player or a friendly character use the player-projectile mask,
                // and everyone else's shots use the general mask.
                this._projectiles[this._nextProjectileID].collisionMask = ((firearm.owner is Player) || ((firearm.owner is Character) && (firearm.owner as Character).IsFriend())) ? Const.MaskHitByPlayerProjectile : Const.MaskHitByProjectile;
                this._projectiles[this._nextProjectileID].lastCollisionPos = pos;
                this._projectiles[this._nextProjectileID].lastCollider = null;
                this._projectiles[this._nextProjectileID].lastCharacter = null;
                this._projectiles[this._nextProjectileID].lastDestructible = null;

                // The first trail point is the spawn position; Update appends more as the
                // projectile travels.
                this._trailVertices[this._nextProjectileID, 0] = pos;
                this._numTrailVertices[this._nextProjectileID] = 1;
            }

            // show muzzle flash
            if (muzzleFlash && (currentPellet == 0))
                Scene.EffectsManager.OnShot(pos, dir, firearm.owner as Character, firearm.cartridge, firearm.ammunition);

            // calculate rotation angle for split velocity
            // create shotgun spread
            if (shouldSplitVelocity)
            {
                // Pellet 0 keeps the center direction. Pellet k of n turns right around dir by
                // -180 + (k-1)*360/(n-1) degrees in integer math, so 5 pellets give -180, -90, 0
                // and 90 for k from 1 to 4.
                if (currentPellet > 0)
                {
                    rotation = Quaternion.AngleAxis(-180 + (currentPellet - 1) * 360 / (numPellets - 1), dir);
                    rotationMatrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
                    rotatedDir = rotationMatrix.MultiplyVector(right);
                    // Pellet 1 gets no tilt and stays centered; the other pellets tilt between 0
                    // and spreadAngle, so a spread of 10 gives 0 to 10 degrees.
                    rotation = Quaternion.AngleAxis(currentPellet == 1 ? 0.0f : ((spreadAngle * 0.5f) + UnityEngine.Random.Range(-spreadAngle * 0.5f, spreadAngle * 0.5f)), rotatedDir);
                    rotationMatrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
                    // A spawned rigidbody has its velocity rotated; a launcher with no matching
                    // prefab changes nothing.
                    if (launched)
                        launched.velocity = rotationMatrix.MultiplyVector(launched.velocity);
                    else if (firearm.data.type != WeaponData.Type.Launcher)
                        this._projectiles[this._nextProjectileID].vel = rotationMatrix.MultiplyVector(this._projectiles[this._nextProjectileID].vel);
                }
            }
            // create spread
            else
            {
                // Single pellet: a random integer roll in -180..179 around dir, then a tilt
                // anywhere in -spreadAngle..spreadAngle about the rolled axis.
                rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(-180, 180), dir);
                rotationMatrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
                rotatedDir = rotationMatrix.MultiplyVector(right);
                rotation = Quaternion.AngleAxis(UnityEngine.Random.Range(-spreadAngle, spreadAngle), rotatedDir);
                rotationMatrix = Matrix4x4.TRS(Vector3.zero, rotation, Vector3.one);
                if (launched)
                    launched.velocity = rotationMatrix.MultiplyVector(launched.velocity);
                else if (firearm.data.type != WeaponData.Type.Launcher)
                    this._projectiles[this._nextProjectileID].vel = rotationMatrix.MultiplyVector(this._projectiles[this._nextProjectileID].vel);
            }

            // a launched object takes no place in the pool's ring
            if (firearm.data.type != WeaponData.Type.Launcher)
                ++this._numActiveProjectiles;

            // Overwriting a live slot in the ring would otherwise push the count past the pool
            // size.
            if (this._numActiveProjectiles > this.MaxProjectiles)
            {
                this._numActiveProjectiles = this.MaxProjectiles;
            }

            // Only pool shots move the ring, which wraps to slot 0 after the last slot.
            if (firearm.data.type != WeaponData.Type.Launcher)
                ++this._nextProjectileID;

            if (this._nextProjectileID > this.MaxProjectiles - 1)
            {
                this._nextProjectileID = 0;
            }

            // next pellet
            ++currentPellet;

            // next barrel if there is no pellet left
            if (currentPellet >= numPellets)
            {
                currentPellet = 0;
                ++currentBarrel;
            }
        }
    }

    /// <summary>
    /// Runs three phases over the pool: sub-stepped motion and firing, then collision resolution
    /// from one linecast per projectile, then tracer and trail rendering. The first phase fires at
    /// most one firearm per sub-step, namely the triggered one due soonest.
    /// </summary>
    private void Update()
    {
        if (!this._isInitialized)
        {
            return;
        }

        // prevPos is saved once before sub-stepping, so the collision linecast covers the whole
        // frame's path.
        for (int p = 0; p < this.MaxProjectiles; ++p)
        {
            if (this._projectiles[p].enabled)
            {
                this._projectiles[p].prevPos = this._projectiles[p].pos;
            }
        }

        float deltaTime = Time.deltaTime;

        // Example: deltaTime 0.016 and cooldown 0.005 give a 0.005 step that brings the cooldown
        // to 0, then a zero-length step that fires and resets the cooldown to 1/rate, say 0.1,
        // then a final 0.011 step.
        while (deltaTime > 0.0f)
        {
            Firearm fastestGenerator = null;
            int fastestGeneratorIndex = -1;

            if (this._generators != null)
            {
                for (int i = 0; i < this._generators.Length; ++i)
                {
                    if (this._generators[i].IsTriggered())
                    {
                        if (fastestGenerator == null || (fastestGenerator && this._generators[i].CooldownTime < fastestGenerator.CooldownTime))
                        {
                            fastestGenerator = this._generators[i];
                            fastestGeneratorIndex = i;
                        }
                    }
                }
            }

            float step;

            if (fastestGenerator)
            {
                // A negative cooldown is clamped so the step can never be negative.
                if (fastestGenerator.CooldownTime < 0.0f)
                {
                    fastestGenerator.CooldownTime = 0.0f;
                }

                step = (deltaTime > fastestGenerator.CooldownTime) ? fastestGenerator.CooldownTime : deltaTime;
            }
            else
            {
                step = deltaTime;
            }

            for (int p = 0; p < this.MaxProjectiles; ++p)
            {
                if (this._projectiles[p].enabled)
                {
                    // increment position
                    Vector3 pace = this._projectiles[p].vel * step;
                    // Straight-line motion at constant velocity, with no gravity.
                    this._projectiles[p].pos += pace;

                    // After a ricochet, once ricochetTime passes MaxRicochetTime, the tail moves
                    // toward prevPos by the extra distance covered. At speed 300 and ricochetTime
                    // 0.16, the tail moves 3 units and the time is clamped back to 0.15.
                    if (this._projectiles[p].collisions > 0)
                    {
                        this._projectiles[p].ricochetTime += step;

                        if (this._projectiles[p].ricochetTime > MaxRicochetTime)
                        {
                            // make the ricochet effect
                            float distance = this._projectiles[p].vel.magnitude * (this._projectiles[p].ricochetTime - MaxRicochetTime);

                            this._projectiles[p].startPos = this._projectiles[p].startPos + (this._projectiles[p].prevPos - this._projectiles[p].startPos).normalized * distance;
                            this._projectiles[p].ricochetTime = MaxRicochetTime;
                        }
                    }

                    // calculate passing time
                    this._projectiles[p].lifeTimeLeft -= step;

                    // remove the projectiles no longer active
                    if (this._projectiles[p].lifeTimeLeft <= 0.0f)
                    {
                        this._projectiles[p].enabled = false;
                        this._projectiles[p].meshRenderer.enabled = false;

                        --this._numActiveProjectiles;
                    }
                }
                else
                {
                    // Disabled slots keep counting down into negative values, so the trail age in
                    // the render phase goes on growing after the projectile ends.
                    this._projectiles[p].lifeTimeLeft -= step;
                }
            }

            // create a projectile if the weapon is ready
            if (fastestGenerator && fastestGenerator.CooldownTime == 0.0f && fastestGenerator.CanShoot())
            {
                this.Generate(fastestGenerator, true);
            }

            deltaTime -= step;

            // handle cooldown time
            if (fastestGenerator)
            {
                // After a zero-cooldown step the cooldown is reset: a burst with shots left waits
                // 1/burstRateOfFire, so 20 gives 0.05 s. Otherwise the burst count is refilled and
                // the normal rate applies, so a GetRateOfFire of 10 gives 0.1 s.
                if (fastestGenerator.CooldownTime == 0.0f)
                {
                    if (fastestGenerator.burstModeEnabled && fastestGenerator.BurstShotsLeft > 0)
                    {
                        fastestGenerator.CooldownTime = 1.0f / fastestGenerator.burstRateOfFire;
                    }
                    else
                    {
                        if (fastestGenerator.burstModeEnabled)
                        {
                            fastestGenerator.BurstShotsLeft = fastestGenerator.burstNumShots;
                        }

                        fastestGenerator.CooldownTime = 1.0f / fastestGenerator.GetRateOfFire();
                    }
                }
                else
                {
                    fastestGenerator.CooldownTime -= step;
                }
            }

            // decrease cooldown time for other generators
            if (this._generators != null)
            {
                for (int i = 0; i < this._generators.Length; ++i)
                {
                    if (i != fastestGeneratorIndex)
                    {
                        // Firearms not chosen this step count down too, but never below zero.
                        this._generators[i].CooldownTime = Mathf.Clamp(this._generators[i].CooldownTime - step, 0.0f, float.MaxValue);
                    }
                }
            }
        }

        // Collision phase: one linecast per enabled projectile from prevPos to pos handles only
        // the first hit this frame. The skip paths move pos 0.001 past the hit point along the
        // velocity, so the next frame's linecast starts beyond that surface.
        for (int p = 0; p < this.MaxProjectiles; ++p)
        {
            Firearm firearmSource = this._projectiles[p].source;
            Character charSource = firearmSource != null ? firearmSource.owner as Character : null;

            if (!this._projectiles[p].enabled)
            {
                continue;
            }

            RaycastHit hit;

            // perform projectile raycast to determine collision
            if (!Physics.Linecast(this._projectiles[p].prevPos, this._projectiles[p].pos, out hit, this._projectiles[p].collisionMask))
            {
                continue;
            }

            ColliderData colliderData;

            // make sure we have the collider data saved
            if (!this._colliderMap.TryGetValue(hit.collider, out colliderData))
            {
                colliderData = new ColliderData();
                this._colliderMap.Add(hit.collider, colliderData);

                colliderData.siblingCharacterComponent = hit.collider.gameObject.GetComponent<Character>();
            }

            GameObject gameObject = hit.collider.gameObject;

            // check character hitbox
            if (gameObject.layer == Const.LayerHitable && (hit.collider is CapsuleCollider) && colliderData.siblingCharacterComponent.IsEnemy())
            {
                this._projectiles[p].pos = hit.point + 0.001f * this._projectiles[p].vel.normalized;
                continue;
            }

            // determine hit object
            Character characterComponent = colliderData.parentCharacterComponent;
            // Null counts as not cached, so the upward search repeats for colliders with no
            // Character above them.
            if (characterComponent == null)
            {
                characterComponent = Util.FindComponentUpwards<Character>(hit.collider.gameObject);
                colliderData.parentCharacterComponent = characterComponent;
            }

            // determine destructible object
            Destructible destructibleComponent = colliderData.destructible;
            if (destructibleComponent == null)
            {
                destructibleComponent = Util.FindComponentUpwards<Destructible>(hit.collider.gameObject);
                colliderData.destructible = destructibleComponent;
            }

            // exclude object from ballistics if it's not character or destructible
            GameObject ballisticsExcludedObject = (!characterComponent && !destructibleComponent) ? gameObject : null;

            // skip the shooting character itself
            if (characterComponent == charSource)
            {
                this._projectiles[p].pos = hit.point + 0.001f * this._projectiles[p].vel.normalized;
                continue;
            }

            // check for ballistics collision
            if (hit.collider != this._projectiles[p].lastCollider &&
                    (characterComponent == null || characterComponent != this._projectiles[p].lastCharacter) &&
                    (destructibleComponent == null || destructibleComponent != this._projectiles[p].lastDestructible))
            {
                // handle ballistics hit
                if (charSource != null && charSource.IsBallisticsUsed() && !charSource.ProjectileHit(hit, characterComponent, destructibleComponent, ballisticsExcludedObject))
                {
                    continue;
                }

                // check for ricochet effect
                float angle = Mathf.Acos(Vector3.Dot(hit.normal, -this._projectiles[p].vel.normalized)) * Mathf.Rad2Deg;
                float ricochetProbability = Scene.EffectsManager.GetRicochetProbability(hit.collider, angle);

                // 1 bounce
                if (this._projectiles[p].collisions == 0
                        && !(charSource is Bot)
                        && firearmSource.ammunition == WeaponData.AmmoType.Normal
                        && ((1 << gameObject.layer) & (Const.MaskObstacles | Const.MaskAllHitable)) != 0
                        && Util.Chance(ricochetProbability * 100.0f))
                {
                    // calculate new direction
                    Vector3 upComponent = hit.normal * Vector3.Dot(hit.normal, this._projectiles[p].vel);
                    Vector3 forwardComponent = this._projectiles[p].vel - upComponent;

                    this._projectiles[p].vel = upComponent * -BouncingRestitution + forwardComponent * BouncingFriction;

                    // The tracer tail restarts here, so the drawn streak begins again after the
                    // bounce.
                    this._projectiles[p].startPos = this._projectiles[p].pos;
                    ++this._projectiles[p].collisions;
                    this._projectiles[p].ricochetTime = 0.0f;

                    this._projectiles[p].pos = hit.point - 0.001f * (this._projectiles[p].vel.normalized - upComponent * 2.0f);

                    // collisions was 0 and has just become 1, so both of the checks below hold on
                    // this path.
                    if (this._projectiles[p].collisions < 2)
                    {
                        firearmSource.OnCollideProjectile(gameObject, ref hit, ref this._projectiles[p].pos, ref this._projectiles[p].vel);
                    }

                    // show the hit effect
                    if (this._projectiles[p].collisions < 3)
                    {
                        Scene.EffectsManager.OnHit(null, hit.collider, hit.point, hit.normal, this._projectiles[p].vel, true);
                    }
                }
                // bullet's penetrated and not ricochetted
                else
                {
                    // draw the last trace for trail effect
                    if (this._trailAmmoIndices[p] != -1 && this._numTrailVertices[p] > 0 && this._numTrailVertices[p] < MaxTrailVertices)
                    {
                        this._trailVertices[p, this._numTrailVertices[p]] = this._projectiles[p].pos;
                        this._trailLengths[p] += Vector3.Distance(this._trailVertices[p, this._numTrailVertices[p]], this._trailVertices[p, this._numTrailVertices[p] - 1]);

                        ++this._numTrailVertices[p];
                        this._projectiles[p].lineRenderer.SetVertexCount(this._numTrailVertices[p]);
                        for (int i = 0; i < this._numTrailVertices[p]; ++i)
                        {
                            this._projectiles[p].lineRenderer.SetPosition(i, this._trailVertices[p, i]);
                        }
                    }

                    // OnCollideProjectile takes pos and vel by ref and may change them.
                    firearmSource.OnCollideProjectile(gameObject, ref hit, ref this._projectiles[p].pos, ref this._projectiles[p].vel);
                    ++this._projectiles[p].collisions;
                    // Recording the hit stops this object from being handled again while the
                    // projectile is still inside it.
                    this._projectiles[p].lastCollisionPos = hit.point;
                    this._projectiles[p].lastCollider = hit.collider;
                    this._projectiles[p].lastCharacter = characterComponent;
                    this._projectiles[p].lastDestructible = destructibleComponent;

                    // Armor-piercing and railgun rounds over-penetrate, and so do shots from a
                    // point-shooting player.
                    bool overPenetrative = firearmSource ? (firearmSource.ammunition == WeaponData.AmmoType.ArmorPiercing || firearmSource.ammunition == WeaponData.AmmoType.Railgun) : false;
                    bool headshot = charSource != null && charSource is Player && (charSource as Player).isPointShooting;

                    // handle ballistics
                    if (charSource != null && charSource.IsBallisticsUsed() && charSource.ProjectilePiercing(hit, characterComponent, destructibleComponent, ballisticsExcludedObject))
                    {
                        this._projectiles[p].pos = hit.point + 0.001f * this._projectiles[p].vel.normalized;
                        continue;
                    }

                    // heavy projectile or point shooting
                    if (overPenetrative || headshot)
                    {
                        // penetrate anything except anti-projectile layer
                        // maximum bullet penetrations is 5
                        if (hit.collider.gameObject.layer != Const.LayerAntiProjectile && this._projectiles[p].collisions < 5)
                        {
                            this._projectiles[p].vel *= PiercingDecelerationRate;
                            this._projectiles[p].pos = hit.point + 0.001f * this._projectiles[p].vel.normalized;
                            continue;
                        }
                    }

                    // remove the projectile
                    this._projectiles[p].enabled = false;
                    this._projectiles[p].meshRenderer.enabled = false;
                    this._projectiles[p].source = null;
                    this._projectiles[p].collisionMask = 0;
                    this._projectiles[p].lastCollider = null;
                    this._projectiles[p].lastCharacter = null;
                    this._projectiles[p].lastDestructible = null;
                }
            }
            else
            {
                this._projectiles[p].pos = hit.point + 0.001f * this._projectiles[p].vel.normalized;
            }
        }

        // v1 is reused as the tracer scale and v2 as the Euler rotation for each slot.
        Vector3 v1 = new Vector3(0.0f, 0.0f, 0.0f);
        Vector3 v2 = new Vector3(0.0f, 0.0f, 0.0f);

        // Without a main camera neither tracers nor trails are updated this frame.
        if (!Scene.MainCamera)
        {
            return;
        }

        Vector3 cameraPos = Scene.MainCamera.transform.position;

        for (int p = 0; p < this.MaxProjectiles; ++p)
        {
            // The mesh spans from the midpoint of startPos and prevPos to pos. With startPos at 0,
            // prevPos at 10 and pos at 20 on x, center is 5, dir is 15 and the mesh sits at 12.5.
            if (this._projectiles[p].enabled && this._projectiles[p].meshRenderer.enabled)
            {
                GameObject gameObject = this._projectiles[p].gameObject;
                Transform transform = gameObject.transform;
                Vector3 center = this._projectiles[p].prevPos;
                center = (center + this._projectiles[p].startPos) / 2.0f;
                Vector3 dir = this._projectiles[p].pos - center;

                transform.position = center + dir / 2.0f;
                // Local x follows the velocity, and the scale below stretches the mesh along it.
                transform.right = this._projectiles[p].vel.normalized;

                // rotate to face the camera
                Vector3 camDir = cameraPos - this._projectiles[p].pos;
                // Projects the direction to the camera onto the plane across the velocity, then
                // rolls the mesh about its own x axis so its face turns to the camera.
                Vector3 j = (transform.up * Vector3.Dot(camDir, transform.up)) + (transform.forward * Vector3.Dot(camDir, transform.forward));
                j = j.normalized;
                float rotationFactor = GetAngle(j, transform.forward, transform.right);
                v2.x = -rotationFactor;

                transform.Rotate(v2);

                // scale the projectile according to the progressive tracer
                float distanceFactor = camDir.magnitude / this._projectiles[p].source.tracerProgressiveDistance;
                distanceFactor = (distanceFactor > 1.0f) ? 1.0f : distanceFactor;
                float width = this._projectiles[p].source.tracerWidth * (1.0f - distanceFactor) + this._projectiles[p].source.tracerProgressiveWidth * distanceFactor;

                v1.x = this._projectiles[p].source.tracerLengthScale * dir.magnitude;
                v1.y = width;
                v1.z = width;

                transform.localScale = v1;
            }

            // update projectile's trail renderer
            if (this._projectiles[p].lineRenderer.enabled && this._trailAmmoIndices[p] != -1)
            {
                AmmoMaterial ammoMat = this.AmmoMaterials[this._trailAmmoIndices[p]];

                // While the projectile is live, a trail point is added each time it has moved more
                // than 1 unit since the last point, until the row is full.
                if (this._projectiles[p].enabled && this._numTrailVertices[p] < MaxTrailVertices)
                {
                    float dist = (this._trailVertices[p, this._numTrailVertices[p] - 1] - this._projectiles[p].pos).magnitude;

                    if (dist > 1.0f)
                    {
                        this._trailVertices[p, this._numTrailVertices[p]] = this._projectiles[p].pos;
                        this._trailLengths[p] += dist;

                        ++this._numTrailVertices[p];
                        this._projectiles[p].lineRenderer.SetVertexCount(this._numTrailVertices[p]);

                        for (int i = 0; i < this._numTrailVertices[p]; ++i)
                        {
                            this._projectiles[p].lineRenderer.SetPosition(i, this._trailVertices[p, i]);
                        }
                    }
                }

                // Tiling grows with trail length; the offset scrolls with lifeTimeLeft plus a
                // phase per slot taken from sin(p), so trails in different slots do not scroll in
                // step.
                this._projectiles[p].lineRenderer.material.mainTextureScale = new Vector2(this._trailLengths[p] * ammoMat.trailTextureScale, 1.0f);
                this._projectiles[p].lineRenderer.material.mainTextureOffset = new Vector2((1.0f / (Mathf.Sin(((float)p)) + 1.0f)) + this._projectiles[p].lifeTimeLeft * (ammoMat.trailAnimationSpeed), 0.0f);

                // Age since spawn. fadeTimeParam runs from 1 at spawn to 0 at trailLifeTime, so
                // with trailLifeTime 1 an age of 0.25 gives 0.75.
                float lifeTimeParam = this.MaxLifeTime - this._projectiles[p].lifeTimeLeft;
                lifeTimeParam = lifeTimeParam < 0.0f ? 0.0f : lifeTimeParam;
                float fadeTimeParam = (ammoMat.trailLifeTime - Mathf.Clamp(lifeTimeParam, 0.0f, ammoMat.trailLifeTime)) / ammoMat.trailLifeTime;

                float colorProg = Mathf.Pow(fadeTimeParam, ammoMat.trailColorFadePower);
                this._projectiles[p].lineRenderer.SetColors(Color.Lerp(ammoMat.trailStartColor0, ammoMat.trailStartColor1, 1.0f - colorProg), Color.Lerp(ammoMat.trailEndColor0, ammoMat.trailEndColor1, 1.0f - colorProg));

                float widthProg = Mathf.Pow(fadeTimeParam, ammoMat.trailWidthFadePower);
                this._projectiles[p].lineRenderer.SetWidth(this._trailTracerWidth[p] * Mathf.Lerp(ammoMat.trailStartWidth0, ammoMat.trailStartWidth1, 1.0f - widthProg), this._trailTracerWidth[p] * Mathf.Lerp(ammoMat.trailEndWidth0, ammoMat.trailEndWidth1, 1.0f - widthProg));

                // The trail is switched off once the fade is all but done, at 99% of
                // trailLifeTime.
                if (fadeTimeParam <= 0.01f)
                {
                    this._projectiles[p].lineRenderer.enabled = false;
                }
            }
        }
    }

    /// <summary>
    /// Registers a firearm for firing in Update, adding it at the end if not already present; the
    /// array grows by one each time.
    /// </summary>
    public void AddFirearm(Firearm source)
    {
        bool already = false;

        // check if it's already registered
        if (this._generators != null)
        {
            for (int i = 0; i < this._generators.Length; ++i)
            {
                if (this._generators[i] == source)
                {
                    already = true;
                    break;
                }
            }
        }

        if (!already)
        {
            // add a new generator
            if (this._generators != null)
            {
                Array.Resize(ref this._generators, this._generators.Length + 1);
            }
            else
            {
                this._generators = new Firearm[1];
            }

            this._generators[this._generators.Length - 1] = source;
        }
    }

    /// <summary>
    /// Unregisters a firearm, moving later entries down one place to keep their order and shrinking
    /// the array; removing the last one sets the array to null, and an unknown firearm changes
    /// nothing.
    /// </summary>
    public void RemoveFirearm(Firearm source)
    {
        bool bFound = false;

        // check if it's already registered
        if (this._generators != null)
        {
            for (int i = 0; i < this._generators.Length; ++i)
            {
                if (this._generators[i] == source)
                {
                    bFound = true;

                    // remove the firearm generator
                    if (this._generators.Length > 1)
                    {
                        for (int j = i + 1; j < this._generators.Length; ++j)
                        {
                            this._generators[j - 1] = this._generators[j];
                        }

                        Array.Resize(ref this._generators, this._generators.Length - 1);
                    }
                    else
                    {
                        this._generators = null;
                    }

                    break;
                }
            }
        }
    }

	#endregion
}
