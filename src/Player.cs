/*
 * Drives the player character. Each frame it picks a shot point, either from the point-shooting
 * HUD or from a ray through the on-screen sight, decides when firing may begin, and blends the
 * animator's look weights and body turn toward that point. OnUpdate clears the shooting flags and
 * calls Aim for the covered-out states, then BlendAimingAnimation, which reads the shootingTo
 * point Aim wrote and sets the IK weight that CanActuallyShoot checks. The defense field and
 * hostile response keep their own timers and copied materials, and LateUpdate advances them; the
 * pulse wall and rocket strike start on demand. Awake and Start build the state in order, and
 * OnDestroy undoes the subscriptions and the field.
 */
using Zenmetor.SoundManager;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Hive = Mission.Hive;

public class Player : Human
{
	public Player() {}

	/// <summary>
	/// A Staying state for the win pose. When start is true, OnEnter teleports the player into the
	/// mission's starting cover instead of running the normal entry.
	/// </summary>
	protected class Posing : Staying {
		public bool start;
		public Posing(bool start) {
			this.start = start;
		}
	}

	public float fireStateSpeedCoeff = 0.5f;
	public float runningSpeedCoeff = 2f;	
	/// <summary>
	/// Seconds a standing player must hold a locked victim before AutoFireAim sets isShooting.
	/// </summary>
	public const float fireDelaySec = 0.01f;
	public float fireStateDelaySec = 0.4f;
	/// <summary>
	/// Names of cached sounds; OnFootstep plays one at random, and a null or empty array plays
	/// nothing.
	/// </summary>
	public string[] footStepSound;

	/// <summary>
	/// Awake makes the body collider ignore these three colliders, but only when all three are
	/// assigned.
	/// </summary>
	public GameObject groundTrigger;
	public GameObject leftFootCollider;
	public GameObject rightFootCollider;

	/// <summary>
	/// Update sets its brightness every frame from the camera angle and a sine pulse.
	/// </summary>
	public LensFlare rearLightFlare;
	public float rearLightBrightnessFrom = 0.7f;
	public float rearLightBrightnessTo = 1f;
	public float rearLightBrightnessFreq = 5f;
	public float missionFinalFade = 0.46f;

	public Renderer[] renderersToSetMaterial;	

	private HudScreen _hud;
	/// <summary>
	/// Cleared at the start of every OnUpdate, and set again only by AutoFireAim once a target
	/// passes the range, friend and explosive checks; while it is false the fire delay is reset.
	/// </summary>
	private bool _isVictimLocked;
	/// <summary>
	/// Counts down with the scaled deltaTime while a victim stays locked. It resets to 0 while the
	/// player moves and to fireDelaySec while standing, so only a standing player waits.
	/// </summary>
	private float _fireDelayCountDown;
	private Cover _lastCover;
	private CountdownTimer _coverTimer = new CountdownTimer();
	/// <summary>
	/// Target hand for the animator: 1 means right and 0 means left. The smoothed copy moves toward
	/// it at 3 units per scaled second, and IsProperHandSelected requires the smoothed value to be
	/// within 0.1 of either end.
	/// </summary>
	private float _isWeaponRightBool;
	private float _isWeaponRightBoolSmoothed;
	/// <summary>
	/// Animator lookX and lookY blend weights, kept in [-1, 1] after BlendAimingAnimation lets them
	/// overshoot for one frame to turn the body.
	/// </summary>
	private float _lookWeightX;
	private float _lookWeightY;
	/// <summary>
	/// Found by child name in Awake; they are the aim origin for the look blend whenever the player
	/// is not covering in or out.
	/// </summary>
	private Transform _aimLeftDummy;
	private Transform _aimRightDummy;

	/// <summary>
	/// Memory of the last SpreadAim hit, used by AutoFireAim to keep aiming at a target for a short
	/// inertia window after it leaves the spread.
	/// </summary>
	private float _lastTargetDetectionTime;
	private float _lastTargetDetectionDistance;
	private GameObject _lastTargetDetectionObject;
	private Vector3 _lastTargetDetectionPoint = Vector3.zero;
	private Vector3 _lastTargetDetectionObjectPos = Vector3.zero;
	/// <summary>
	/// Hidden in Start, toggled through IsGridEnabled and snapped to the grid in LateUpdate.
	/// </summary>
	private Projector _gridProjector;     // EDITOR ONLY
	
	/// <summary>
	/// Created from resources on the first overheat and then reused, being shown and hidden rather
	/// than destroyed.
	/// </summary>
	private GameObject _overheatPFX;

	public PlayerConsumables consumables { get; private set; }
	public bool IsVictimLocked { get { return _isVictimLocked; } }	
	public CostumeData costumeData { get; set; }

	/// <summary>
	/// Write it only through the dualWieldMode property, so that a change starts the hand-switch
	/// delay.
	/// </summary>
	private DualWieldMode _dualWieldMode;

	/// <summary>
	/// True only when a HUD exists and reports point shooting. It drives both the scaled deltaTime
	/// and the animator speed in OnUpdate.
	/// </summary>
	public bool isPointShooting {
		get {
			return Singleton.nui.hud != null && Singleton.nui.hud.IsPlayerShootingWithPointShooting();
		}
	}

	public float pointShootingAnimatorSpeedFactor = 10f;
	/// <summary>
	/// While point shooting, a 0.02 s frame counts as 0.1 s with the default factor of 5. It scales
	/// rotation, look blending, hand smoothing and the fire delay; the ability timers use unscaled
	/// Time.deltaTime.
	/// </summary>
	private float deltaTime {
		get {
			return Time.deltaTime * (isPointShooting ? pointShootingTimeSpeedFactor : 1f);
		}
	}
	public float pointShootingTimeSpeedFactor = 5f;

	// Hash ids
	private static int _lookXHash = Animator.StringToHash("lookX");
	/// <summary>
	/// Hashed once, so the animator setters in OnUpdate and BlendAimingAnimation avoid string
	/// lookups every frame.
	/// </summary>
	private static int _lookYHash = Animator.StringToHash("lookY");
	private static int _isTwoHandsAimingHash = Animator.StringToHash("isTwoHandsAiming");
	private static int _isWeaponRightBoolHash = Animator.StringToHash("isWeaponRightBool");

	/// <summary>
	/// Runs for 0.3 s after every change of hand mode; while it runs, IsProperHandSelected is
	/// false, so shooting and look blending pause.
	/// </summary>
	private CountdownTimer _dualWieldModeChangedDelayTimer = new CountdownTimer();

	/// <summary>
	/// One frame of auto-fire aiming: the root object under the sight and that frame's unscaled
	/// duration.
	/// </summary>
	private struct AimingTarget
	{
		public GameObject target;
		public float dt;
		
		public AimingTarget(GameObject _target, float _dt)
		{
			target = _target;
			dt = _dt;
		}
	}
	/// <summary>
	/// AutoFireAim adds a sample each frame and fires only after the same object has been held for
	/// the distance-based minimum delay; any change of object clears the list.
	/// </summary>
	private List<AimingTarget> _aimingHistory = new List<AimingTarget>();

	/// <summary>
	/// Aim picks RightHand or LeftHand each frame; BothHands is set only in Awake and leaves
	/// _isWeaponRightBool unchanged.
	/// </summary>
	public enum DualWieldMode {
		RightHand = 0,
		LeftHand = 1,
		BothHands = 2
	}

	/// <summary>
	/// A single instance is created in Awake and reset and reused by every activation.
	/// </summary>
	private PulseWall _pulseWallObject;

	/// <summary>
	/// Non-null means the defense field is active; the object is created on activation and
	/// destroyed on deactivation.
	/// </summary>
	private GameObject _defenseField;

	private Material _defenseFieldMaterial;
	private float _defenseFieldDuration;
	private float _defenseFieldFadeInDuration;
	private float _defenseFieldFadeOutDuration;
	private float _defenseFieldTime;
	/// <summary>
	/// Damage pool the field absorbs before letting damage through.
	/// </summary>
	private float _defenseFieldHP;
	/// <summary>
	/// Rises by 0.33 for each absorbed hit and decays at 2 per second within [0, 1]; it dims the
	/// field's strength and thickens its shell, so a hit fades out in about 0.17 s.
	/// </summary>
	private float _defenseFieldStability;
	private ISoundEffectInstance _defenseFieldSound;

	/// <summary>
	/// Non-null means hostile response is active.
	/// </summary>
	private Material _hostileResponseMaterial;
	private float _hostileResponseDuration;
	private float _hostileResponseFadeInDuration;
	private float _hostileResponseFadeOutDuration;
	private float _hostileResponseTime;
	/// <summary>
	/// Percent bonuses: 25 turns damage into damage times 1.25.
	/// </summary>
	private float _hostileResponseDamageToEnemies;
	private float _hostileResponseDamageToCovers;

	/// <summary>
	/// Init(null) runs here so the stat health bonuses are in healthTotal before Start copies it
	/// into health.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		Init(null);
		LogTo("Char.Player");

		gizmoBase = (c => "player");

		_hud = Singleton.nui.hud;
		consumables = Util.GetOrAddComponent<PlayerConsumables>(gameObject);
		
		if (groundTrigger && leftFootCollider && rightFootCollider) {
			Physics.IgnoreCollision(collider, groundTrigger.collider);
			Physics.IgnoreCollision(collider, leftFootCollider.collider);
			Physics.IgnoreCollision(collider, rightFootCollider.collider);
		}

		_aimRightDummy = Util.FindChildInHierarchy(gameObject, "aim1").transform;
		_aimLeftDummy = Util.FindChildInHierarchy(gameObject, "aim2").transform;
		
		// Cleared because Start adds the weapon itself, either from the mission or from the
		// equipped loadout.
		inventory.startWeapons = null;
		// Removed again in OnDestroy.
		Singleton.events.onTaskChanged += OnTaskChanged;
		
		localHitEffects = false;

		// BothHands differs from the field's default RightHand, so assigning it here starts the
		// 0.3 s hand-switch timer at spawn.
		dualWieldMode = DualWieldMode.BothHands;
		PreparePulseWall();
	}

	protected override void Start()
	{
		base.Start();
		bool addCurrentWeapon = true;
		// A mission can give weapons. The first one from its list that is missing from the loadout
		// replaces the equipped weapon.
		if (Scene.Mission.mission.giveWeapon != string.Empty) {
			// Parses the list, looks up each weapon's data and keeps only the weapons the player
			// does not own. The query is lazy and is evaluated again by Any, Count and ElementAt.
			var notInLoadout = (from s in Util.HumanListToList(Scene.Mission.mission.giveWeapon)
			                   select Singleton.data.weapons[s] into w
			                   where !Singleton.playerInfo.weapons.HasWeapon(w.name)
			                   select w);

			if (notInLoadout.Any()) {

				// A stored index outside the list falls back to 0. For example, with 3 weapons not
				// owned, a stored index of 5 or -1 becomes 0.
				if (Singleton.statistics.globalStatistics.dailyMissionWeapon < 0
						|| Singleton.statistics.globalStatistics.dailyMissionWeapon > notInLoadout.Count() - 1) {
					Singleton.statistics.globalStatistics.dailyMissionWeapon = 0;
				}

				inventory.AddWeapon(notInLoadout.ElementAt(Singleton.statistics.globalStatistics.dailyMissionWeapon).name);

				// The daily mission weapons at RoyalBusinessCenter01, 02 and 03 door should look like fully upgraded versions. 
				inventory.weapon.data.SetupFullUpgradedWeapon();

				addCurrentWeapon = false;
			}
		}
		if (addCurrentWeapon) {
			inventory.AddWeapon(Singleton.playerInfo.weapons.GetEquippedWeapon());
		}

		// Runs after Init has added the stat bonuses to healthTotal, so the player starts at full
		// boosted health.
		health = healthTotal;

		// Register HUD after init, cause HUD needs firearm
		// initialized native. Subscribing to OnEquippedChanged
		// can't help, cause we need to create icons before
		// weapon equipped (for example, on game start)
		_hud.RegisterPlayer(this);
		// Both registrations need the weapon added above.
		Scene.Camera.RegisterPlayer(this);

		// EDITOR ONLY
		_gridProjector = GetComponentInChildren<Projector>();
		if (_gridProjector) {
			_gridProjector.gameObject.SetActive(false);
		}

		// Base layer 1 is used for two-handed weapons and 0 otherwise; -1 disables the second
		// layer.
		_animatorHelper.secondLayerIndex = -1;
		_animatorHelper.baseLayerIndex =
			inventory.weapon.operation == WeaponData.OperationType.TwoHanded ? 1 : 0;

		// Reads costumeData, which must be assigned before Start runs.
		ApplyPassiveAbilities();

		// Overheat effects are attached only to the weapon held at Start.
		if (inventory != null && inventory.weapon != null) {
			inventory.weapon.useOverheatPFX = true;
			inventory.weapon.OnWeaponCooldown += OnWeaponCooldown;
			inventory.weapon.OnWeaponOverheat += OnWeaponOverheated;
		}
	}

	protected override void OnDestroy() {
		// Start applied a fully upgraded setup to a mission-given weapon's data, so that data's
		// upgrades are refreshed when the player goes away.
		if (Singleton.Exists() && Scene.Exists() && Scene.Mission != null && Scene.Mission.mission != null && Scene.Mission.mission.giveWeapon != string.Empty) {
			if (inventory != null && inventory.weapon != null) {
				inventory.weapon.data.RefreshUpgrades();
			}
		}
		// Stops the field's loop sound and shows the change-cover buttons again.
		if (IsDefenseFieldActive()) {
			DeactivateDefenseField();
		}
		if (Singleton.Exists()) {
			Singleton.events.onTaskChanged -= OnTaskChanged;
			// The cached HUD is preferred; otherwise the current HUD is unregistered.
			if (_hud != null) {
				_hud.UnregisterPlayer();
			} else if (Singleton.nui.hud != null) {
				Singleton.nui.hud.UnregisterPlayer();	
			}
		}
		
		base.OnDestroy();
	}

	public override void Init(Hive.EnemyInfo info) {
		base.Init(info);

		// The same bonus goes to both current and total health, so the health ratio stays
		// unchanged.
		health += Singleton.playerInfo.stats.hpFromBTNodes + Singleton.data.statsUpgradeSumNode.playerHealth;
		healthTotal += Singleton.playerInfo.stats.hpFromBTNodes + Singleton.data.statsUpgradeSumNode.playerHealth;
	}

	protected override void Update() {
		if (_capsuleCollider != null) { // ugly hack, otherwise player can be killed by backstab when dialog is active
			// While a dialog pauses time, the body collider and animator are off, and both come
			// back when it ends.
			bool pausedByDialog = TimeControl.IsPaused(TimeControl.PauseTypes.Dialog);
			_capsuleCollider.enabled = !pausedByDialog;
			_animator.enabled = !pausedByDialog; // this disables also twitching
		}

		if (rearLightFlare) {
			// Brightest when the flare's up axis points back at the camera, and 0 when it faces
			// away.
			float scale = Mathf.Clamp01(-Vector3.Dot(Scene.Camera.transform.forward.normalized, rearLightFlare.transform.up.normalized));
			// The fourth power narrows the visible cone: at 45 degrees the dot of about 0.707
			// becomes about 0.25.
			scale = Mathf.Pow(scale, 4);
			// Pulses between 0.7 and 1 of that value at 5 radians per second with the defaults.
			scale *= Mathf.Lerp(rearLightBrightnessFrom, rearLightBrightnessTo, (Mathf.Sin(Time.time * rearLightBrightnessFreq) + 1f)*0.5f);

			rearLightFlare.brightness = 2f * scale;
		}

		// The flare keeps animating during pauses; only the character logic stops.
		if (TimeControl.IsPaused()) {
			return;
		}

		base.Update();
	}

	protected override void LateUpdate() // EDITOR ONLY
	{
		// align grid, EDITOR ONLY
		if (_gridProjector && _gridProjector.gameObject.activeSelf) {
			// Cells are a seventh of the projector's width: an orthographic size of 3.5 gives
			// 1-unit cells, and the x and z positions snap to multiples of it.
			float gridStep = _gridProjector.orthographicSize * 2 / 7;
			Vector3 gridPos = transform.position;
			gridPos.x = Mathf.Round(gridPos.x / gridStep) * gridStep;
			gridPos.z = Mathf.Round(gridPos.z / gridStep) * gridStep;
			gridPos.y ++;
			// Unparented so the rotation can be set in world space, pointing straight down, then
			// parented again.
			_gridProjector.transform.parent = null;
			_gridProjector.transform.rotation = Quaternion.Euler(new Vector3(90f, 0f, 0f));
			_gridProjector.transform.position = gridPos;
			_gridProjector.transform.parent = transform;
		}

		// Ability timers advance here once per frame.
		UpdateDefenseField();
		UpdateHostileResponse();

		base.LateUpdate();
	}

	public virtual void Aim()
	{
		Weapon currentWeapon = inventory.weapon;
		if (!currentWeapon)
			return;

		// Point shooting aims only at the HUD's current point, only while not reloading, and turns
		// five times faster than normal.
		if (isPointShooting) {
			if (!IsReloading()) {
				HudPointShooting.ShootingPoint shootingPoint = _hud.GetCurrentShootingPoint();
				if (shootingPoint != null && shootingPoint.target != null) {
					shootingTo = shootingPoint.GetWorldPos();
					shootingToObject = shootingPoint.target.gameObject;
					shootingToCharacter = shootingPoint.target;
					isShooting = true;
					RotateTo(shootingTo, deltaTime * _rotationSpeed * 5);
				}
			}
		}
		else {
			// Default shot point at the far plane along the sight ray, so BlendAimingAnimation has
			// a point even when nothing is hit.
			Ray ray = Scene.Camera.camera.ViewportPointToRay(Singleton.nui.hud.GetSightViewportPosition());
			shootingTo = ray.origin + ray.direction * Scene.Camera.camera.far;
			shootingToObject = null; shootingToCharacter = null;
			
			bool autoFire = Singleton.settings.AutoFire;
			if (autoFire)
				AutoFireAim(currentWeapon, ray);
			else
				ButtonFireAim(currentWeapon, ray);
		}
		
		Bot botTarget = (shootingToCharacter ? shootingToCharacter as Bot : null);
		// For dual-wield weapons the hand follows the side of the current cover: the right side
		// uses the right hand. Other weapons always use the right hand.
		if (currentWeapon.operation == WeaponData.OperationType.DualWield) {
			PlayerCover cover = GetCoverAny() as PlayerCover;
			bool isCurrentlyOnTheRight = cover.side == Cover.Side.Right;

			dualWieldMode = (isCurrentlyOnTheRight ? DualWieldMode.RightHand : DualWieldMode.LeftHand);
		}
		else {
			dualWieldMode = DualWieldMode.RightHand;
		}
		
		// The stun modifier is on only when the target is a bot that is not a robot.
		bool stun = botTarget != null && !botTarget.IsRobot();
		
		if (isShooting)
			inventory.weapon.SwitchCustomModifier("stun", stun);
	}
	
	/// <summary>
	/// Finds the target under the sight, keeps aiming at it briefly after it drifts out, and sets
	/// isShooting only after the same target has been held long enough and passes the range, friend
	/// and blast checks.
	/// </summary>
	private void AutoFireAim(Weapon currentWeapon, Ray ray)
	{
		if (wantToShoot && !IsReloading()) {
			Vector3 shootingToTmp;
			GameObject shootingToObjectTmp;
			bool hitAnything = SpreadAim(this, ray.origin, ray.direction * Scene.Camera.camera.far,
			                             inventory.weapon.GetSpreadAngle(), out shootingToTmp, out shootingToObjectTmp);
			shootingTo = shootingToTmp;
			shootingToObject = shootingToObjectTmp;
			shootingToCharacter = Util.FindComponentUpwards<Character>(shootingToObject);
			if (Util.DoRarely(this, "debug", 1f))
				Debug.Log(string.Format ("SpreadAim: hitAnything {0}, to {1}, hitObject {2}", hitAnything, shootingToTmp, shootingToObjectTmp));
			
			// Stores the hit, and where the object was, for the inertia branch below.
			if (hitAnything) {
				_lastTargetDetectionTime = Time.time;
				_lastTargetDetectionDistance = (shootingTo - ray.origin).magnitude;
				_lastTargetDetectionPoint = shootingTo;
				_lastTargetDetectionObject = shootingToObjectTmp;
				_lastTargetDetectionObjectPos = shootingToObjectTmp.transform.position;
			}
			else {
				float closeRange = 1f, farRange = 25f;
				// Maps the last distance from 1 to 25 m onto 0 to 1.
				float closeRangeT = (_lastTargetDetectionDistance - closeRange) / (farRange - closeRange);
				closeRangeT = Mathf.Clamp01(closeRangeT);

				// The inertia window grows from 0.125 s up close to 0.25 s far away: a last hit at
				// 13 m gives T = 0.5 and a window of 0.1875 s.
				float maxInertiaTime = 0.125f * (1 - closeRangeT) + 0.25f * closeRangeT;
				if (Time.time - _lastTargetDetectionTime <= maxInertiaTime) {
					hitAnything = (_lastTargetDetectionObject != null);
					// Shifts the remembered point by how far the object has moved since it was
					// detected.
					shootingTo = _lastTargetDetectionPoint + (
						_lastTargetDetectionObject
						? (_lastTargetDetectionObject.transform.position - _lastTargetDetectionObjectPos)
						: Vector3.zero);
					shootingToObjectTmp = _lastTargetDetectionObject;
					shootingToObject = _lastTargetDetectionObject;
					shootingToCharacter = Util.FindComponentUpwards<Character>(shootingToObject);
				}
			}
			
			if (CanActuallyShoot()) {
				// Walks up to the nearest ancestor that has a Character or Destructible, so each
				// body part counts as the same target.
				GameObject parent = shootingToObjectTmp;
				while(parent && (parent.GetComponent<Character>() == null) && (parent.GetComponent<Destructible>() == null))
					parent = Util.GetParent(parent);

				float distance = 0f;
				if (parent) {
					// Maps 2.5 to 50 m onto 0 to 1; with no target the distance stays 0.
					distance = (((parent.transform.position - transform.position).magnitude - 2.5f) / 47.5f);
				}
				distance = Mathf.Clamp01(distance);

				// make delay between target spotting and opening fire
				// close range - 0.1 seconds, maximum range - 0.5 seconds
				float minDelay = 0.1f * (1 - distance) + 0.5f * distance;
				// Each sample uses unscaled Time.deltaTime, so the lock-on delay does not speed up
				// with point shooting.
				_aimingHistory.Add(new AimingTarget(parent, Time.deltaTime));
				
				// invalidate stays true only if every sample has the same target as the oldest
				// one; otherwise the history is cleared and this frame cannot fire.
				bool invalidate = true;
				float dtSum = 0.0f;
				GameObject expected = _aimingHistory[0].target;
				foreach (AimingTarget at in _aimingHistory) {
					if (at.target != expected)
						invalidate = false;
					dtSum += at.dt;
				}
				if (!invalidate)
					_aimingHistory.Clear();
				// Once the held time reaches minDelay, the oldest sample is dropped and the lock
				// stands. With 0.02 s frames and a 0.1 s delay, five frames on one target are
				// needed.
				if (dtSum >= minDelay && _aimingHistory.Count > 0)
					_aimingHistory.RemoveAt(0);
				else
					invalidate = false;
				
				// go root
				while(shootingToObjectTmp != null
				      && shootingToObjectTmp.GetComponent<Character>() == null
				      && shootingToObjectTmp.GetComponent<Destructible>() == null)
					shootingToObjectTmp = Util.GetParent(shootingToObjectTmp);
				
				// ignore dead ones
				if (shootingToObjectTmp && shootingToObjectTmp.GetComponent<Destructible>()
				    && shootingToObjectTmp.GetComponent<Destructible>().IsDestroyed())
					shootingToObjectTmp = null;
				
				// All three must hold: a live root target, an actual or inertial hit, and a steady
				// aim.
				if (shootingToObjectTmp && hitAnything && invalidate) {
					// too close - forbid shooting
					float distTo = (shootingToObjectTmp.transform.position - transform.position).sqrMagnitude;
					Character otherChar = shootingToObjectTmp.GetComponent<Character>();
					if (distTo > currentWeapon.maxAutofireDistance * currentWeapon.maxAutofireDistance) {
						_hud.ShowCursorInfo(Zenmetor.Localization.Strings.GetString("out of range"));
					}
					else if (otherChar != null && otherChar.IsFriend()) {
						if (otherChar is Bot)
							_hud.ShowCursorInfo(Zenmetor.Localization.Strings.GetString("protect"));
					}
					else if (currentWeapon.IsExplosive()
					         && distTo * .9f < currentWeapon.GetExplosionRadius() * currentWeapon.GetExplosionRadius()) {
						_hud.ShowCursorInfo(Zenmetor.Localization.Strings.GetString("too close"));
					}
					else {
						_hud.ClearCursorInfo();
						_isVictimLocked = true;
						if (_fireDelayCountDown > 0 ) {
							// player should "hold" lock for some time to initiate fire
							// otherwise some random character
							// can be captured by occasional look of player
							_fireDelayCountDown -= deltaTime;
						} else {
							isShooting = true;
						}
					}
				}
			}
		}
		else {
			// Without the wish to shoot, or while reloading, the lock-on history starts over.
			_aimingHistory.Clear();
		}
		
		// reset fire delay
		if (!_isVictimLocked)
			_fireDelayCountDown = direction.magnitude > 0.001f ? 0f : fireDelaySec;
	}

	/// <summary>
	/// Requires the tutorial to allow shooting, a settled hand, an aim IK weight above 0.95 (set by
	/// BlendAimingAnimation) and the CoveredOut state.
	/// </summary>
	public override bool CanActuallyShoot() {
		bool isFinishedDualWield = _aimingIKWeight > 0.95f;
		bool isFullyCovered = state is CoveredOut;
		return Tutorial.playerCanShoot && IsProperHandSelected() && isFinishedDualWield && isFullyCovered;
	}

	private bool IsProperHandSelected() {
		// The smoothed hand value must be within 0.1 of 0 or 1, and the switch timer must have run
		// out.
		bool dualWieldModeSelected = Mathf.Abs(_isWeaponRightBoolSmoothed) < 0.1f || Mathf.Abs(_isWeaponRightBoolSmoothed) > 0.9f;
		bool dualWieldModeChangedDelayTimerExpired = !_dualWieldModeChangedDelayTimer.IsRunning();

		return dualWieldModeSelected && dualWieldModeChangedDelayTimerExpired;
	}

	/// <summary>
	/// In manual fire the shot point comes from the nearest ray hit, and shooting starts whenever
	/// the HUD fire button is held, with or without a target.
	/// </summary>
	private void ButtonFireAim(Weapon currentWeapon, Ray ray) {
		RayCastAndSetShootingInfo(ray);
		if (_hud.IsFireButtonPressed()) {
			isShooting = true;
		}
	}

	private void RayCastAndSetShootingInfo(Ray ray) {
		// RaycastAll returns hits in no set order, so the loop below keeps the nearest one. A hit
		// on a collider of the player's own object is skipped, and if nothing else is hit the
		// far-plane point from Aim remains.
		RaycastHit[] hits = Physics.RaycastAll(ray.origin, ray.direction, Scene.MainCamera.far, Const.MaskHitByProjectile);
		if (hits.Length > 0) {
			RaycastHit first = new RaycastHit();
			first.distance = Mathf.Infinity;
			int hitAnyExceptSelf = 0;
			foreach (RaycastHit hit in hits)
				if (hit.collider.gameObject != gameObject) {
					if (first.distance > hit.distance)
						first = hit;
					++hitAnyExceptSelf;
				}
			
			if (hitAnyExceptSelf > 0) {
				shootingTo = first.point;
				shootingToObject = first.collider.gameObject;
				shootingToCharacter = Util.FindComponentUpwards<Character>(first.collider.gameObject);
			}
		}
	}
	
	/// <summary>
	/// Tries to find a hostile character near the aim ray first, then falls back to a plain ray.
	/// Returns true for a character seen within the spread, or for a ray hit on a Destructible or
	/// on a hitable layer. With no hit at all, hitPoint is the end of dir.
	/// </summary>
	private static bool SpreadAim(Character shooter, Vector3 origin, Vector3 dir, float spreadAngle,
	                           out Vector3 hitPoint, out GameObject hitObject)
	{
		hitPoint = origin + dir;

		RaycastHit hit;
		Ray ray = new Ray(origin, dir.normalized);
		float dist = dir.magnitude;
		float alpha = Mathf.Deg2Rad * spreadAngle;
		// beta is the complement of the spread angle, so sin(alpha)/sin(beta) below equals
		// tan(alpha).
		float beta = Mathf.Deg2Rad * (90f - spreadAngle);
		
		Vector3 posp;
	
		Vector3 dir2 = dir.normalized;
		Vector3 dirXZ = new Vector3(dir2.x, 0, dir2.z).normalized;
		
		Vector3 pos;
		Vector3 xyz;
		Vector3 forw;
		float fov;
		float distz;
		float pixels;
		float dist1;
		float anglez;
		float cos;

		// sprite cast
		Camera cam = Scene.Camera.camera;
		Vector3 right = cam.transform.right;
		// Approximates the horizontal field of view as the aspect ratio times the vertical one.
		fov = cam.aspect * cam.fieldOfView;
		// Screen pixels per degree of that field of view.
		float pixelsFor120Degrees = cam.GetScreenWidth() / fov;

		Collider[] cols;
		int hitCount = 0;
		float curBestDist = float.PositiveInfinity;
		Vector3 curBestPosp = Vector3.zero;
		GameObject curBestGameObject = null;
		// for each character that can be shot
		foreach(var _char in Scene.CharsAll) {
			// Skips characters the scene filter rejects, the shooter itself and any friendly
			// character.
			if (!Scene.FilterChar(_char, normalEscortNotLikeNormal: false) || _char == shooter || _char.IsFriend()) // don't target shooter, fellow-bots or friend
				continue;

			pos = _char.transform.position;
			// Horizontal half-extents only, so the character's height does not widen the
			// tolerance.
			xyz = _char.capsuleCollider.bounds.extents; xyz.y = 0;
			pixels = xyz.magnitude * 2; // it's really our radius of character bound + effective halount of spread angle

			// we presuppose that we allow aimlag error of ~5 pixels
			distz = Vector3.Distance (cam.WorldToScreenPoint(pos - right * pixels / 2), cam.WorldToScreenPoint(pos + right * pixels / 2));
			// Turns the character's on-screen width into an extra angle. A 40-pixel-wide character
			// at 10 pixels per degree adds 5 times 40 over 10, which is 20 degrees.
			anglez = (5f * distz / pixelsFor120Degrees) * Mathf.Deg2Rad;

			// angles of bounding sphere and view direction
			forw = _char.gameObject.transform.position - origin; forw.y = 0; forw.Normalize();
			cos = Vector3.Dot(dirXZ, forw);
			// Skips characters whose horizontal bearing lies outside the spread angle plus that
			// extra angle; since cos is even, the sign of the argument does not matter.
			if (cos <= Mathf.Cos (-alpha - anglez))
				continue;

			// distance to center of bounding sphere
			dist1 = (_char.gameObject.transform.position - origin).magnitude;
			if (dist1 > dist)
				continue;
			
			// that means we have such bounding volume so that
			// cast can hit it
			// vertical size (angular)
			float rad = dist1 * Mathf.Sin (alpha) / Mathf.Sin (beta);
			// destruction center of bounding sphere
			posp = origin + ray.direction * dist1;
			// get all intersecting spheres with this bounding volume
			// remove sphere objects with same layer as character (e.g. exclude inner-body sphere collider)
			cols = Physics.OverlapSphere(posp, rad, Const.MaskAllHitable);
			foreach (var col in cols) {
				// exclude character's inner-body collider
				if (col is SphereCollider && col.gameObject.layer == Const.LayerHitable)
					continue;

				// provide hitPoint for early failure.
				hitPoint = (posp + col.bounds.center) * 0.5f;
				if (col.Raycast(ray, out hit, dist))
					hitPoint = hit.point;
				
				// set actual closest target
				if (curBestDist > dist1 && col.gameObject != shooter.gameObject) {
					curBestDist = dist1;
					curBestPosp = hitPoint;
					curBestGameObject = col.gameObject;
					++hitCount;
				}
			}
		}

		if (hitCount > 0) {
			Vector3 diff = curBestPosp - origin;
			float len = diff.magnitude;
			diff.Normalize ();
			bool covered = Physics.Raycast (origin, diff, out hit, len, Const.MaskObstacles);
			// Accepted when no obstacle is in the way, or when the obstacle hit lies within 0.1 of
			// the candidate point, meaning the candidate itself was hit.
			if (!covered || Mathf.Abs(len - hit.distance) < 0.1f) {
				hitPoint = curBestPosp;
				hitObject = curBestGameObject;
				return true;
			}
		}
		
		// ray cast
		RaycastHit[] rhits = Physics.RaycastAll(ray, dist, Const.MaskHitByProjectile);
		RaycastHit firstHitExceptShooter = new RaycastHit();
		firstHitExceptShooter.distance = Mathf.Infinity;
		curBestGameObject = null;
		hitCount = 0;
		foreach (RaycastHit rhit in rhits) {
			if (rhit.collider.gameObject.GetComponent<Character>() == shooter)
				continue;
			
			if (firstHitExceptShooter.distance > rhit.distance) {
				firstHitExceptShooter = rhit;
				curBestGameObject = rhit.collider.gameObject;
				++hitCount;
			}
		}
		
		if (hitCount > 0) {
			hitPoint = firstHitExceptShooter.point;
			hitObject = curBestGameObject;
			// A ray hit counts only on a Destructible or on a layer within MaskAllHitable;
			// otherwise hitPoint is set but false is returned.
			return Util.FindComponentUpwards<Destructible> (hitObject) ||
				(((1 << firstHitExceptShooter.collider.gameObject.layer) & Const.MaskAllHitable) != 0);
		}
		
		hitObject = null;
		return false;
	}

	public void OnTaskChanged(Task newTask) {
		// Runs on every task change: it refetches the player covers, sorts them, then moves to the
		// nearest one.
		covers = Scene.Mission.GetCovers(Mission.CoverFilter.Player);

		if(covers.Count == 0) {
			return;
		}
		
		// The fighting direction turned 90 degrees about Y; sorting by the dot product orders the
		// covers along that side axis.
		Vector3 right = (Quaternion.Euler(0, 90, 0) * Scene.Mission.FightingDir());
		covers = covers.OrderBy(c => Vector3.Dot(right, c.inside.position)).ToList();
			
		var closest = covers.OrderBy(c => Vector3.Distance(transform.position, c.transform.position)).First();
		// A player who is posing, or about to pose, stays put; the start pose teleports into cover
		// instead.
		if (!WillPose()) {
			MoveToCover(closest);
		}
	}

	/// <summary>
	/// A proportional step toward the target whose size is kept between minOutput and maxOutput
	/// with the sign preserved. Target 0, measured 45 and pk 1/90 give -0.5.
	/// </summary>
	private float SolveBlendWeight(float target, float measured, float pk, float minOutput, float maxOutput) {
		float outp = pk * (target - measured);
		return Mathf.Sign(outp) * Mathf.Clamp(Mathf.Abs(outp), minOutput, maxOutput);
	}

	private void BlendAimingAnimation()
	{
		// Look weights change only while the hand is settled; the body turn and clamping below run
		// every frame.
		bool isProperHandSelected = IsProperHandSelected();

		Transform aim;
		
		bool coveredOutPredicate = IsCoveringOut() || IsCoveringIn();
		
		// Uses the weapon muzzle as the aim origin while covering in or out, and otherwise the
		// hand's aim dummy.
		if (coveredOutPredicate) {
			// fire weapon only if fully covered out
			aim = GetMuzzle (inventory.weapon, 0);
		}
		else {
			aim = (dualWieldMode == DualWieldMode.LeftHand ? _aimLeftDummy : _aimRightDummy);
		}
		
		Vector3 wishDir = (shootingTo - aim.position).normalized;
		Vector3 normal;
		Vector3 down;
		Vector3 up;
		normal = coveredOutPredicate ? aim.right : aim.right;
		// The down and up axes flip with the choice of origin, so both origins give look angles
		// with matching signs.
		down = coveredOutPredicate ? aim.forward : -aim.forward;
		up = coveredOutPredicate ? -aim.up : aim.up;
			
		Vector3 nextDir, best;
		// This overall angle between the wish direction and the aim axis sets the IK weight at the
		// end.
		float aimAngle = Firearm.GetAngle(wishDir, up, Vector3.Cross(wishDir, up).normalized);
		
		// FIRST CASE
		
		nextDir = (normal * Vector3.Dot(normal, wishDir) + up * Vector3.Dot(up, wishDir)).normalized;
		// nextDir = normal horizontal component + up vertical component
		
		best = down;
		
		// Horizontal error: the wish direction projected onto the right and up plane, measured
		// against the down axis.
		float xAngle = Firearm.GetAngle(nextDir, up, best);
		
		// SECOND CASE
		
		nextDir = (best * Vector3.Dot(best, wishDir) + up * Vector3.Dot(up, wishDir)).normalized;
		// nextDir = aim horizontal component + up vertical component
		
		normal = aim.right;
		
		// Vertical error: the projection onto the down and up plane, measured against aim.right.
		float yAngle = Firearm.GetAngle(nextDir, up, normal);

		// process vertical and horizontal axis independently
		if (isProperHandSelected)
		{
			// The step cap grows as (angle / 15) to the power 1.5, so it limits steps only for
			// angles under about 0.4 degrees: at 0.1 degrees the raw step of -0.0011 is cut to
			// -0.00054, which damps jitter near the target.
			float maxXRatio = Mathf.Pow(Mathf.Abs(xAngle) / 15f, 1.5f);
			float maxYRatio = Mathf.Pow(Mathf.Abs(yAngle) / 15f, 1.5f);

			float dx = SolveBlendWeight(0, xAngle, (1f/90f), 0, maxXRatio);
			float dy = SolveBlendWeight(0, -yAngle, (1f/90f), 0, maxYRatio);
			// Blend speed is 4 per scaled second, plus 10 for each unit of step.
			float nsx = 4 + Mathf.Abs(dx) / 0.1f;
			float nsy = 4 + Mathf.Abs(dy) / 0.1f;

			_lookWeightX = Mathf.MoveTowards(_lookWeightX, _lookWeightX + dx, deltaTime * nsx);
			_lookWeightY = Mathf.MoveTowards(_lookWeightY, _lookWeightY + dy, deltaTime * nsy);
		}

		// For character to turn it's body towards the target
		float diff = 0f;
		// Weights pushed past plus or minus 0.9 turn the body instead: a weight of 0.95 gives diff
		// 1, which is 180 degrees per second. This must happen before the clamp below.
		if (_lookWeightX < -0.9f)
			diff = (_lookWeightX + 0.9f) / 0.05f;
		if (_lookWeightX > 0.9f)
			diff = (_lookWeightX - 0.9f) / 0.05f;
		transform.Rotate(Vector3.up, diff * 180 * deltaTime);

		_lookWeightX = Mathf.Clamp(_lookWeightX, -1f, 1f);
		_lookWeightY = Mathf.Clamp(_lookWeightY, -1f, 1f);

		_animator.SetFloat(_lookXHash, _lookWeightX);
		_animator.SetFloat(_lookYHash, _lookWeightY);

		// IK weight falls off with the aim angle over 30 degrees, with a 0.125 power. At 10
		// degrees it is about 0.951, which is enough for CanActuallyShoot; at 15 degrees it is
		// about 0.917, which is not.
		float t = 1 - Mathf.Clamp01 (aimAngle / 30f);
		_aimingIKWeight = Mathf.Pow(t, 0.125f);
	}

	protected override void OnEnter(CharState state) {
		if (state is Posing && (state as Posing).start) {
			// The cover marked missionStartsHere is preferred, otherwise the first cover;
			// OnTaskChanged has already sorted the covers. base.OnEnter is skipped for this state.
			Cover firstSpot = covers.FirstOrDefault(c => c is PlayerCover && (c as PlayerCover).missionStartsHere) ?? covers.First();
			TeleportIntoCover(firstSpot);
			return;
		} else if (state is CoveringOut) {
			Scene.EffectsManager.PlayCachedSound("rbc_exit_cover", transform.position);
		} else if (state is CoveringIn) {
			Scene.EffectsManager.PlayCachedSound("rbc_enter_cover", transform.position);
		}
		
		base.OnEnter(state);
	}

	protected override void OnUpdate(CharState state) {
		// Aiming input counts only while fully covered out; point shooting counts as aiming.
		wantToShoot = (state is CoveredOut) && ((_hud.IsPlayerAiming()) || isPointShooting);
		_animator.speed = (isPointShooting ? pointShootingAnimatorSpeedFactor : 1f);

		// Shooting and lock are cleared every frame, so they hold only for frames in which Aim
		// sets them again.
		isShooting = false;
		_isVictimLocked = false;

		if (state is CoveredOut || state is CoveringOut) {
			Aim(); // Aim first, BlendAimA... uses data from Aim
		}

		// Updates hand blending in every FullState, so the hand keeps settling even while not
		// aiming.
		if (state is FullState) {
			if (dualWieldMode == DualWieldMode.RightHand) {
				_isWeaponRightBool = 1;
			} else if (dualWieldMode == DualWieldMode.LeftHand) {
				_isWeaponRightBool = 0;
			} // dualWieldMode == DualWieldMode.BothHands -> _isWeaponRightBool does not change
			_isWeaponRightBoolSmoothed = Mathf.MoveTowards(_isWeaponRightBoolSmoothed, _isWeaponRightBool, deltaTime * 3);
			_animator.SetBool(_isTwoHandsAimingHash, dualWieldMode == DualWieldMode.BothHands);
			_animator.SetFloat(_isWeaponRightBoolHash, _isWeaponRightBoolSmoothed);
		}

		// While covering out, look weights stay fixed at 0.9 and 0 until the base-layer transition
		// ends; after that they blend normally.
		if (state is CoveringOut && !_animatorHelper.isBaseLayerInTransition) { //Less jerking this way

			_lookWeightX = 0.9f;
			_lookWeightY = 0f;
		
		} else if (state is CoveredOut || state is CoveringOut) { //Even when in the air from moving

			BlendAimingAnimation();

		}

		if (state is CoveredIn) {
			// Pressing fire while covered in starts covering out, and base.OnUpdate is skipped for
			// this frame.
			if (_hud.IsFireButtonPressed()) {
				CoverOut();
				return;
			}
		}
		
		base.OnUpdate(state);
	}
	
	protected override void OnLeave(CharState state) {
		base.OnLeave(state);
	}

	protected override float ModifyDamage(float damage, DamageInfo info) {
		return base.ModifyDamage(damage, info);
	}

	protected override bool CanBeHurt() {
		// The invulnerability setting overrides everything the base allows.
		return (!Singleton.settings.InvulnerablePlayer) && base.CanBeHurt();
	}
	
	protected override bool CanBeStunned (DamageInfo info)
	{
		return false;
	}

	/// <summary>
	/// The defense field takes the damage first, and the base reaction runs only if some damage
	/// gets through; damage of exactly 0 triggers nothing.
	/// </summary>
	public override void OnDamage(DamageInfo damageInfo) {
		if (!CanBeHurt()) {
			return;
		}

		AbsorbDamage(damageInfo);

		if (damageInfo.damage > 0f) {
			base.OnDamage(damageInfo);
		}
	}

	protected override void OnHurt() {
		// The camera flinches in a random direction only for real damage that carries momentum.
		if (Scene.Exists() && Scene.Camera &&
		    lastDamageInfo != null && lastDamageInfo.actualDamage > 0 &&
		    lastDamageInfo.momentum.magnitude > 0)
			Scene.Camera.Flinch(.2f, new Vector3(Util.Range(-0.5f, 0.5f), Util.Range(-0.5f, 0.5f), 0f));

		base.OnHurt();
	}

	protected override void OnDying() {
		// A revive held is used up instead: the player gets back up with full health.
		if (consumables.Consume("revive")) {
			return;
		}
		base.OnDying();
	}


	public void OnWeaponOverheated() {
	   	if (_overheatPFX == null) {
		    _overheatPFX = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("WeaponOverheat")) as GameObject;
	   	}
	   	
	    _overheatPFX.SetActive(true);	
	    // Attached to muzzle 0 in right-hand mode and to muzzle 1 otherwise.
	    Util.SetParentAndReset(_overheatPFX.transform, humanWeapon.GetMuzzle(null,
				                                                             (dualWieldMode == DualWieldMode.RightHand ? 0 : 1)));
	    _overheatPFX.particleSystem.Play(true);
	}

	public void OnWeaponCooldown() {
		if (_overheatPFX == null) {
			return;
		}
		
	    // Detached and hidden but kept, so the next overheat reuses it.
	    _overheatPFX.particleSystem.Stop(true);
	    Util.SetParent(_overheatPFX, null);
	    _overheatPFX.SetActive(false);	
	}
	
	protected override void UpdateColliderSizes() {

		SetColliderSizes(0f, 0.15f);
	}

	public void OnFootstep(Collider footCollider)
	{
		// Steps play only while moving and at the foot collider's position.
		if(IsMoving() && footStepSound != null && footStepSound.Length > 0)
			Scene.EffectsManager.PlayCachedSound(footStepSound[UnityEngine.Random.Range(0, footStepSound.Length)], footCollider.transform.position);
	}
	
	// Wield modes
	public DualWieldMode dualWieldMode {
		get { return _dualWieldMode; }
		private set {
			// The timer starts only on an actual change, so Aim's assignment every frame does not
			// keep it running.
			if (_dualWieldMode != value) {
				_dualWieldModeChangedDelayTimer.Run(0.3f);
			}
			_dualWieldMode = value;
		}
	}

	protected override float GetDyingDuration()
	{
		return 1f;
	}
	
	public bool Consume(string itemName)
	{
		return consumables.Consume(itemName);
	}
	
	public void PlayWin(bool start)
	{
		// The win pose interrupts the current state; StopWin ends it and the animator action.
		states.Interrupt(new Posing(start));
		StartAnimatorAction(AnimatorActions.Win);
	}
	public void StopWin()
	{
		states.Done();
		FinishAnimatorAction();
	}

	protected override void ProcessName()
	{
		base.ProcessName(); // keep tag support

		// hack, remove 2
		if (gameObject.name == "Player2") {
			gameObject.name = "Player";
		}
	}

	private void PreparePulseWall() {
		GameObject go = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("PulseWall")) as GameObject;
		_pulseWallObject = go.GetComponent<PulseWall>();
	}

	/// <summary>
	/// Restarts the one pulse wall from the camera's position, facing the fighting direction, with
	/// the given radii, damages and color.
	/// </summary>
	public void ActivatePulseWall(float baseRadius, float speed, float maxRadius, float damageToCovers, float damageToEnemies, float damageToLoneDestructibles, int colorIndex) {
		if (_pulseWallObject.isRunning) {
			_pulseWallObject.Reset();
		}
		_pulseWallObject.transform.position = Scene.MainCamera.transform.position;
		_pulseWallObject.transform.forward = Scene.Mission.FightingDir();
		_pulseWallObject.Init(baseRadius, speed, maxRadius, damageToCovers, damageToEnemies, damageToLoneDestructibles, colorIndex);
		_pulseWallObject.Run();
	}

	public bool IsDefenseFieldActive() {
		return _defenseField != null;
	}

	public void ActivateDefenseField(float duration, float hp) {
		_defenseFieldDuration = duration;
		_defenseFieldTime = 0;
		_defenseFieldHP = hp;

		// Fades take a third of the duration at most, capped at 0.5 s in and 0.33 s out: 6 s gives
		// 0.5 and 0.33 s, while 0.9 s gives 0.3 s each.
		_defenseFieldFadeInDuration = Mathf.Min(0.5f, _defenseFieldDuration / 3f);
		_defenseFieldFadeOutDuration = Mathf.Min(0.33f, _defenseFieldDuration / 3f);

		_defenseFieldStability = 0;
		
		_defenseField = UnityEngine.Object.Instantiate(UnityEngine.Resources.Load("DefenseField")) as GameObject;

		// A copy of the shared material, so per-field values do not change the asset.
		_defenseFieldMaterial = UnityEngine.Object.Instantiate(Singleton.visual.blueForceField) as Material;
		_defenseField.renderer.material = _defenseFieldMaterial;
		
		_defenseFieldMaterial.SetFloat("_Strength", 0f);
		_defenseFieldMaterial.SetFloat("_Thickness", 0f);
		_defenseFieldMaterial.SetFloat("_Offset", fireDelaySec);
		
		// Change-cover buttons stay hidden while the field lasts; UpdateDefenseField hides them
		// again every frame.
		Singleton.nui.hud.isChangeCoverLeftButtonVisible = false;
		Singleton.nui.hud.isChangeCoverRightButtonVisible = false;

		using(var fx = SoundManager.Instance.GetEffect("shield_button")) {
			fx.Play();
		}

		// The loop sound instance is kept until DeactivateDefenseField stops and disposes it.
		using(var fx = SoundManager.Instance.GetEffect("shield_loop")) {
			if (fx != null) {
				_defenseFieldSound = fx.SpawnInstance();
				_defenseFieldSound.Play();
			}
		}
	}

	public void DeactivateDefenseField() {
		// Does nothing when no field is active, so it can be called at any time.
		if (_defenseField) {
			UnityEngine.Object.Destroy(_defenseField);
			_defenseField = null;
			_defenseFieldMaterial = null;
			Singleton.nui.hud.isChangeCoverLeftButtonVisible = true;
			Singleton.nui.hud.isChangeCoverRightButtonVisible = true;

			if(_defenseFieldSound != null) {
				_defenseFieldSound.Stop();
				_defenseFieldSound.Dispose();
				_defenseFieldSound = null;
			}
		}
	}
	
	private void UpdateDefenseField() {
		if (_defenseField) {
			Func<float, float, float> strengthCurve = (float time, float duration) => {
				// Flicker factor between 0.5 and 1.5, applied only during the fades.
				float perturbation = (2f - Mathf.Sin(Time.timeSinceLevelLoad * time * 25.0f)) / 2;
				if (time < _defenseFieldFadeInDuration) {
					return Mathf.Clamp01(time / _defenseFieldFadeInDuration * perturbation);
				} else if (time > duration - _defenseFieldFadeOutDuration) {
					return Mathf.Clamp01((duration - time) / _defenseFieldFadeOutDuration * perturbation);
				} else {
					return 1f;
				}
			};
			
			Func<float, float, float> thicknessCurve = (float time, float duration) => {
				float baseStrength = 0.5f;
				if (time < _defenseFieldFadeInDuration) { // fade-in
					// Thickness goes from 1 at the start down to 0.5, and back up to 1 at the end:
					// at 0.25 s into a 0.5 s fade-in it is 0.75.
					return baseStrength + (1f - time / _defenseFieldFadeInDuration) * (1f - baseStrength);
				} else if (time > duration - _defenseFieldFadeOutDuration) { // fade-out
					return baseStrength + (1f - (duration - time) / _defenseFieldFadeOutDuration) * (1f - baseStrength);
				} else {
					return baseStrength;
				}
			};

			float playerHeight = Height();
			// The field is drawn with zero strength and thickness unless the player is in cover.
			float heightMultiplier = IsInCoverAny() ? 1 : 0;

			_defenseField.transform.position = transform.position + Vector3.up * playerHeight / 4f;
			_defenseField.transform.rotation = Quaternion.AngleAxis(90, Vector3.right);
			
			// 1.75 times the player's height across and twice the height along its axis, which the
			// rotation above turns upright.
			Util.SetScale(_defenseField.transform, 1.75f * playerHeight, 1.75f * playerHeight, 2 * playerHeight);
			
			_defenseFieldMaterial.SetFloat("_Strength", heightMultiplier * (strengthCurve(_defenseFieldTime, _defenseFieldDuration) - _defenseFieldStability * 0.75f));
			_defenseFieldMaterial.SetFloat("_Thickness", heightMultiplier * (thicknessCurve(_defenseFieldTime, _defenseFieldDuration) + _defenseFieldStability * 0.5f));
			_defenseFieldMaterial.SetFloat("_AppearanceAltitude", transform.position.y + playerHeight);
			_defenseFieldMaterial.SetFloat("_DisappearanceAltitude", transform.position.y);

			// The decay runs after the material values are set, so a fresh hit shows for at least
			// one frame.
			_defenseFieldStability -= 2 * Time.deltaTime;
			_defenseFieldStability = Mathf.Clamp01(_defenseFieldStability);

			_defenseFieldTime += Time.deltaTime;
			
			// Past its duration the field removes itself and brings the change-cover buttons back.
			if (_defenseFieldTime > _defenseFieldDuration) {
				DeactivateDefenseField();
			}
			else {
				Singleton.nui.hud.isChangeCoverLeftButtonVisible = false;
				Singleton.nui.hud.isChangeCoverRightButtonVisible = false;
			}
		}
	}
	
	private void AbsorbDamage(DamageInfo damageInfo) {
		if (_defenseField) {
			_defenseFieldStability += 0.33f;

			// If the dealt damage is a type of HitInfo, we increase the height at which it hits to then slowly move it down
			if (damageInfo is HitInfo) {
				float height = Height();
				HitInfo hitInfo = damageInfo as HitInfo;
				hitInfo.hitPoint += (Scene.MainCamera.transform.forward - hitInfo.momentum.normalized).normalized * height;
				hitInfo.ammoType = WeaponData.AmmoType.Cryo;
			}
			
			// With 50 HP, a 30 hit is fully absorbed and leaves 20 HP. A further 30 hit lets 10
			// through, empties the pool and jumps the timer to the fade-out, so the field ends
			// shortly after.
			if (_defenseFieldHP >= damageInfo.damage) {
				_defenseFieldHP -= damageInfo.damage;
				damageInfo.damage = 0;
			}
			else {
				float remainingDmg = damageInfo.damage - _defenseFieldHP;
				_defenseFieldHP = 0;
				if (_defenseFieldTime < _defenseFieldDuration - _defenseFieldFadeOutDuration) {
					_defenseFieldTime = _defenseFieldDuration - _defenseFieldFadeOutDuration;
				}
				damageInfo.damage = remainingDmg;
			}
		}
	}
	
	public bool IsHostileResponseActive() {
		return _hostileResponseMaterial != null;
	}
	
	public float ModifyDamageToEnemies(float damageToEnemies) {
		if (!IsHostileResponseActive()) {
			return damageToEnemies;
		}
		
		// A 25 percent bonus turns 100 into 125.
		return damageToEnemies *
			(1f + (_hostileResponseDamageToEnemies / 100f));
	}
	
	public float ModifyDamageToCovers(float damageToCovers) {
		if (!IsHostileResponseActive()) {
			return damageToCovers;
		}
		
		return damageToCovers *
			(1f + (_hostileResponseDamageToCovers / 100f));
	}

	public void ActivateHostileResponse(float duration, float damageToEnemies, float damageToCovers) {
		_hostileResponseDuration = duration;
		_hostileResponseTime = 0;
		_hostileResponseDamageToEnemies = damageToEnemies;
		_hostileResponseDamageToCovers = damageToCovers;
		
		// Both fades take a third of the duration at most, capped at 0.75 s.
		_hostileResponseFadeInDuration = Mathf.Min(0.75f, _hostileResponseDuration / 3f);
		_hostileResponseFadeOutDuration = Mathf.Min(0.75f, _hostileResponseDuration / 3f);
		
		// One copy of the red material is added to every weapon model's renderer and removed again
		// when the effect ends.
		_hostileResponseMaterial = UnityEngine.Object.Instantiate(Singleton.visual.redForceField) as Material;
		
		_hostileResponseMaterial.SetFloat("_Strength", 0f);
		_hostileResponseMaterial.SetFloat("_Thickness", 0f);
		_hostileResponseMaterial.SetFloat("_Offset", 0.00625f);
		// the red force field should not appear or disappear while the player is in cover
		_hostileResponseMaterial.SetFloat("_AppearanceAltitude", -transform.position.y);
		_hostileResponseMaterial.SetFloat("_DisappearanceAltitude", -transform.position.y);
		
		for (int i = 0; i < humanWeapon.GetNumWeapons(); i++) {
			var weaponModel = humanWeapon.GetWeaponModel(i);
			MeshRenderer renderer = weaponModel.GetComponentInChildren<MeshRenderer>();
			Singleton.visual.AddMaterial(renderer, _hostileResponseMaterial);
		}
		
		using(var fx = SoundManager.Instance.GetEffect("charge_shot_button")) {
			fx.Play();
		}
	}
	
	private void UpdateHostileResponse() {
		if (_hostileResponseMaterial) {
			Func<float, float, float> strengthCurve = (float time, float duration) => {
				float perturbation = (2f - Mathf.Sin(Time.timeSinceLevelLoad * time * 25.0f)) / 2;
				if (time < _hostileResponseFadeInDuration) {
					return Mathf.Clamp01(time / _hostileResponseFadeInDuration * perturbation);
				} else if (time > duration - _hostileResponseFadeOutDuration) {
					return Mathf.Clamp01((duration - time) / _hostileResponseFadeOutDuration * perturbation);
				} else {
					return 1f;
				}
			};

			Func<float, float, float> thicknessCurve = (float time, float duration) => {
				float baseStrength = 0.875f;
				if (time < _hostileResponseFadeInDuration) { // fade-in
					return baseStrength + (1f - time / _hostileResponseFadeInDuration) * (1f - baseStrength);
				} else if (time > duration - _hostileResponseFadeOutDuration) { // fade-out
					return baseStrength + (1f - (duration - time) / _hostileResponseFadeOutDuration) * (1f - baseStrength);
				} else {
					return baseStrength;
				}
			};

			// Strength peaks at 2; thickness runs from 1 down to 0.875 and back up, with the same
			// flicker during the fades as the defense field.
			_hostileResponseMaterial.SetFloat("_Strength", 2f * strengthCurve(_hostileResponseTime, _hostileResponseDuration));
			_hostileResponseMaterial.SetFloat("_Thickness", thicknessCurve(_hostileResponseTime, _hostileResponseDuration));
			// The offset jitters randomly within about 0.00385 of 0.00625 each frame.
			_hostileResponseMaterial.SetFloat("_Offset", 0.00625f + Util.Range(-0.00385f, 0.00385f));
			
			_hostileResponseTime += Time.deltaTime;
			// Removes the material from every weapon and destroys it; the null material then ends
			// the damage bonuses.
			if (_hostileResponseTime > _hostileResponseDuration) {
				for (int i = 0; i < humanWeapon.GetNumWeapons(); i++) {
					var weaponModel = humanWeapon.GetWeaponModel(i);
					MeshRenderer renderer = weaponModel.GetComponentInChildren<MeshRenderer>();
					Singleton.visual.RemoveMaterial(renderer, _hostileResponseMaterial);
				}
				
				UnityEngine.Object.Destroy(_hostileResponseMaterial);
				_hostileResponseMaterial = null;
			}
		}
	}

	/// <summary>
	/// Filled by ActivateRocketStrike; rocket filters read it when they run, so rockets spare the
	/// current player covers.
	/// </summary>
	private List<Destructible> _cachedPlayerCoversDestructibles = new List<Destructible>();

	private void LaunchRocket(Vector3 source, Transform destination, LauncherData data, float baseDamage) {
		GameObject rocketStrikeItem = UnityEngine.Object.Instantiate(Util.LoadFromResourcesOrBundles("Assets/Weapons/Models/Bundles", data.modelPath)) as GameObject;
		Rocket rocketStrikeRocket = rocketStrikeItem.GetComponent<Rocket>();
		rocketStrikeRocket.transform.position = source;
		rocketStrikeRocket.transform.forward = destination.position - source;
		rocketStrikeRocket.source = this;
		
		// The target position is captured at launch, so the rocket flies to where the target was,
		// not where it moves later.
		Vector3 originalTargetPosition = destination.position;
		
		rocketStrikeRocket.data = data;
		rocketStrikeRocket.target = () => originalTargetPosition;
		rocketStrikeRocket.damage = baseDamage + costumeData.rocketStrikeDamage;
		// Rockets never hit the player, and the destructible filter spares player cover parts.
		rocketStrikeRocket.charFilter =
			(Character c) => {
				return c != this;
			};
		rocketStrikeRocket.destructibleFilter =
			(Destructible d) => {
				return !_cachedPlayerCoversDestructibles.Contains(d);
			};
	}
	
	/// <summary>
	/// Sends up to rocketStrikeRocketsCount rockets: first at shuffled enemies, then any left over
	/// at free enemy covers. For example, with 2 enemies, 3 allowed targets, 2 rockets per target
	/// and 6 rockets, 4 go to enemies and 2 to covers, or none to covers if every cover is
	/// occupied.
	/// </summary>
	public void ActivateRocketStrike(float baseDamage, int rocketsPerValidTarget) {
		_cachedPlayerCoversDestructibles.Clear();
		List<Cover> playerCovers = Scene.Mission.GetCurrentTask().GetPlayerCovers();
		for (int i = 0; i < playerCovers.Count; i++) {
			_cachedPlayerCoversDestructibles.AddRange(playerCovers[i].GetDestructibles());
		}
		
		string rocketStrikeLauncherName = "RocketStrikeLauncher";

		LauncherData rocketStrikeLauncherData = Singleton.data.weapons[rocketStrikeLauncherName] as LauncherData;

		List<Character> enemyTargets = Scene.Enemies;
		Util.Shuffle(enemyTargets);
		List<Cover> freeEnemyCovers = Scene.Mission.GetCovers(Mission.CoverFilter.Enemy).FindAll((Cover c) => {
			return !Scene.Hive.IsCoverOccupied(c);
		});
		Util.Shuffle(freeEnemyCovers);

		int validTargets = Mathf.Min(enemyTargets.Count, costumeData.rocketStrikeTargetsCount);

		List<PlayerDroneSpawn> playerDroneSpawns = Scene.Mission.GetCurrentTask().GetPlayerDroneSpawns();
		int playerDroneSpawnsCount = playerDroneSpawns.Count;
		
		int rocketsToEnemies = Mathf.Min(validTargets * rocketsPerValidTarget, costumeData.rocketStrikeRocketsCount);
		int rocketsToEnemyCovers = freeEnemyCovers.Count > 0 ? costumeData.rocketStrikeRocketsCount - rocketsToEnemies : 0;
		for (int i = 0; i < rocketsToEnemies; i++) {
			// Launch points cycle through the drone spawns, and the targets cycle through the
			// valid enemies.
			LaunchRocket(playerDroneSpawns[i % (playerDroneSpawnsCount)].transform.position, enemyTargets[i % validTargets].transform, rocketStrikeLauncherData, baseDamage);
		}
		
		for (int i = 0; i < rocketsToEnemyCovers; i++) {
			LaunchRocket(playerDroneSpawns[i % (playerDroneSpawnsCount)].transform.position, freeEnemyCovers[i % freeEnemyCovers.Count].transform, rocketStrikeLauncherData, baseDamage);
		}
	}

	/// <summary>
	/// Turns the costume's flat bonuses into weapon multipliers: a base damage of 10 plus a bonus
	/// of 5 gives 1.5, and a 20 percent heat reduction gives 1.2. It also sets the regeneration
	/// rate.
	/// </summary>
	private void ApplyPassiveAbilities() {
		if (costumeData.weaponPowerupUnlock) {
			inventory.weapons.ForEach((Weapon w) => {
				PowerupModifier weaponModifier = w.gameObject.AddComponent<PowerupModifier>();
				weaponModifier.heatReductionModifier = 1f + costumeData.weaponPowerupHeatReduction / 100f;
				weaponModifier.accuracyModifier = 1f + costumeData.weaponPowerupAccuracy / 100f;
				weaponModifier.damageToHumansModifier = (w.damageToHumans + costumeData.weaponPowerupDamage) / w.damageToHumans;
				weaponModifier.damageToRobotsModifier = (w.damageToRobots + costumeData.weaponPowerupDamage) / w.damageToRobots;
				weaponModifier.damageToCoversModifier = (w.damageToCovers + costumeData.weaponPowerupDamage) / w.damageToCovers;
				weaponModifier.rateOfFireModifier = (w.rateOfFire + costumeData.weaponPowerupRateOfFire) / w.rateOfFire;
			});
		}
		regenerationPerSecond = costumeData.regenerationRate;
	}
	
	public int Level { get { return Singleton.playerInfo.stats.level; } }

	public bool IsGridEnabled { // EDITOR ONLY
		get { return _gridProjector ? _gridProjector.gameObject.activeSelf : false; }
		set { if (_gridProjector) { _gridProjector.gameObject.SetActive(value); } }
	}

	public Color GridColor { // EDITOR ONLY
		get { return _gridProjector ? _gridProjector.material.GetColor("_Color") : Color.black; }
		set { if (_gridProjector) { _gridProjector.material.SetColor("_Color", value); } }
	}
	
	public bool IsPosing() {
		return state is Posing;
	}	
	public bool WillPose() {
		// True while posing, or when FirstOfType finds no Posing or FullState in the state
		// history; in that case OnTaskChanged does not move the player.
		return state is Posing || states.xhistory.FirstOfType<Posing, FullState>() == null;
	}
}
