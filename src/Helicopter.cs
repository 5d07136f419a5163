/*
 * A helicopter enemy waits until the hive reports a target, then flies a tree of HelicopterPlace
 * waypoints under the current task. Each physics step, FixedUpdate works out yaw, pitch, roll and
 * height errors toward the current place, or toward the target while an attack window is open. It
 * blends them through the correction helpers, scales and clamps them, writes them as torque and
 * lift on the ConstantForce, and tunes drag and angular drag. Reaching an attack place opens a
 * window of data.tShoot seconds and picks machine gun or rockets with a coin flip.
 * IsActuallyShooting then decides which of the weapons created in Init may fire.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hive = Mission.Hive;

public class Helicopter : Character, IShooter {

// Contexts
	protected class Default : Staying {}

	/// <summary>
	/// previousPlace stays null until the first place is reached, so the first leg skips height and
	/// speed blending. startPlace supplies loopPlace when a reached place has no child places.
	/// </summary>
	protected class Fly : Staying {
		public HelicopterPlace startPlace;
		public HelicopterPlace currentPlace;
		public HelicopterPlace previousPlace;
		/// <summary>
		/// A positive value means the helicopter points at the target and brakes instead of flying
		/// on.
		/// </summary>
		public float attackTimeLeft;
		
		public Fly(HelicopterPlace place) { startPlace = place; currentPlace = place; previousPlace = null; attackTimeLeft = 0; }
	}

	private GameObject _mainRotor;
	private GameObject _tailRotor;
	private ConstantForce _constantForce;
	/// <summary>
	/// Chosen at each attack place: true selects every non-Launcher weapon, false selects
	/// Launchers.
	/// </summary>
	private bool _shootWithMG;
	
	/// <summary>
	/// Each created weapon maps to its dummy. GetMuzzle returns that dummy's transform for every
	/// barrel.
	/// </summary>
	private Dictionary<Weapon, GameObject> _weapons = new Dictionary<Weapon, GameObject>();

// IShooter props

	public Vector3 shootingTo { get; protected set; }

// Start & Update

	protected override void Awake() {
		base.Awake();
		
		_movementType = MovementType.CharController;
		_constantForce = GetComponent<ConstantForce>();
		// FixedUpdate dereferences both rotors without a null check, so the model needs children
		// with both names.
		_mainRotor = Util.FindChildInHierarchy(gameObject, "vint");
		_tailRotor = Util.FindChildInHierarchy(gameObject, "vint_02");
	}

	protected override void Start() {
		base.Start();
		
		states.Change(new Default());
	}

	/// <summary>
	/// Angle between forward and its horizontal projection, measured about transform.right.
	/// </summary>
	protected float pitch { get {return Firearm.GetAngle(transform.forward, Util.ZeroY(transform.forward).normalized, transform.right); } }
	protected float roll { get {
		// World up projected into the local right-up plane; roll is the angle from transform.up to
		// it about forward.
		Vector3 axis = (transform.right * Vector3.Dot(Vector3.up, transform.right) + transform.up * Vector3.Dot(Vector3.up, transform.up)).normalized;
		return Firearm.GetAngle(transform.up, axis, transform.forward);
	} }

	/// <summary>
	/// When too slow (speedError &gt; 0), blends from the level-pitch error toward reaching pitch
	/// 15, fully at speedError 5. Example: 2.5 gives t 0.5, an even mix. When too fast, t =
	/// (speedError + 10) / 10: -10 or below fully targets pitch -2.5, -5 mixes evenly, 0 is fully
	/// level.
	/// </summary>
	protected float DistancePitchCorrection(float distance, float speedError, float pitchError, float zeroPitchError) {
		if (speedError > 0) {
			float positivePitch = 15;
			float t = Mathf.Clamp01(speedError / 5);
			return zeroPitchError * (1 - t) + (positivePitch - pitch) * t;
		} else {
			float negativePitch = -2.5f;
			float t = Mathf.Clamp01((speedError - -10) / 10);
			return (negativePitch - pitch) * (1 - t) + zeroPitchError * t;
		}
	}

	/// <summary>
	/// As |yawError| approaches 45 degrees, the pitch command fades to level. Example: 22.5 gives t
	/// 0.5.
	/// </summary>
	protected float YawPitchCorrection(float yawError, float pitchError, float zeroPitchError) {
		float threshold = 45;
		float t = Mathf.Clamp01(Mathf.Abs(yawError) / threshold);
		return pitchError * (1 - t) + zeroPitchError * t;
	}

	/// <summary>
	/// Fades pitch toward level as the current |pitch| nears 15. At 15 or more, only the level-out
	/// term remains.
	/// </summary>
	protected float PitchTresholdCorrection(float pitchError, float zeroPitchError) {
		float threshold = 15;
		float t = Mathf.Clamp01(Mathf.Abs(pitch) / threshold);
		return pitchError * (1 - t) + zeroPitchError * t;
	}

	/// <summary>
	/// Adds bank of minus a quarter of the yaw error, capped at ±22.5, only when vertical speed is
	/// low. It applies fully at velocity.y ≤ -0.5 and not at all from 1.0. Example: yawError 40
	/// gives yawRoll -10; velocity.y 0.25 gives t 0.5, adding -5.
	/// </summary>
	protected float YawRollCorrection(float rollError, float yawError) {
		float verticalSpeedThreshold = -0.5f;
		float verticalSpeedMaxThreshold = verticalSpeedThreshold + 1.5f;
		float t = Mathf.Clamp01((rigidbody.velocity.y - verticalSpeedThreshold) / (verticalSpeedMaxThreshold - verticalSpeedThreshold));
		float yawRoll = -Mathf.Clamp(yawError * 0.25f, -22.5f, 22.5f);
		return (rollError + yawRoll) * (1 - t) + rollError * t;
	}

	/// <summary>
	/// As horizontal speed rises to 10, the yaw target shifts from the nose-to-goal angle to the
	/// angle between horizontal velocity and the goal direction. Example: speed 5 gives t 0.5.
	/// </summary>
	protected float VelocityYawCorrection(float yawError, Vector3 distance) {
		float angle = Firearm.GetAngle(Util.ZeroY(rigidbody.velocity).normalized, Util.ZeroY(distance).normalized, Vector3.up);
		float maxVelocityError = angle;
		float maxVelocity = 10;
		float t = Mathf.Clamp01(Util.ZeroY(rigidbody.velocity).magnitude / maxVelocity);
		return yawError * (1 - t) + maxVelocityError * t;
	}

	protected void FixedUpdate () {
		// Spin comes from level time rather than accumulation: 720 deg/s for the main rotor, 1440
		// deg/s for the tail.
		_mainRotor.transform.localRotation = Quaternion.Euler(-90, -90, Time.timeSinceLevelLoad * 360 * 2);
		_tailRotor.transform.localRotation = Quaternion.Euler(0, -90, Time.timeSinceLevelLoad * 360 * 4);
		
		if (state is Default) {
			var target = Hive.GetTarget(this);
			if (target) {
				// Starts at the first place whose parent is not a place, a route root. With none,
				// Default persists and the search repeats next step.
				var places = Scene.Mission.GetCurrentTask().GetComponentsInChildren<HelicopterPlace>(true);
				foreach (var place in places) {
					if (place.transform.parent && !place.transform.parent.GetComponent<HelicopterPlace>()) {
						states.Change(new Fly(place));
						break;
					}
				}
			}
		} else if (state is Dying) {
			if (_mainRotor) {
				_mainRotor.GetComponent<Animation>().Play(_mainRotor.GetComponent<Animation>().clip.name, PlayMode.StopAll);
			}
			if (_tailRotor) {
				_tailRotor.GetComponent<Animation>().Play(_tailRotor.GetComponent<Animation>().clip.name, PlayMode.StopAll);
			}
		} else if (state is Fly) {
			var fly = (Fly)state;

			// The attack window only counts down on steps where a selected weapon passes
			// IsActuallyShooting, so turning toward the target costs no attack time.
			bool isShooting = false;
			foreach (var kvp in _weapons) {
				if ((_shootWithMG && kvp.Key.data.type != WeaponData.Type.Launcher) || (!_shootWithMG && kvp.Key.data.type == WeaponData.Type.Launcher)) {
					if (IsActuallyShooting(kvp.Key)) {
						isShooting = true;
						break;
					}
				}
			}
			if (isShooting) {
				fly.attackTimeLeft -= Time.fixedDeltaTime;
			}

			var target = Hive.GetTarget(this);
			// With no target, shootingTo is a point 100 units along -forward.
			shootingTo = !target ? transform.position - transform.forward * 100 : target.Center();
			var distance = fly.currentPlace.transform.position - transform.position;
			if (target && fly.attackTimeLeft > 0) {
				distance = target.Center() - transform.position;
			}
			
			var place_y = fly.currentPlace.transform.position.y;
			var place_speed = fly.currentPlace.speed;
			if (fly.previousPlace) {
				// Leg progress from remaining horizontal distance: t is 0 at 4/3 of the leg length
				// and 1 on arrival. Example: a 40-unit leg with 20 left gives 1 - 0.375 = 0.625.
				float t = (1 - Mathf.Clamp01(0.75f * Util.ZeroY(distance).magnitude / Vector3.Distance(Util.ZeroY(fly.previousPlace.transform.position), Util.ZeroY(fly.currentPlace.transform.position))));
				place_y = Mathf.Lerp(fly.previousPlace.transform.position.y, fly.currentPlace.transform.position.y, t);
				place_speed = Mathf.Lerp(fly.previousPlace.speed, fly.currentPlace.speed, t);
				// Leaving an attack place, speed jumps straight to the current place's speed
				// instead of blending.
				if (fly.previousPlace && fly.previousPlace.attackPoint) {
					place_speed = fly.currentPlace.speed;
				}
			}

			// The goal is projected onto the local yaw and pitch planes. World up is projected
			// onto the roll plane, and horizontal forward gives a level-pitch reference for
			// nullPitchError.
			var distance_yawAxis = (transform.forward * Vector3.Dot(distance, transform.forward) + transform.right * Vector3.Dot(distance, transform.right)).normalized;
			var distance_pitchAxis = (transform.forward * Vector3.Dot(distance, transform.forward) + transform.up * Vector3.Dot(distance, transform.up)).normalized;
			var up_rollAxis = (transform.right * Vector3.Dot(Vector3.up, transform.right) + transform.up * Vector3.Dot(Vector3.up, transform.up)).normalized;
			var fwdUp_pitchAxis = (transform.forward * Vector3.Dot(Util.ZeroY(transform.forward), transform.forward) + transform.up * Vector3.Dot(Util.ZeroY(transform.forward), transform.up)).normalized;

			var speedError = place_speed - rigidbody.velocity.magnitude;
			var yawError = Firearm.GetAngle(transform.forward, distance_yawAxis, transform.up);
			var pitchError = Firearm.GetAngle(transform.forward, distance_pitchAxis, transform.right);
			var rollError = Firearm.GetAngle(transform.up, up_rollAxis, transform.forward);
			var nullPitchError = Firearm.GetAngle(transform.forward, fwdUp_pitchAxis, transform.right);
			var heightError = place_y - transform.position.y;

			// During an attack, the speed target becomes zero so the helicopter brakes.
			if (target && fly.attackTimeLeft > 0) {
				speedError = -rigidbody.velocity.magnitude;
			}

			// The order matters: the corrected yaw feeds both the roll and pitch corrections.
			yawError = VelocityYawCorrection(yawError, distance);
			rollError = YawRollCorrection(rollError, yawError);
			pitchError = DistancePitchCorrection(distance.magnitude, speedError, pitchError, nullPitchError);
			pitchError = YawPitchCorrection(yawError, pitchError, nullPitchError);
			pitchError = PitchTresholdCorrection(pitchError, nullPitchError);

			float yawSensitivity = 0.25f;
			float pitchSensitivity = 0.125f;
			float rollSensitivity = 0.125f;
			float heightSensitivity = 0.5f;

			yawError *= yawSensitivity;
			pitchError *= pitchSensitivity;
			rollError *= rollSensitivity;
			heightError *= heightSensitivity;

			float yawLimit = 20;
			float pitchLimit = 10;
			float rollLimit = 10;
			float heightMaxLimit = 3;
			float heightMinLimit = -1;

			// Height stays within -1..3 so lift never drops below 8.8 plus the stabilize term.
			yawError = Mathf.Clamp(yawError, -yawLimit, yawLimit);
			pitchError = Mathf.Clamp(pitchError, -pitchLimit, pitchLimit);
			rollError = Mathf.Clamp(rollError, -rollLimit, rollLimit);
			heightError = Mathf.Clamp(heightError, heightMinLimit, heightMaxLimit);

			float stabilizeThreshold = 0;
			float stabilizeZero = 0;
			float stabilizeMax = 45;
			float stabilizeSpeed = 0.25f;
			float stabilizeEase = Mathf.Clamp01((Mathf.Abs(roll) - stabilizeThreshold) / (stabilizeMax - stabilizeThreshold));
			// Extra lift grows linearly with |roll|, reaching 0.25 at 45 degrees.
			float finalStabilize = stabilizeZero * (1 - stabilizeEase) + stabilizeSpeed * stabilizeEase;

			// Local axes: x carries pitch, y carries yaw and z carries roll.
			_constantForce.relativeTorque = new Vector3(pitchError, yawError, rollError);
			_constantForce.relativeForce = new Vector3(0, 9.8f + heightError + finalStabilize, 0);
			
			float resistThreshold = 0;
			float resistZero = 0;
			float resistMax = 3;
			float resistSpeed = 1;
			// Drag grows with |vertical speed|, reaching 1 at 3 units/s. During an attack it is
			// fixed at 1.01.
			float velEase = Mathf.Clamp01((Mathf.Abs(rigidbody.velocity.y) - resistThreshold) / (resistMax - resistThreshold));
			float finalResist = resistZero * (1 - velEase) + resistSpeed * velEase;

			if (target && fly.attackTimeLeft > 0) {
				finalResist = 1.01f;	
			}

			rigidbody.drag = finalResist;

			float stab = rigidbody.angularVelocity.magnitude;
			float stabThreshold = 0;
			float stabZero = 0;
			float stabMaxThreshold = Mathf.PI * 0.25f;
			float stabMax = 2;
			// Angular drag grows with angular speed, reaching 2 at π/4 rad/s.
			float stabEase = Mathf.Clamp01((stab - stabThreshold) / (stabMaxThreshold - stabThreshold));
			float finalStab = stabZero * (1 - stabEase) + stabMax * stabEase;
			
			rigidbody.angularDrag = finalStab;

			if (!target || (target && fly.attackTimeLeft <= 0)) {
				var alignmentError = Firearm.GetAngle(transform.forward, distance_yawAxis, transform.up);
				var alignmentError01 = 1 - Mathf.Clamp01(Mathf.Abs(alignmentError) / 90);
				float fixedDeltaTime = Time.fixedDeltaTime;
				// The velocity is nudged toward the goal direction at place_speed, weighted by
				// squared alignment: 1 when facing the goal, 0 at 90 degrees or more. Example:
				// fixedDeltaTime 0.02 and 45 degrees off gives 0.02 × 0.25 = 0.005.
				var fraction = fixedDeltaTime * Mathf.Pow(alignmentError01, 2);
				rigidbody.velocity = rigidbody.velocity * (1 - fraction) + distance.normalized * place_speed * fraction;
			}
			
			// Arrival means the collider bounds overlap a cube of side precision × √2 centred on
			// the place.
			Bounds placeBounds = new Bounds(fly.currentPlace.transform.position, Vector3.one * fly.currentPlace.precision * Mathf.Sqrt(2));
			if (capsuleCollider.bounds.Intersects(placeBounds)) {
				List<HelicopterPlace> nexts = new List<HelicopterPlace>();
				for (int i = 0; i < fly.currentPlace.transform.childCount; i++) {
					var child = fly.currentPlace.transform.GetChild(i);
					var place = child.GetComponent<HelicopterPlace>();
					if (place) {
						nexts.Add(place);
					}
				}
				fly.previousPlace = fly.currentPlace;
				fly.attackTimeLeft = 0;
				if (fly.previousPlace.attackPoint) {
					// Opens a tShoot-second window and passes PlanShooting the chosen "mg" or
					// "rockets" parameter times the window length.
					fly.attackTimeLeft = data.tShoot;
					_shootWithMG = Util.Chance(50);
					var rateOfFire = _shootWithMG ? data.GetParam<float>("mg", 0) : data.GetParam<float>("rockets", 0);
					var weaponsToBarrels = _weapons.Keys
						.Where(weapon => _shootWithMG ? weapon.data.type != WeaponData.Type.Launcher : weapon.data.type == WeaponData.Type.Launcher)
						.ToArray();
					PlanShooting(rateOfFire * fly.attackTimeLeft, 0, weaponsToBarrels);
				}
				// Picks a random child place. A leaf sends the route back to startPlace.loopPlace.
				if (nexts.Count > 0) {
					var randomIndex = Random.Range(0, nexts.Count);
					fly.currentPlace = nexts[randomIndex];
				} else {
					fly.currentPlace = fly.startPlace.loopPlace;
				}
			}
		}
		
		OnUpdate(state);
	}
	
	protected override void OnDrawGizmos() {
		if (!Application.isPlaying) return;
		if (state is Fly) {
			Gizmos.color = Color.black;
			Gizmos.DrawLine(transform.position, ((Fly)state).currentPlace.transform.position);
			Gizmos.color = Color.red;
			Gizmos.DrawWireCube(((Fly)state).currentPlace.transform.position, Vector3.one * ((Fly)state).currentPlace.precision * Mathf.Sqrt(2));
			Gizmos.DrawWireCube(capsuleCollider.bounds.center, capsuleCollider.bounds.size);
		}
		base.OnDrawGizmos();
	}

	protected override void OnDestroy() {
		// Removes the launcher handlers that Init subscribed.
		foreach (var kvp in _weapons) {
			if (kvp.Key.data.type == WeaponData.Type.Launcher) {
				kvp.Key.onLaunchAmmoObject -= OnLaunchAmmoObject;
			}
		}
		base.OnDestroy();
	}

	public override void Init(Hive.EnemyInfo newEnemyInfo) {
		base.Init(newEnemyInfo);
		
		LogTo("Char.Helicopter");
		// One machine gun and two rocket launchers, each attached to a named dummy that must exist
		// in the hierarchy.
		var weaponDummies = new Dictionary<string, string>() {
			{"MGDummy", "HelicopterMachinegun"},
			{"RocketDummyRight", "HelicopterRockets"},
			{"RocketDummyLeft", "HelicopterRockets"},
		};
		foreach (var kvp in weaponDummies) {
			var dummyName = kvp.Key;
			var weaponName = kvp.Value;
			var dummy = Util.FindChildInHierarchy(gameObject, dummyName);
			Weapon weapon = Singleton.data.weapons[weaponName].Create();
			Util.SetParentAndReset(weapon.transform, dummy.transform);
			weapon.SetOwner(this);
			if (weapon.data.type == WeaponData.Type.Launcher) {
				weapon.onLaunchAmmoObject += OnLaunchAmmoObject;
			}
			_weapons[weapon] = dummy;
		}
	}

	/// <summary>
	/// Treats "rockets" as damage per second over tShoot, split across 2 × rateOfFire × tShoot
	/// projectiles. Example: 30, tShoot 4 and rateOfFire 2 give 120 / 16 = 7.5 each, set as both
	/// min and max.
	/// </summary>
	void OnLaunchAmmoObject(Weapon launcher, GameObject obj) {
		var projectile = obj.GetComponent<ExplosiveProjectile>();
		if (projectile) {
			var time = data.tShoot;
			int bulletsPerLauncher = 2 * (int)(launcher.rateOfFire * time);
			var damagePerSecond = data.GetParam<float>("rockets", 0);
			var damageForTime = damagePerSecond * time;
			var singleProjDamage = damageForTime / bulletsPerLauncher;
			projectile.MinDamage = singleProjDamage;
			projectile.MaxDamage = singleProjDamage;
		}
	}
	
	// IShooter

	public virtual void OnWeaponShot() {}
	/// <summary>
	/// Outside Fly, or with no attack time left, nothing fires. Weapons of the unselected type are
	/// refused. Rockets alternate by whole seconds: right-side launchers fire on odd seconds,
	/// left-side on even ones.
	/// </summary>
	public virtual bool IsActuallyShooting(Weapon weapon) {
		if (state != null && state is Fly) {
			var fly = (Fly)state;
			if (fly.attackTimeLeft <= 0) {
				return false;
			}
			if (_shootWithMG && weapon.data.type == WeaponData.Type.Launcher) {
				return false;
			}
			if (!_shootWithMG && weapon.data.type != WeaponData.Type.Launcher) {
				return false;
			}
			if (!_shootWithMG) {
				bool isRight = Vector3.Dot((weapon.transform.position - transform.position).normalized, transform.right) > 0;
				if (isRight && (int)(Time.timeSinceLevelLoad) % 2 == 0) {
					return false;
				}
				if (!isRight && (int)(Time.timeSinceLevelLoad) % 2 != 0) {
					return false;
				}
			}

			Transform muzzle = GetMuzzle(weapon, 0);
			Vector3 muzzleDir = Util.ZeroY(muzzle.forward).normalized;
			float dot = Vector3.Dot(muzzleDir, Util.ZeroY(shootingTo - muzzle.position).normalized);
			
			// Fires only when the muzzle's horizontal direction is within about 16 degrees of
			// shootingTo.
			return dot > 0.96f;
		}
		return false;
	}
	
	public virtual Vector3 ShootingTo() {
		return shootingTo;
	}
	
	public virtual Transform GetMuzzle(Weapon weapon, int barrel) {
		return _weapons[weapon].transform;
	}
	
	public virtual bool IsInCover() { return false; }

	private bool IsSelectedWeaponType(Weapon weapon) {  return _shootWithMG ? weapon.data.type != WeaponData.Type.Launcher : weapon.data.type == WeaponData.Type.Launcher; }
}
