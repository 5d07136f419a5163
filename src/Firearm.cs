/*
 * Implements a bullet-firing weapon on top of Weapon, using the FirearmData passed to Init. Init
 * caches that data, resets spread and the burst counter, and registers the weapon with
 * Scene.ProjectileManager. OnDestroy removes that registration. IsTriggered and CanShoot decide
 * when a shot may go off. OnCreateProjectile does the per-projectile bookkeeping: camera feedback,
 * ammo, heat, the burst counter, and events. OnCollideProjectile turns a projectile hit into a
 * physics push, character or destructible damage, elemental status effects, charged-shot chains
 * and hit effects.
 */
using System;
using Zenmetor.SoundManager;
using UnityEngine;

public class Firearm : Weapon
{
    /// <summary>
    /// Set by Init via an `as` cast, so Init expects a FirearmData. With any other type this is
    /// null, and every property that reads it fails.
    /// </summary>
    private FirearmData _data;
    public FirearmData data
    { get { return _data; } }
    public float tracerProgressiveDistance { get { return _data.tracerProgressiveDistance; } }
    public float tracerProgressiveWidth { get { return _data.tracerProgressiveWidth; } }
    public float tracerWidth { get { return _data.tracerWidth; } }
    public float tracerLengthScale { get { return _data.tracerLengthScale; } }

    /// <summary>
    /// For example, burstNumShots 3 gives a three-shot burst. A value of 1 or less means single
    /// shots.
    /// </summary>
    public bool burstModeEnabled { get { return (burstNumShots > 1); } }
    public float bulletMass { get { return _data.bulletMass; } }

    /// <summary>
    /// Init and every Update reset this to accuracy, so GetSpreadAngle reports accuracy as of the
    /// last frame.
    /// </summary>
    private float _currSpreadAngle;

    public override void OnReloadBegins()
    {
        // The sound plays at barrel 0's muzzle, which GetMuzzle swaps to the other hand in
        // left-hand dual wield.
        if( reloadEffect != null )
            reloadEffect.Play( GetMuzzle( 0 ).position );
    }

    public override void OnReloadCycle()
    {
    }

    public override float GetSpreadAngle()
    {
        return _currSpreadAngle;
    }

    public override float GetTimeToNextShot()
    {
        return _cooldownTime;
    }

    public override Weapon Init(WeaponData data)
    {
        base.Init(data);

        _data = data as FirearmData;
        _currSpreadAngle = accuracy;
        // The burst counter starts full. A negative burstNumShots is clamped to 0.
        _burstShotsLeft = Mathf.Max(burstNumShots, 0);

        // Paired with the RemoveFirearm call in OnDestroy.
        Scene.ProjectileManager.AddFirearm(this);

        return this;
    }

    protected override void OnDestroy()
    {
        // Unity's bool conversion is false for destroyed objects, so during teardown the removal
        // is skipped instead of calling into a destroyed manager.
        if ((Scene.inst) && (Scene.ProjectileManager))
        {
            Scene.ProjectileManager.RemoveFirearm(this);
        }

        base.OnDestroy();
    }

    /// <summary>
    /// Signed angle in degrees from v1 to v2 around the axis. It expects unit vectors: a dot
    /// product above 1 is read as 0 degrees, one below -1 as 180.
    /// </summary>
    public static float GetAngle(Vector3 v1, Vector3 v2, Vector3 axis)
    {
        float angle = Vector3.Dot(v1, v2);

        // Mathf.Acos returns NaN outside [-1, 1]. Rounding can push a dot product of unit vectors
        // slightly past those bounds, which this branch catches.
        if (angle > 1)
        {
            angle = 0;
        }
        else if (angle < -1)
        {
            angle = 180;
        }
        else
        {
            angle = Mathf.Acos(angle) * Mathf.Rad2Deg;
        }

        Vector3 calc = Vector3.Cross(v1, v2);
        // The sign comes from which side of the axis the cross product points. For example, v1
        // (1,0,0), v2 (0,0,1) and axis up give an acos of 90 and a cross of (0,-1,0), so the
        // result is -90. Parallel vectors have a zero cross and keep the unsigned 0 or 180.
        if (!Mathf.Approximately(calc.sqrMagnitude, 0))
        {
            angle *= Mathf.Sign(Vector3.Dot(calc, axis));
        }

        return angle;
    }

    protected override void Update()
    {
        _currSpreadAngle = accuracy;
    
        base.Update();
    }

    private bool fireTrigger
    { get { return owner.IsActuallyShooting(this); } }

    /// <summary>
    /// True only while a burst is under way. With burstNumShots 3, BurstShotsLeft 2 or 1 is true,
    /// while 3 (not started) or 0 (spent) is false.
    /// </summary>
    private bool burstTrigger
    { get { return burstModeEnabled && BurstShotsLeft < burstNumShots && BurstShotsLeft > 0; } }

    public override bool CanShoot()
    {
        // Different checks ...
        bool okToShoot = true;
        okToShoot &= gameObject.activeSelf;                                                                  // Active
        // Reads as clipSize < 0 || (clipSize > 0 && ammo > 0). A negative clip size means no clip
        // and always passes; a clip size of exactly 0 blocks shooting.
        okToShoot &= GetAmmoClipSize() < 0 || GetAmmoClipSize() > 0 && GetAmmoInClip() > 0;                  // In case this weapon has a clip, it'll need ammo to function
        okToShoot &= !IsOverheat();                                                                          // Shall NOT be overheat because this one disables shooting

        return okToShoot;
    }

    public override bool IsTriggered()
    {
        // Automatic weapons skip the cooldown test here. Others also need CooldownTime at or below
        // zero.
        return (burstTrigger || fireTrigger) && (isAutomatic || CooldownTime <= 0.0f);
    }


    public int BurstShotsLeft
    {
        get { return _burstShotsLeft; }
        set { _burstShotsLeft = value; }
    }

    private int _burstShotsLeft;

    // Time to wait to shoot again
    public float CooldownTime
    {
        get { return _cooldownTime; }
        set { _cooldownTime = value; }
    }

    public Vector3 ShootingTo
    {
        get { return owner.ShootingTo(); }
    }

    public int NumBarrels
    {
        // DualWield gives 2 for non-players, and for players only in BothHands mode, otherwise 1.
        // Every other operation type gives 1.
        get { return (operation == WeaponData.OperationType.DualWield) ? ((owner is Player) ? ((owner as Player).dualWieldMode == Player.DualWieldMode.BothHands ? 2 : 1) : 2) : 1; }
    }

    private float _cooldownTime;

    public override Transform GetMuzzle( int barrelID )
    {
        // Fix the dual wield mode is left hand, hacky way of doing this, probably should change the way how GetMuzzle() is requested overall
        if( operation == WeaponData.OperationType.DualWield && owner is Player )
        {
            switch( (owner as Player).dualWieldMode )
            {
                case Player.DualWieldMode.LeftHand:
                    // Barrel IDs 0 and 1 are swapped, so a request for barrel 0 resolves to the
                    // owner's other muzzle.
                    barrelID = (barrelID == 0) ? 1 : 0;
                    break;
            }
        }

        return owner.GetMuzzle( this, barrelID );
    }

    public void OnCreateProjectile( int projectileId )
    {
        if( owner is Player )
        {
            Scene.Camera.OnWeaponShot();
            // Sniper and shotgun cartridges add their own shake on top of OnWeaponShot. Other
            // cartridges get only the base camera response.
            switch( cartridge )
            {
                case WeaponData.CartridgeType.SniperRifleCartridge:
                    Scene.Camera.Shake( 0.3f, 0.055f, 50f, 2.5f );
                    Scene.Camera.Flinch( 0.4f, new Vector3( UnityEngine.Random.Range( -1f, -2f ), UnityEngine.Random.Range( -1f, 1f ), 0f ) );
                    break;

                case WeaponData.CartridgeType.ShotgunShell:
                    Scene.Camera.Shake( new Vector3( UnityEngine.Random.Range( -0.3f, 0.3f ), UnityEngine.Random.Range( -1f, 1f ), -1f ), 0.33f, 0.0575f, 20f, 2.5f );
                    break;
            }
        }

        SpentAmmo(1);
        // A player with an active hostile response fires without building heat. Non-player owners
        // always add heat.
        if (!(owner is Player && (owner as Player).IsHostileResponseActive()))
        {
            AddHeat(1);
        }

        _burstShotsLeft--;
        // Each created projectile uses one burst shot, floored at zero. That floor is what ends
        // burstTrigger.
        _burstShotsLeft = _burstShotsLeft < 0 ? 0 : _burstShotsLeft;

        if (owner != null)
        { 
            owner.OnWeaponShot();
        }

        Singleton.events.onWeaponShot.Invoke(owner as Character, this);

        if( shotEffect != null )
            shotEffect.Play( GetMuzzle( 0 ).position );
    }

    private static void AddChargeElementalEffect<EffectClass>( Vector3 position, Character target, Player player, WeaponData.AmmoType ammo, float duration, float dps ) where EffectClass : CharacterElementalShock
    {
        // The same rate is passed for the three damage-rate slots that the shock Init calls below
        // fill from damageToHumans, damageToRobots and damageToCovers.
        var component = (CharacterElementalShock)target.gameObject.AddComponent<EffectClass>();
        component.Init( position, duration, dps, dps, dps, ammo, player );
    }

    private static void AddChargeCryoEffect( Vector3 position, Character target, Player player, float duration, float dps )
    {
        AddChargeElementalEffect<CryoShock>( position, target, player, WeaponData.AmmoType.Cryo, duration, dps );
    }

    private static void AddChargeElecticEffect( Vector3 position, Character target, Player player, float duration, float dps )
    {
        AddChargeElementalEffect<ElectroShock>( position, target, player, WeaponData.AmmoType.Electric, duration, dps );
    }

    public void OnCollideProjectile( GameObject hitObject, ref RaycastHit hit, ref Vector3 projectilePos, ref Vector3 projectileVel )
    {
        Character shooter = owner as Character;
        float coverDamage = damageToCovers;
        bool isPlayer = shooter is Player;
        Player player = isPlayer ? shooter as Player : null;
        // A point-shooting player's hits are skipped entirely: no push, no damage, no effects.
        if (isPlayer && player.isPointShooting)
            return;

        // Push physics objects that were hit
        Rigidbody hitRigidbody = hitObject.rigidbody ? hitObject.rigidbody : Util.FindComponentInParents<Rigidbody>(hitObject);
        if (hitRigidbody && !hitRigidbody.isKinematic && hitRigidbody.gameObject.GetComponent<Helicopter>() == null)
            hitRigidbody.velocity += projectileVel * _data.bulletMass / hitRigidbody.mass;

        // Damage starts at 0 and is filled per target type below. The force is the bullet's
        // momentum, and pain chance is scaled by the mission's PainMod.
        HitInfo hitInfo = new HitInfo(0.0f, DamageInfo.Type.Bullet, ammunition, shooter, projectileVel * _data.bulletMass, _data.stunChance, _data.stunTime, _data.painChance * Scene.Mission.PainMod(), criticalMultiplier, hit.point, hitObject, 0.0f, data.weakSpotDistance);
        // The chance is spread over the weapon's output. For example, chargeShotProbability 0.5
        // with rateOfFire 10 and 1 pellet passes 0.05 to Util.Chance for each hit.
        bool isChargedShot = isPlayer && player.costumeData.chargeShot && Util.Chance(player.costumeData.chargeShotProbability / (rateOfFire * numPellets));

        switch (ammunition)
        {
            case WeaponData.AmmoType.Explosive:
                if (shockDPS > 0 && shockDuration > 0 && Util.Chance(shockChance))
                {
                    // Explosive ammo can add a small splash at the projectile position, whether or
                    // not a character was hit. The maximum damage is shockDPS times shockDuration
                    // (for example, 20 and 3 give 60), with radius 1 and impulse 1.
                    Util.ExplosionDealsDamage(shockDPS * shockDuration, 0.0f, 0.0f, projectilePos, 1f, 0.0f, shooter, null, 1.0f, c =>
                    {
                        return true;
                    });
                }
                break;
        }

        Character target = Util.FindComponentUpwards<Character>(hitObject);
        if (target != null)
        {
            float hitPercentage = 0.0f;

            // Ballistic shooters compute damage themselves. On that path hitPercentage stays 0, so
            // the hit feedback below gets 0.
            if (shooter.IsBallisticsUsed())
            {
                hitInfo.damage = shooter.ProjectileDamage(target, null, false);
                target.OnDamage(hitInfo);
            }
            else if (target.IsRobot() || target.IsRobotHeavy() || (target is Drone) || (target is Chicken))
            {
                hitInfo.damage = isPlayer ? player.ModifyDamageToEnemies(damageToRobots) : damageToRobots;
                target.OnDamage(hitInfo);
                // Measured with actualDamage after OnDamage has run. For example, 25 of 200 total
                // health gives 0.125.
                hitPercentage = hitInfo.actualDamage / (float)target.healthTotal;
            }
            else
            {
                hitInfo.damage = isPlayer ? player.ModifyDamageToEnemies(damageToHumans) : damageToHumans;
                target.OnDamage(hitInfo);
                hitPercentage = hitInfo.actualDamage / (float)target.healthTotal;
            }

            // Compares health as it stands after OnDamage with this hit's damage. When true,
            // electric and cryo effects apply even if the chance roll fails.
            bool isLethal = target.health <= hitInfo.damage;
            switch (ammunition)
            {
                case WeaponData.AmmoType.Electric:
                    if (shockDPS > 0 && shockDuration > 0 && (Util.Chance(shockChance) || isLethal))
                    {
                        float pelletDps = shockDPS * numPellets;
                        // The status rate is shockDPS times numPellets, then 1% of each damage
                        // stat. For example, shockDPS 5, 2 pellets and damageToHumans 50 give 0.01
                        // × 10 × 50 = 5 against humans.
                        target.gameObject.AddComponent<ElectroShock>().Init(projectilePos, shockDuration, 0.01f * pelletDps * damageToHumans, 0.01f * pelletDps * damageToRobots, 0.01f * pelletDps * damageToCovers, ammunition, shooter);
                    }
                    break;
                case WeaponData.AmmoType.Cryo:
                    if (shockDPS > 0 && shockDuration > 0 && (Util.Chance(shockChance) || isLethal))
                    {
                        float pelletDps = shockDPS * numPellets;
                        target.gameObject.AddComponent<CryoShock>().Init(projectilePos, shockDuration, 0.01f * pelletDps * damageToHumans, 0.01f * pelletDps * damageToRobots, 0.01f * pelletDps * damageToCovers, ammunition, shooter);
                    }
                    break;
                case WeaponData.AmmoType.Incendiary:
                    // On characters, incendiary shock applies only to robots, drones and chickens,
                    // and has no lethal-hit override.
                    if (target.IsRobot() || target.IsRobotHeavy() || (target is Drone) || (target is Chicken))
                    {
                        if (shockDPS > 0 && shockDuration > 0 && Util.Chance(shockChance))
                        {
                            float pelletDps = shockDPS * numPellets;
                            target.gameObject.AddComponent<CharacterThermalShock>().Init(projectilePos, shockDuration, 0.01f * pelletDps * damageToHumans, 0.01f * pelletDps * damageToRobots, 0.01f * pelletDps * damageToCovers, ammunition, shooter);
                        }
                    }
                    break;
            }

            if (isChargedShot)
            {
                Scene.EffectsManager.OnChargedHit( hit.point + (hit.normal * 0.25f), hit.normal );

                float duration = Util.Range( 1f, 2f );
                float chargeDamage = player.costumeData.chargeShotDamage;
                // For example, chargeShotDamage 30 spread over a 1.5 s duration gives 20 per
                // second.
                float chargeDps = chargeDamage / duration;

                bool isShockCryo = player.costumeData.chargeCryoShot;
                bool isShockElecric = player.costumeData.chargeElectroShot;

                // Cryo takes precedence over electric. If neither flag is set, no status effect is
                // added and the chain loop below adds nothing either.
                if( isShockCryo )
                {
                    AddChargeCryoEffect( projectilePos, target, player, duration, chargeDps );
                }
                else if( isShockElecric )
                {
                    AddChargeElecticEffect( projectilePos, target, player, duration, chargeDps );
                }

                if( player.costumeData.chargeShotChainDamage )
                {
                    var list = Scene.Enemies;
                    var listCount = list.Count;
                    // Comparing squared distances avoids a square root. With radius 4 the limit is
                    // 16, so an enemy 3 m from the target (9) is included.
                    float sqrRaidus = player.costumeData.chargeShotRadius * player.costumeData.chargeShotRadius;

                    for( int i = 0; i < listCount; i++ )
                    {
                        var enemy = list[i];
                        if( enemy != target )
                        {
                            if( (enemy.transform.position - target.transform.position).sqrMagnitude < sqrRaidus )
                            {
                                if( isShockCryo )
                                {
                                    AddChargeCryoEffect( enemy.Center(), enemy, player, duration, chargeDps );
                                }
                                else if( isShockElecric )
                                {
                                    AddChargeElecticEffect( enemy.Center(), enemy, player, duration, chargeDps );
                                }
                            }
                        }
                    }
                }
            }

            Scene.Camera.ShowHitFeedback( hitPercentage, 0.33f );
        }

        // The destructible lookup runs only when no character was found, so a character hit takes
        // precedence.
        Destructible destructible = target == null ? Util.FindComponentUpwards<Destructible>(hitObject) : null;
        if (destructible != null)
        {
            // A player's shots need isVulnerableToPlayerWeapon. Shots from any other source pass.
            if (destructible.isVulnerableToPlayerWeapon || !(hitInfo.source is Player))
            {
                if (shooter.IsBallisticsUsed())
                {
                    coverDamage = shooter.ProjectileDamage(null, destructible, false);
                }
                hitInfo.damage = isPlayer ? player.ModifyDamageToCovers(coverDamage) : coverDamage;
                // The priority decides whether the destructible takes damage before the hit
                // effects below or after them, in the second check further down.
                if (destructible.CanBeDamaged(hitInfo) && destructible.GetDestructiblePriority() == Destructible.Priority.BeforeEffects)
                    destructible.OnDamage(hitInfo);
            }
        }

        // A charged hit on a character plays the charge sound in place of the regular hit effects.
        if (isChargedShot && target)
        {
            Scene.EffectsManager.PlayCachedSound( "charge_hit", hitInfo.hitPoint );
        }
        else
        {
            Scene.EffectsManager.OnHit(target, hit.collider, hitInfo.hitPoint, hit.normal, projectileVel, false, hitInfo, this);
        }

        if (destructible != null)
        {
            if (destructible.CanBeDamaged(hitInfo) && destructible.GetDestructiblePriority() == Destructible.Priority.AfterEffects)
                destructible.OnDamage(hitInfo);

            switch (ammunition)
            {
                case WeaponData.AmmoType.Incendiary:
                    if (shockDPS > 0 && shockDuration > 0 && Util.Chance(shockChance))
                    {
                        float pelletDps = shockDPS * numPellets;
                        // Uses the same 1% damage-stat scaling as the character shocks, here
                        // attached to the destructible.
                        destructible.gameObject.AddComponent<DestructibleThermalShock>().Init(projectilePos, shockDuration, 0.01f * pelletDps * damageToHumans, 0.01f * pelletDps * damageToRobots, 0.01f * pelletDps * damageToCovers, ammunition, shooter);
                    }
                    break;
            }
        }

        // A ballistic shooter is still called once with no target or destructible, flagged true,
        // when the hit struck neither.
        if (target == null && destructible == null && shooter.IsBallisticsUsed())
            shooter.ProjectileDamage(null, null, true);
    }
}
