/*
 * Drives an enemy tank through a sequence of states: it sleeps, wakes up, then alternates between
 * walking between ChickenPlace points and cycles of aiming, firing and recovering. While doing so
 * it turns its turret, gun and machine-gun mount toward the target and animates its tracks and
 * wheels. Init mounts three weapons under named child objects and queues the opening states;
 * OnEnter, OnUpdate and OnLeave react to each state, and OnUpdate plans the next walk or fire
 * cycle whenever an untimed Waiting state runs. The shootingTo point, set during PreShoot and
 * Shoot, is what gun aiming, lasers and ShootingTo read. Sound instances created in Awake follow
 * the tank and are disposed in OnDestroy.
 */
using System;
using System.Linq;
using UnityEngine;
using Hive = Mission.Hive;

public class Tank : Character, IShooter
{
	/// <summary>
	/// Maps each mounted weapon to the empty child object it hangs from; GetMuzzle returns that
	/// object's transform, and OnEnter finds the rocket launcher by that object's name.
	/// </summary>
	private System.Collections.Generic.Dictionary<Weapon, GameObject> weapons = new System.Collections.Generic.Dictionary<Weapon, GameObject>();
	public const float TankDisappearanceTime = 2f;
	public const float TankDisappearanceDelay = 0.5f;
	/// <summary>
	/// Filled from the current mission task the first time Waiting runs, and stays null until a
	/// task exists.
	/// </summary>
	private System.Collections.Generic.List<ChickenPlace> places;
	/// <summary>
	/// Destination of the most recent Walking state, set in OnEnter; used to avoid picking the same
	/// point again.
	/// </summary>
	private ChickenPlace place;
	/// <summary>
	/// Static, so each call to Init rebuilds it for every tank.
	/// </summary>
	private static System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<System.Type, int>> statesMap;
	private Visual.Laser _laserRocket;
	private Visual.Laser _laserGun;
	/// <summary>
	/// Wheel radii and track texture length are in world units; they convert lead wheel travel into
	/// wheel spin and texture scroll.
	/// </summary>
	public float leadWheelRadius = 0.3f;
	public float supportWheelRadius = 0.425f;
	public float trackTextureLength = 1.44f;
	/// <summary>
	/// Degrees per second passed to Quaternion.RotateTowards for each turret and the gun.
	/// </summary>
	public float mainTurretRotationVelocity = 15f;
	public float mainGunRotationVelocity = 10f;
	public float mgTurretRotationVelocity = 30f;
	/// <summary>
	/// Hull turn speed from the previous frame, stepped by 11.25 per second toward the desired
	/// speed.
	/// </summary>
	private float _lastTargetRotationVelocity;
	/// <summary>
	/// True when the selected weapon is not the machine gun; it enables laser drawing, the
	/// snipering notice and aim point capture.
	/// </summary>
	private bool _useLaserAiming;
	/// <summary>
	/// Target center captured during PreShoot or Shoot while laser aiming at a human in cover;
	/// cleared on entering PreShoot and PostShoot.
	/// </summary>
	private Vector3? _aimPoint;
	/// <summary>
	/// Follows _aimPoint with a lerp factor of 5 per second, starting up to 3 units off the target.
	/// </summary>
	private Vector3 _aimPointSmoothed;
	public Texture laserRedTrail;
	public PhysicMaterial physicMaterial;

	/// <summary>
	/// Weapon chosen for the most recently planned fire cycle; lasers and IsShootingCannon read it.
	/// </summary>
	private Tank.Shoot.With _selectedWeapon;
	/// <summary>
	/// Hull velocity while walking; OnUpdate keeps it pointed straight at the destination.
	/// </summary>
	private Vector3 _velocity = Vector3.zero;

	public Vector3 shootingTo { get; protected set; }

	private float _pitchAngleSmoothed;
	public Transform mainTurret;
	public Transform mainGun;
	public Transform mgTurret;
	public Transform chassis;
	public GameObject leftTrack;
	public GameObject rightTrack;
	public GameObject leftLeadWheel;
	public GameObject rightLeadWheel;
	/// <summary>
	/// Selects APCCannon instead of TankCannon, and makes IsActuallyShooting hold every weapon
	/// until the main gun is aimed.
	/// </summary>
	public bool isAPC;
	/// <summary>
	/// Set by the first Scan from the main turret's collider; weakSpotDamageModifier comes from
	/// that same call.
	/// </summary>
	private Collider weakSpot;
	private int weakSpotHits;
	private float weakSpotDamageModifier = 1f;
	/// <summary>
	/// Lead wheel positions from the previous walking frame; the difference gives the wheel
	/// velocity that drives track animation.
	/// </summary>
	private Vector3 leftLeadWheelPrevPos;
	private Vector3 rightLeadWheelPrevPos;
	/// <summary>
	/// GetComponentsInChildren includes the track's own transform, which the wheel loops skip.
	/// </summary>
	private Transform[] leftTrackWheels;
	private Transform[] rightTrackWheels;
	private Material leftTrackMaterial;
	private Material rightTrackMaterial;
	/// <summary>
	/// Number of fire cycles planned so far; the first cycle always uses the machine gun.
	/// </summary>
	private int numShots;
	private Zenmetor.SoundManager.ISoundEffectInstance _iEngineSound;
	private Zenmetor.SoundManager.ISoundEffectInstance _iMovementSound;
	/// <summary>
	/// Recomputed every OnUpdate; true when the gun points within 0.5 of the line to shootingTo.
	/// </summary>
	private bool _isMainGunAimed;
	/// <summary>
	/// Opening state, queued in Init with a duration of 1.
	/// </summary>
	protected class Sleeping : Character.Staying
	{
	}

	/// <summary>
	/// Queued after Sleeping with a duration of 3; leaving it turns the lamps on.
	/// </summary>
	protected class WakingUp : Character.Staying
	{
	}

	/// <summary>
	/// Movement state whose destination is a ChickenPlace; the base Moving state receives that
	/// place's position.
	/// </summary>
	protected class Walking : Character.Moving
	{
		public ChickenPlace to;

		public Walking(ChickenPlace to) : base(to.transform.position)
		{
			this.to = to;
		}
	}

	/// <summary>
	/// With a nonzero duration it simply times out; with a zero duration OnUpdate decides what to
	/// plan next.
	/// </summary>
	protected class Waiting : Character.Staying
	{
	}

	/// <summary>
	/// Aiming phase: the laser is drawn and shootingTo wobbles around the aim point.
	/// </summary>
	protected class PreShoot : Character.Staying
	{
	}

	/// <summary>
	/// Firing phase; with records which weapon this cycle uses.
	/// </summary>
	protected class Shoot : Character.Staying
	{
		public Tank.Shoot.With with;

		public Shoot(Tank.Shoot.With with)
		{
			this.with = with;
		}

		public enum With
		{
			Machinegun,
			Cannon,
			RocketLauncher
		}
	}

	/// <summary>
	/// Recovery after firing; entering it clears the aim point.
	/// </summary>
	protected class PostShoot : Character.Staying
	{
	}

	/// <summary>
	/// Reports the weapon chosen at the last plan, even outside Shoot, unlike IsShootingWithCannon.
	/// </summary>
	public bool IsShootingCannon()
	{
		return _selectedWeapon == Tank.Shoot.With.Cannon;
	}

	/// <summary>
	/// Prepares lasers, per-tank track materials and sound instances; Init later positions and
	/// starts the sounds.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		CreateLasers();
		if (leftTrack)
		{
			leftTrackWheels = leftTrack.GetComponentsInChildren<Transform>();
			if (leftTrack.renderer)
			{
				// The material is copied so scrolling its texture offset affects only this tank's
				// track.
				leftTrackMaterial = UnityEngine.Object.Instantiate(leftTrack.renderer.material) as Material;
				leftTrack.renderer.material = leftTrackMaterial;
			}
		}
		if (rightTrack)
		{
			rightTrackWheels = rightTrack.GetComponentsInChildren<Transform>();
			if (rightTrack.renderer)
			{
				rightTrackMaterial = UnityEngine.Object.Instantiate(rightTrack.renderer.material) as Material;
				rightTrack.renderer.material = rightTrackMaterial;
			}
		}
		if (leftLeadWheel)
		{
			leftLeadWheelPrevPos = leftLeadWheel.transform.position;
		}
		if (rightLeadWheel)
		{
			rightLeadWheelPrevPos = rightLeadWheel.transform.position;
		}
		// The using block disposes only the effect handle; the spawned instance belongs to the
		// tank until OnDestroy.
		using (var eEngineSound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("tank_idle_loop"))
		{
			_iEngineSound = eEngineSound.SpawnInstance();
		}
		using (var eMovementSound = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("tank_rev"))
		{
			_iMovementSound = eMovementSound.SpawnInstance();
		}
	}

	protected override void OnDestroy()
	{
		if (_iEngineSound != null)
		{
			_iEngineSound.Stop();
			_iEngineSound.Dispose();
		}
		if (_iMovementSound != null)
		{
			_iMovementSound.Stop();
			_iMovementSound.Dispose();
		}
		base.OnDestroy();
	}

	/// <summary>
	/// Sets movement parameters before base.Init, then mounts weapons, adds the lamp glow object,
	/// queues the opening states and starts the engine sound.
	/// </summary>
	public override void Init(Hive.EnemyInfo newEnemyInfo)
	{
		_rotationSpeed = 90f;
		_minDistanceToReachPoint = 2f;
		_isRotatedByAnimation = true;
		// An infinite threshold stops the base class from turning the tank; OnUpdate turns the
		// hull itself.
		_minAbsAngleToAutorotate = float.PositiveInfinity;
		_movementType = MovementType.AgentAnimator;
		statesMap = new System.Collections.Generic.Dictionary<Type, int>
		{
			{
				typeof(Sleeping),
				3
			},
			{
				typeof(WakingUp),
				4
			},
			{
				typeof(Staying),
				1
			},
			{
				typeof(Moving),
				2
			}
		}.ToList();
		base.Init(newEnemyInfo);
		LogTo("Char.Tank");
		// Keys name the child objects to mount on; values are keys into the weapon data table.
		var weaponDict = new System.Collections.Generic.Dictionary<string, string>
		{
			{
				"MGBarrel",
				"TankMachinegun"
			},
			{
				"GunBarrel",
				isAPC ? "APCCannon" : "TankCannon"
			},
			{
				"RocketLauncher",
				"ChickenRocketLauncher"
			}
		};
		foreach (var item in weaponDict)
		{
			var key = item.Key;
			var value = item.Value;
			var weaponEmpty = Util.FindChildInHierarchy(gameObject, key);
			var weapon = Singleton.data.weapons[value].Create();
			weapon.transform.SetParentAndReset(weaponEmpty.transform);
			weapon.SetOwner(this);
			weapons[weapon] = weaponEmpty;
		}
		Util.MoveToLocal(new GameObject("LampGlowPos").SetParent(Util.FindChildInHierarchy(this, "LaserPos")), new Vector3(0f, 0f, 0f), Quaternion.Euler(90f, 0f, 0f));
		// Queues Sleeping for 1, WakingUp for 3, then an untimed Waiting, which triggers the first
		// walk.
		states.Change(new Character.FullState[]
		{
			new Sleeping
			{
				duration = 1f
			},
			new WakingUp
			{
				duration = 3f
			},
			new Waiting()
		});
		if (_iEngineSound != null)
		{
			_iEngineSound.position = transform.position;
			_iEngineSound.Play();
		}
		if (_iMovementSound != null)
		{
			_iMovementSound.position = transform.position;
		}
	}

	/// <summary>
	/// Creates two laser anchors under the LaserPos child, one for the rocket laser and one for the
	/// cannon laser; the lamps stay off until WakingUp ends.
	/// </summary>
	private void CreateLasers()
	{
		var laserPosition = new GameObject("LaserPos").SetParentAndReset(Util.FindChildInHierarchy(this, "LaserPos")).transform;
		_laserRocket = Visual.CreateLaser(laserPosition.gameObject, Color.red, false);
		_laserRocket.barrel = laserPosition;
		var laserPosition2 = new GameObject("LaserPos").SetParentAndReset(Util.FindChildInHierarchy(this, "LaserPos")).transform;
		_laserGun = Visual.CreateLaser(laserPosition2.gameObject, Color.red, false);
		_laserGun.barrel = laserPosition2;
		EnableLamps(false);
	}

	protected override void Start()
	{
		base.Start();
	}

	/// <summary>
	/// Swaps the plain base Staying state for Waiting, so default idles go through this class's
	/// Waiting handling.
	/// </summary>
	protected override Character.CharState Specify(Character.CharState state)
	{
		if (state.GetType() == typeof(Staying))
		{
			return new Waiting();
		}
		return base.Specify(state);
	}

	protected override void OnEnter(Character.CharState state)
	{
		if (state is Walking)
		{
			place = (state as Walking).to;
		}
		Shoot sh;
		if ((sh = (state as Shoot)) != null && sh.with == Tank.Shoot.With.RocketLauncher)
		{
			// Adds four rocket launches and scales their damage. For example, a parameter of 40
			// against a data damage of 10 gives damageMod = 40 / (8 × 10) = 0.5.
			int count = 4;
			var launcher = weapons.First<System.Collections.Generic.KeyValuePair<Weapon, GameObject>>(w => w.Value.name == "RocketLauncher").Key.GetComponent<Launcher>();
			float damage = data.GetParam<float>("chicken", 5, launcher.data.damage);
			launcher.launches += count;
			launcher.damageMod = damage / (8f * launcher.data.damage);
		}
		// An interrupted PreShoot keeps its aim point and does not restart the snipering notice.
		if (state is PreShoot && !state.interrupted)
		{
			_aimPoint = null;
			if (_useLaserAiming)
			{
				Scene.Hive.StartSnipering(this, state.duration);
			}
		}
		if (state is PostShoot)
		{
			_aimPoint = null;
		}
		if (state is Dying)
		{
			// In the tutorial the tank dissolves in place for 2.5 instead of throwing its turret.
			if (Tutorial.IsRunning())
			{
				if (dyingSound.Length > 0)
				{
					Scene.EffectsManager.PlayCachedSound(dyingSound, transform.position);
				}
				base.enabled = false;
				this.Dissolve<MeshRenderer>(2f, 0.5f, Util.ColorFromBytes(198, 107, 255, 0));
				DisappearanceTimeAtLeast(2.5f);
				state.duration = 2.5f;
			}
			else
			{
				PlayDeathEffect();
				foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>())
				{
					// Swaps every renderer to the dissolve shader, with a time window running from
					// now to 2 later.
					renderer.material.shader = Singleton.visual.characterDissolveShader;
					renderer.material.SetFloat("_Time0", Time.timeSinceLevelLoad);
					renderer.material.SetFloat("_Time1", Time.timeSinceLevelLoad + 2f);
					renderer.material.SetTexture("_Noise", Singleton.visual.noiseTexture);
				}
				var mainTurretGO = mainTurret.gameObject;
				// The turret is detached and made dynamic so it can be launched upward at 2.5×4 to
				// 3.5×4, that is 10 to 14 units per second, with a random spin.
				mainTurretGO.transform.parent = null;
				mainTurretGO.SetLayer(Const.LayerRagdoll);
				mainTurretGO.layer = Const.LayerDynamic;
				var rigidbody = mainTurretGO.GetComponent<Rigidbody>();
				rigidbody.isKinematic = false;
				rigidbody.mass = 10f;
				rigidbody.velocity = Vector3.up * Util.Range(2.5f, 3.5f) * 4f;
				rigidbody.maxAngularVelocity = 180f;
				rigidbody.angularDrag = 0.01f;
				rigidbody.AddRelativeTorque(Util.RandomVector(Vector3.one) * Util.Range(25f, 55f), ForceMode.Impulse);
				Scene.EffectsManager.Kill(rigidbody, 2.5f);
				// Attaches a script with an unbounded duration that sometimes emits spark effects
				// at the turret's position.
				mainTurretGO.AddComponent<MiniScript>().Charge(float.MaxValue, null, null, delegate(MiniScript s)
				{
					if (Util.ChancePerTime(10f, s, "spark", 0.2f))
					{
						Scene.EffectsManager.OnRobotDismemberment(s.transform.position, UnityEngine.Random.onUnitSphere);
					}
				}, null);
				gameObject.SetLayer(Const.LayerDefault);
				if (_iEngineSound != null)
				{
					_iEngineSound.Stop();
				}
				if (_iMovementSound != null)
				{
					_iMovementSound.Stop();
				}
				state.duration = 3f;
			}
		}
		if (state is Dying)
		{
			EnableLamps(false);
		}
		base.OnEnter(state);
	}

	/// <summary>
	/// Each frame, in order: the sounds follow the tank, the turrets aim, the hull turns and the
	/// tracks animate while walking, the tank moves, Waiting plans the next step, the aim point
	/// updates, weapons fire, lasers refresh, timed states end, and finally the base update runs.
	/// </summary>
	protected override void OnUpdate(Character.CharState state)
	{
		if (_iEngineSound != null)
		{
			_iEngineSound.position = transform.position;
		}
		if (_iMovementSound != null)
		{
			_iMovementSound.position = transform.position;
		}
		var target = Hive.GetTarget(this);
		var isTargetDrone = target is Drone;
		_isMainGunAimed = false;
		if (state is Alive && target)
		{
			if (mainTurret)
			{
				// ZeroY removes height, so the main turret only yaws.
				var deltaTarget = Util.ZeroY(shootingTo - mainTurret.transform.position);
				var desiredDirection = deltaTarget.normalized;
				var from = Quaternion.LookRotation(mainTurret.transform.forward, mainTurret.transform.up);
				var to = Quaternion.LookRotation(desiredDirection, Vector3.up);
				mainTurret.transform.rotation = Quaternion.RotateTowards(from, to, mainTurretRotationVelocity * Time.deltaTime);
			}
			if (mainGun)
			{
				var mainTurretDir = Util.ZeroY(shootingTo - mainTurret.transform.position).normalized;
				var mainTurretFwd = Util.ZeroY(mainTurret.transform.forward).normalized;
				var angle = Mathf.Abs(Firearm.GetAngle(mainTurretDir, mainTurretFwd, Vector3.up));
				// Raises the aim by the turret's remaining angle divided by 30; an error of 60
				// lifts the point by 2 units while the turret is still turning.
				var delta = shootingTo + Vector3.up * angle / 30f - mainGun.transform.position;
				var desiredDirection = delta.normalized;
				// Projecting onto the turret's forward-up plane lets the gun only pitch relative
				// to the turret.
				desiredDirection = mainTurret.transform.forward * Vector3.Dot(mainTurret.transform.forward, desiredDirection) + mainTurret.transform.up * Vector3.Dot(mainTurret.transform.up, desiredDirection);
				var from = Quaternion.LookRotation(mainGun.transform.forward, mainGun.transform.up);
				var to = Quaternion.LookRotation(desiredDirection, Vector3.up);
				mainGun.transform.rotation = Quaternion.RotateTowards(from, to, mainGunRotationVelocity * Time.deltaTime);
				// Re-projects after rotating, so the gun cannot drift sideways from the turret
				// plane.
				mainGun.transform.forward = mainTurret.transform.forward * Vector3.Dot(mainTurret.transform.forward, mainGun.transform.forward) + mainTurret.transform.up * Vector3.Dot(mainTurret.transform.up, mainGun.transform.forward);
				_isMainGunAimed = Mathf.Abs(Firearm.GetAngle(mainGun.transform.forward, (shootingTo - mainGun.transform.position).normalized, Vector3.Cross(mainGun.transform.forward, desiredDirection))) < (1f / 2f);
			}
			if (mgTurret)
			{
				// The machine-gun mount aims at the target's center, not at shootingTo.
				var deltaTarget = target.Center() - mgTurret.transform.position;
				var desiredDirection = deltaTarget.normalized;
				var from = Quaternion.LookRotation(mgTurret.transform.forward, mgTurret.transform.up);
				var to = Quaternion.LookRotation(desiredDirection, Vector3.up);
				mgTurret.transform.rotation = Quaternion.RotateTowards(from, to, mgTurretRotationVelocity * Time.deltaTime);
			}
		}
		// needMove true means drive forward; false means reverse.
		bool needMove = true;
		bool canMove = false;
		var walking = state as Walking;
		if (walking != null)
		{
			var aim = walking.to.transform.position - transform.position;
			var direction = aim.normalized;
			// Measures the angle to the destination from the front and from the rear, and keeps
			// the smaller one. A destination directly behind gives about 180 from the front and
			// about 0 from the rear, so the tank reverses without turning.
			var mainTurretToTarget = Vector3.Dot(transform.forward, direction) * transform.forward + Vector3.Dot(transform.right, direction) * transform.right;
			var mainTurretAimed = mainTurretToTarget.normalized;
			var angleToTarget = -Firearm.GetAngle(mainTurretAimed, transform.forward, transform.up);
			var mainTurretToTargetInv = Vector3.Dot(-transform.forward, direction) * -transform.forward + Vector3.Dot(transform.right, direction) * transform.right;
			var mainTurretAimedInv = mainTurretToTargetInv.normalized;
			var angleToTargetInv = -Firearm.GetAngle(mainTurretAimedInv, -transform.forward, transform.up);
			float angle = 0;
			if (Mathf.Abs(angleToTarget) < Mathf.Abs(angleToTargetInv))
			{
				angle = angleToTarget;
				needMove = true;
			}
			else
			{
				angle = angleToTargetInv;
				needMove = false;
			}
			// The tank only translates once it is within 1 of facing the destination or facing
			// directly away from it.
			canMove = Mathf.Abs(angle) < 1;
			// The desired turn speed ramps from 0 to 45 over the first 15 of angle error; an error
			// of 7.5 gives 22.5. The actual speed then steps toward it by 11.25 per second.
			var t = Mathf.Clamp01(Mathf.Abs(angle) / 15);
			var angularVelocity = 0 * (1 - t) + 45 * t;
			var thisFrameAccel = angularVelocity - _lastTargetRotationVelocity;
			angularVelocity = _lastTargetRotationVelocity + Mathf.Sign(thisFrameAccel) * 11.25f * Time.deltaTime;
			_lastTargetRotationVelocity = angularVelocity;
			var changeAngle = Mathf.Sign(angle) * angularVelocity * Time.deltaTime;
			// Clamping to the remaining angle prevents overshoot.
			changeAngle = Mathf.Abs(changeAngle) > Mathf.Abs(angle) ? angle : changeAngle;
			transform.Rotate(transform.up, changeAngle);
			if (leftLeadWheel && rightLeadWheel)
			{
				var leftLeadWheelVelocity = (leftLeadWheel.transform.position - leftLeadWheelPrevPos) / Time.deltaTime;
				var rightLeadWheelVelocty = (rightLeadWheel.transform.position - rightLeadWheelPrevPos) / Time.deltaTime;
				leftLeadWheelPrevPos = leftLeadWheel.transform.position;
				rightLeadWheelPrevPos = rightLeadWheel.transform.position;
				var directionSignL = (float)Mathf.Sign(Vector3.Dot(leftLeadWheelVelocity, transform.forward));
				var directionSignR = (float)Mathf.Sign(Vector3.Dot(rightLeadWheelVelocty, transform.forward));
				if (leftTrackMaterial && rightTrackMaterial)
				{
					var leftOffset = leftTrackMaterial.GetTextureOffset("_MainTex");
					var rightOffset = rightTrackMaterial.GetTextureOffset("_MainTex");
					// Scrolls the texture by one repeat for each trackTextureLength travelled,
					// signed by the direction of travel along the hull.
					leftOffset.x += leftLeadWheelVelocity.magnitude * directionSignL * Time.deltaTime * 1f / trackTextureLength;
					rightOffset.x += rightLeadWheelVelocty.magnitude * directionSignR * Time.deltaTime * 1f / trackTextureLength;
					leftTrackMaterial.SetTextureOffset("_MainTex", leftOffset);
					rightTrackMaterial.SetTextureOffset("_MainTex", rightOffset);
				}
				if (leftTrackWheels != null && leftTrackWheels.Length > 0)
				{
					foreach (var leftWheel in leftTrackWheels)
					{
						if (leftWheel == leftTrack.transform)
						{
							continue;
						}
						// Every wheel uses its lead wheel's speed, but spins according to its own
						// radius.
						var wheelRadius = (leftWheel == leftLeadWheel.transform) ? leadWheelRadius : supportWheelRadius;
						// Angle = 360 × distance / circumference. With radius 0.3 the
						// circumference is about 1.885, so travelling that far turns the wheel
						// once.
						var deltaAngle = 360f * leftLeadWheelVelocity.magnitude * Time.deltaTime / (2 * Mathf.PI * wheelRadius);
						leftWheel.Rotate(Vector3.right, directionSignL * deltaAngle, Space.Self);
					}
				}
				if (rightTrackWheels != null && rightTrackWheels.Length > 0)
				{
					foreach (var rightWheel in rightTrackWheels)
					{
						if (rightWheel == rightTrack.transform)
						{
							continue;
						}
						var wheelRadius = (rightWheel == rightLeadWheel.transform) ? leadWheelRadius : supportWheelRadius;
						var deltaAngle = 360f * rightLeadWheelVelocty.magnitude * Time.deltaTime / (2 * Mathf.PI * wheelRadius);
						rightWheel.Rotate(Vector3.right, directionSignR * deltaAngle, Space.Self);
					}
				}
			}
		}
		if (state is Walking)
		{
			if (canMove)
			{
				var delta = (walking.to.transform.position - transform.position);
				// The target speed ramps from 0 to 5 between 2 and 7 units from the destination;
				// at 4.5 units it is 2.5.
				var t = Mathf.Clamp01((delta.magnitude - 2) / 5);
				var targetSpeed = 0 * (1 - t) + 5 * t;
				var speedDiff = targetSpeed - _velocity.magnitude;
				// The acceleration is up to 5, scaled by the speed gap over 2.5, and signed toward
				// the target speed.
				t = Mathf.Clamp01(Mathf.Abs(speedDiff) / 2.5f);
				var actionSpeed = Mathf.Sign(speedDiff) * (0 * (1 - t) + 5 * t);
				_velocity += (needMove ? transform.forward : -transform.forward) * actionSpeed * Time.deltaTime;
				// Forward or reverse only changes the speed; the velocity is always redirected at
				// the destination.
				_velocity = delta.normalized * _velocity.magnitude;
				if (_velocity.magnitude < float.Epsilon)
				{
					actionSpeed = 0;
				}
				var move = _velocity * Time.deltaTime;
				// Snaps onto the destination instead of overshooting it.
				if (move.magnitude > delta.magnitude)
				{
					move = delta;
					actionSpeed = 0;
				}
				transform.position += move;
				if (chassis)
				{
					// Pitches the chassis by -actionSpeed degrees, so the nose tilts while the
					// tank accelerates or brakes.
					chassis.transform.localRotation = Quaternion.RotateTowards(chassis.transform.localRotation, Quaternion.AngleAxis(-actionSpeed, Vector3.right), 5 * Mathf.Abs(actionSpeed) * Time.deltaTime);
				}
				if (_iMovementSound != null)
				{
					_iMovementSound.Play();
				}
			}
		}
		else
		{
			if (chassis)
			{
				// When not walking, the chassis pitch eases back to level at a rate proportional
				// to its current tilt.
				var xRotationAngle = Firearm.GetAngle(chassis.transform.forward.normalized, Util.ZeroY(chassis.transform.forward).normalized, chassis.transform.right.normalized);
				chassis.transform.localRotation = Quaternion.RotateTowards(chassis.transform.localRotation, Quaternion.AngleAxis(0, Vector3.right), 5 * Mathf.Abs(xRotationAngle) * Time.deltaTime);
			}
		}
		// The first Waiting collects the places and walks to the nearest one; the return skips the
		// rest of this frame.
		if (state is Waiting && places == null)
		{
			if (Scene.Mission.GetCurrentTask() != null)
			{
				places = Scene.Mission.GetCurrentTask().GetComponentsInChildren<ChickenPlace>(true).ToList();
			}
			if (places != null && places.Any())
			{
				var nearestPlace = places.OrderBy(c => Vector3.Distance(c.transform.position, transform.position)).First();
				states.Change(new Walking(nearestPlace));
				return;
			}
		}
		else if (state is Waiting && state.duration == 0f)
		{
			// Unless the first history entry is a Walking state, a roll against recoverChance
			// picks another walk; otherwise a fire cycle is planned.
			if (!(states.xhistory.FirstOrDefault() is Walking) && Util.Chance(data.recoverChance))
			{
				var curPlace = places.OrderBy(c => Vector3.Distance(c.transform.position, transform.position)).First();
				// If the nearest point's only neighbor is the last destination, the filter below
				// would leave no candidates, so the last destination is used as the current point.
				if (curPlace != place && curPlace.AdjacentPoints.Length == 1 && curPlace.AdjacentPoints[0] == place)
				{
					curPlace = place;
				}
				if (curPlace.AdjacentPoints.Length > 0)
				{
					states.Plan(new Walking(Util.RandomFrom<ChickenPlace>(curPlace.AdjacentPoints.ToList<ChickenPlace>().Where<ChickenPlace>(p => p != place))));
				}
				else
				{
					states.Plan(new Walking(Util.RandomFrom<ChickenPlace>(places.Where<ChickenPlace>(p => p != place))));
				}
			}
			else
			{
				// Weights come from parameters 0 and 1, each defaulting to 1; the rocket launcher
				// is not listed, so it is never chosen here.
				var weights = new System.Collections.Generic.Dictionary<Tank.Shoot.With, float>
				{
					{
						Tank.Shoot.With.Machinegun,
						data.GetParam<float>("chicken", 0, 1f)
					},
					{
						Tank.Shoot.With.Cannon,
						data.GetParam<float>("chicken", 1, 1f)
					}
				};
				var s = Util.RandomByWeights<Tank.Shoot.With>(weights);
				// The first cycle, or any cycle aimed at a drone, uses the machine gun.
				if (numShots == 0 || isTargetDrone)
				{
					s = Tank.Shoot.With.Machinegun;
				}
				_selectedWeapon = s;
				_useLaserAiming = s != Tank.Shoot.With.Machinegun;
				var preShoot = new PreShoot();
				// A mission modifier of 0.5 makes the randomised pre-shoot time 1.5 times longer.
				preShoot.duration = Util.ApplyRandomness(data.tPreShoot, data.rPreShoot) * (1f + Scene.Mission.PreShootTimeMod(false));
				var shoot = new Shoot(s);
				shoot.duration = Util.ApplyRandomness(data.tShoot, data.rShoot);
				var postShoot = new PostShoot();
				postShoot.duration = Util.ApplyRandomness(data.tPostShoot, data.rPostShoot);
				var stay = new Waiting();
				stay.duration = Util.ApplyRandomness(data.tCovered, data.rCovered);
				states.Plan(new Character.FullState[]
				{
					preShoot,
					shoot,
					postShoot,
					stay
				});
				numShots++;
			}
			// Ends the untimed Waiting so the planned states can begin.
			states.Done();
			return;
		}
		// Captures the aim point once, or every frame for rockets, while laser aiming at a human
		// in cover.
		if (!_aimPoint.HasValue || _selectedWeapon == Tank.Shoot.With.RocketLauncher)
		{
			if (_useLaserAiming)
			{
				if (((state is PreShoot) || (state is Shoot)) && target is Human && ((target as Human).IsInCoverAny()))
				{
					if (!_aimPoint.HasValue)
					{
						// Starts the smoothed point up to 3 units off the target, so the laser
						// sweeps in.
						_aimPointSmoothed = target.Center() + Util.RandomInCircle() * 3f;
					}
					_aimPoint = target.Center();
				}
			}
		}
		if (_aimPoint.HasValue)
		{
			_aimPointSmoothed = Vector3.Lerp(_aimPointSmoothed, _aimPoint.Value, Time.deltaTime * 5f);
		}
		if (state is PreShoot && _aimPoint.HasValue)
		{
			// The wobble amplitude starts at 0.5 and shrinks to 0 as PreShoot progresses; it is
			// oriented toward the target.
			var shift = (1f - state.progress) * (1f / 2f) * (Quaternion.LookRotation(target.Center() - Center()) * new Vector3(Mathf.Sin(5f * Time.time / 0.75f + 1.57079637f), Mathf.Cos(4f * Time.time / 0.75f)));
			shootingTo = _aimPoint.Value + shift;
			if (target is Player)
			{
				if ((target as Player).IsCoveredIn())
				{
					var cover = (target as Player).GetCover();
					// When a covered player's cover has destructibles, the tank aims at the first
					// one's bounds center instead.
					if (cover.GetDestructibles().Count > 0)
					{
						shootingTo = cover.GetDestructibles().First<Destructible>().GetBounds().center + shift;
					}
				}
			}
		}
		Shoot sh;
		if ((sh = state as Shoot) != null)
		{
			// The cannon fires only once the gun is aimed; the other weapons fire at once.
			if ((sh.with == Tank.Shoot.With.Cannon ? _isMainGunAimed : true))
			{
				// Parameter index 3, 4 or 5 for the machine gun, cannon or rockets, with a default
				// of 300.
				int wParam = (sh.with != Tank.Shoot.With.Machinegun) ? ((sh.with != Tank.Shoot.With.Cannon) ? 5 : 4) : 3;
				float speed = data.GetParam<float>("chicken", wParam, 300f);
				float charge = (float)plannedDamage;
				float preShootOvertime;
				// With no earlier Shoot in the history, the time estimate adds 3 to the pre-shoot
				// phases; later cycles count a full cycle instead.
				if (states.xhistory.FirstOfType<Shoot, Character.FullState>() == null)
				{
					preShootOvertime = 3f + data.tBeforeShoot + data.tPreShoot * (1f + Scene.Mission.PreShootTimeMod(false)) + data.tShoot;
				}
				else
				{
					preShootOvertime = data.tPostShoot + data.tAfterShoot + data.tCovered + data.tBeforeShoot + data.tPreShoot * (1f + Scene.Mission.PreShootTimeMod(false)) + data.tShoot;
				}
				float velocity = speed * preShootOvertime;
				// For example, a speed of 300 over a time of 4 gives 1200, so power is the smaller
				// of 600 and plannedDamage.
				float power = Mathf.Min(velocity * 0.5f, charge);
				// Passes only the weapons that IsActuallyShooting currently allows to fire.
				PlanShooting(velocity, power, weapons.Keys.Where<Weapon>(w => IsActuallyShooting(w)).ToArray<Weapon>());
				if (_aimPoint.HasValue && target != null)
				{
					// Moves from the smoothed point toward the target, reaching 80% of the way at
					// the end of Shoot.
					shootingTo = Vector3.Lerp(_aimPointSmoothed, target.Center(), state.progress * 0.8f);
					if (target is Player)
					{
						if ((target as Player).IsCoveredIn())
						{
							var cover = (target as Player).GetCover();
							if (cover.GetDestructibles().Count > 0)
							{
								shootingTo = cover.GetDestructibles().First<Destructible>().GetBounds().center;
							}
						}
					}
				}
				else if (target != null)
				{
					shootingTo = target.Center();
					if (target is Player)
					{
						if ((target as Player).IsCoveredIn())
						{
							var cover = (target as Player).GetCover();
							if (cover.GetDestructibles().Count > 0)
							{
								shootingTo = cover.GetDestructibles().First<Destructible>().GetBounds().center;
							}
						}
					}
				}
			}
		}
		if (_laserRocket != null)
		{
			// The rocket laser shows during PreShoot and Shoot; the cannon laser shows only during
			// PreShoot.
			Visual.UpdateLaser(_laserRocket, ((state is PreShoot) || (state is Shoot)) && _useLaserAiming && _selectedWeapon == Tank.Shoot.With.RocketLauncher, state.progress, ShootingTo());
		}
		if (_laserGun != null)
		{
			Visual.UpdateLaser(_laserGun, (state is PreShoot) && _useLaserAiming && _selectedWeapon == Tank.Shoot.With.Cannon, state.progress, ShootingTo());
		}
		// Timed states end when progress reaches 1; an untimed Waiting is handled above.
		if ((state is Sleeping) || (state is WakingUp) || (state is PreShoot) || (state is Shoot) || (state is PostShoot) || ((state is Waiting) && state.duration != 0f))
		{
			if (state.progress >= 1)
			{
				states.Done();
				return;
			}
		}
		base.OnUpdate(state);
	}

	protected override void OnLeave(Character.CharState state)
	{
		if (state is WakingUp)
		{
			EnableLamps(true);
		}
		if (state is PreShoot && _useLaserAiming)
		{
			// Ends the snipering notice started when PreShoot was entered.
			Scene.Hive.StopSnipering(this);
		}
		base.OnLeave(state);
	}

	protected override void OnHurt()
	{
		base.OnHurt();
	}

	private void SetPain(int pain)
	{
		_animator.SetInteger(Animator.StringToHash("pain"), pain);
	}

	/// <summary>
	/// Only HitInfo hits near the weak spot are multiplied; each such hit also updates counters and
	/// shows a message.
	/// </summary>
	protected override float ModifyDamage(float damage, DamageInfo info)
	{
		if (info is HitInfo)
		{
			var hitInfo = info as HitInfo;
			if (hitInfo.hitObject && IsWeakSpotHit(weakSpot, hitInfo.hitPoint, hitInfo.weakSpotDistance))
			{
				damage *= weakSpotDamageModifier;
				weakSpotHits++;
				Singleton.statistics.missionStatistics.weakSpotHits++;
				Scene.EffectsManager.PlayCachedSound("weak_spot", Vector3.zero);
				var cs = GetComponent<CharacterStatus>();
				if (cs)
				{
					cs.ReportQuick(UIUtil.ToNGUIString(Color.red) + Zenmetor.Localization.Strings.GetString("Critical Hit!"));
				}
			}
		}
		return base.ModifyDamage(damage, info);
	}

	/// <summary>
	/// Clears the pain value once its animator transition starts, so it does not fire again.
	/// </summary>
	protected override void OnBaseLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
	{
		if (transitionInfo.userNameHash == Animator.StringToHash("pain"))
		{
			SetPain(0);
		}
	}

	/// <summary>
	/// Searches for the lamp objects by name on every call.
	/// </summary>
	public void EnableLamps(bool enable)
	{
		Util.FindCustomChildren(this, (GameObject o) => o.name == "LampGlowPos").ToList<GameObject>().ForEach(delegate(GameObject o)
		{
			o.SetActive(enable);
		});
	}

	/// <summary>
	/// Overrides the base resizing with nothing, so collider sizes stay as they are.
	/// </summary>
	protected override void UpdateColliderSizes()
	{
	}

	/// <summary>
	/// Invulnerable tanks ignore scans; only the first scan records the weak spot and its damage
	/// modifier.
	/// </summary>
	public override void Scan(float damageModifier, bool scanExplosivePoints)
	{
		if (isInvulnerable)
		{
			return;
		}
		if (!IsScanned())
		{
			weakSpot = mainTurret.GetComponent<Collider>();
			if (!weakSpot)
			{
				weakSpot = mainTurret.GetComponentInChildren<Collider>();
			}
			weakSpotDamageModifier = damageModifier;
		}
		base.Scan(damageModifier, scanExplosivePoints);
	}

	/// <summary>
	/// Returns null until the tank has been scanned.
	/// </summary>
	public override Collider GetWeakSpot()
	{
		return IsScanned() ? weakSpot : null;
	}

	public override int GetWeakSpotHits()
	{
		return weakSpotHits;
	}

	public virtual void OnWeaponShot()
	{
	}

	public bool WantToShoot()
	{
		return state is PreShoot;
	}

	public bool IsShooting()
	{
		return state is Shoot;
	}

	public bool IsShootingWithMachinegun()
	{
		return (state is Shoot) && (state as Shoot).with == Tank.Shoot.With.Machinegun;
	}

	public bool IsShootingWithCannon()
	{
		return (state is Shoot) && (state as Shoot).with == Tank.Shoot.With.Cannon;
	}

	public bool IsShootingWithRockets()
	{
		return (state is Shoot) && (state as Shoot).with == Tank.Shoot.With.RocketLauncher;
	}

	/// <summary>
	/// A null weapon means any Shoot counts. Otherwise the weapon name, with a Tank or APC prefix
	/// removed, must match the Shoot choice; for example, TankCannon becomes Cannon. Cannons, and
	/// every weapon on an APC, also need the gun to be aimed.
	/// </summary>
	public bool IsActuallyShooting(Weapon weapon)
	{
		Shoot s = state as Shoot;
		if (weapon == null)
		{
			return s != null;
		}
		if (s == null)
		{
			return false;
		}
		if (Util.WithoutPrefix(weapon.name, "Tank") != s.with.ToString() && Util.WithoutPrefix(weapon.name, "APC") != s.with.ToString())
		{
			return false;
		}
		if (weapon.name.Contains("Cannon") || isAPC)
		{
			return _isMainGunAimed;
		}
		return true;
	}

	public Character ShootingToCharacter()
	{
		return Hive.GetTarget(this);
	}

	public Vector3 ShootingTo()
	{
		return shootingTo;
	}

	/// <summary>
	/// The barrel index is ignored; each weapon has a single muzzle.
	/// </summary>
	public Transform GetMuzzle(Weapon weapon, int barrel)
	{
		return weapons[weapon].transform;
	}

	public bool IsInCover()
	{
		return false;
	}

	/// <summary>
	/// Also true during the opening Sleeping and WakingUp states.
	/// </summary>
	public bool IsMovingToPlace()
	{
		return state is Walking || state is WakingUp || state is Sleeping;
	}
}
