/*
 * Base behaviour for in-game characters, covering health, movement, damage, dying and ragdoll
 * physics. Awake caches components and spawns lamp glows, then Init reads the enemy data, sets
 * health and configures navigation. Init also builds a state machine that starts in Staying; its
 * enter, update and leave callbacks run movement, jumping, dying and death each frame. OnDamage
 * lowers health, raises events and statistics, and at zero health calls OnDying, which queues
 * Dying followed by Dead; entering Dead destroys non-player objects. While dying, MaybeRagdoll
 * hands the body to physics, and LateUpdate keeps dismembered bones shrunk. Projectile helpers
 * split a planned damage budget across planned shots.
 */
using Zenmetor.Localization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using Random = UnityEngine.Random;
using Hive = Mission.Hive;

public class Character : MonoBehaviourExt
{
	/// <summary>
	/// Replaced in Init by the data's health, multiplied by the mission health modifier for every
	/// character except Player.
	/// </summary>
	public float healthTotal = 500;
	/// <summary>
	/// Used as a fraction of healthTotal, not a percentage: with 0.2 and a total of 500,
	/// ModifyDamage trims damage so health stays at 100 or more.
	/// </summary>
	public float minHealthPercent;
	/// <summary>
	/// Added every frame in OnUpdate while the state is Alive, capped at healthTotal.
	/// </summary>
	public float regenerationPerSecond;
	/// <summary>
	/// Replaced in Init by data.speed; for agent movement it is then randomized by
	/// speedMaxRandomness and copied into the agent.
	/// </summary>
	public float speedBase = 1;
	public float speedMaxRandomness;
	public float acceleration = 10;
	/// <summary>
	/// Degrees per second, used as the agent's angular speed, as the Rotate step and as the rate
	/// that smooths the animator angle.
	/// </summary>
	protected float _rotationSpeed = 360;
	public GameObject deathEffect;
	/// <summary>
	/// Sound keys for the effects manager; an empty string skips the sound.
	/// </summary>
	public string hitSound = string.Empty;
	public string exclamationSound = string.Empty;
	public string dyingSound = string.Empty;
	public string deathSound = string.Empty;
	public GameObject[] shadowAnchors = new GameObject[3];
	/// <summary>
	/// Starts as an empty handler, so it can be invoked without a null check.
	/// </summary>
	public Action<Character> onCurrentCoverDestroyed = a => {};

	/// <summary>
	/// Starting budget for ShowBossCutScene retries; each retry subtracts 0.25, so with 1 the
	/// visibility test is skipped on four retries, one second in all.
	/// </summary>
	private const float ShowBossCutSceneDelay = 1f;
	/// <summary>
	/// Crossfade time the PlayAnimation overloads use whenever they are given a negative fade.
	/// </summary>
	private const float defaultFade = 0.3f;
	
	protected CapsuleCollider _capsuleCollider;
	protected CharacterVisual _visual;
	protected CharacterStatus _status;

	/// <summary>
	/// When set, AgentAnimator movement does not turn the transform, and the animator's strafe
	/// parameter is smoothed toward 1.
	/// </summary>
	protected bool _isStrafe;
	protected bool _isRotatedByAnimation = true;
	protected float _animatorAngle;
	protected float _animatorAngleSmoothed;
	private float _animatorSpeed;
	private float _animatorSpeedSmoothed;
	private float _isStrafeSmoothed;

	/// <summary>
	/// Horizontal distance that counts as arrival for agent movement; it is squared before it is
	/// compared with the squared offset.
	/// </summary>
	protected float _minDistanceToReachPoint = 0.25f;
	/// <summary>
	/// Turn angle in degrees above which the transform is rotated in code even when rotation
	/// normally comes from animation.
	/// </summary>
	protected float _minAbsAngleToAutorotate = 45;

	protected Collider _headCollider;
	/// <summary>
	/// Position from the previous Moving update, from which the measured speed and direction are
	/// derived.
	/// </summary>
	private Vector3 previousPos;
	/// <summary>
	/// Ensures the extra 0.1 lift in Update is applied only on the first frame.
	/// </summary>
	private bool shiftedUp;
	private StringBuilder statesDebug = new StringBuilder();

	[NonSerialized]
	public WaveData originalWave;
	protected Hive.EnemyInfo enemyInfo;
	/// <summary>
	/// Created lazily on the first Alive update of a time-based morph and cleared once it stops
	/// running.
	/// </summary>
	private CountdownTimer morphTimer;
	/// <summary>
	/// Maps each spawned flare to its brightness at spawn time, which is the base for the
	/// view-dependent brightness in Update.
	/// </summary>
	protected Dictionary<LensFlare, float> flares = new Dictionary<LensFlare, float>();

	/// <summary>
	/// When false, a lethal hit only sets _delayedDying, and OnUpdate calls OnDying once this
	/// becomes true again while the character is alive.
	/// </summary>
	protected bool _dyingEnabled = true;
	private bool _delayedDying;
	/// <summary>
	/// Sent to the animator as an integer. Surrender also makes the dying duration 7 seconds
	/// instead of 3 and prevents ragdolling.
	/// </summary>
	protected DeathType _deathType;

	/// <summary>
	/// Parameter and tag hashes are computed once, so the per-frame animator calls avoid string
	/// lookups.
	/// </summary>
	private static readonly int _isDyingHash = Animator.StringToHash("isDying");
	private static readonly int _speedHash = Animator.StringToHash("speed");
	private static readonly int _moveYawHash = Animator.StringToHash("moveYaw");
	private static readonly int _isStrafeHash = Animator.StringToHash("isStrafe");
	private static readonly int _DyingHash = Animator.StringToHash("Dying");
	private static readonly int _deathTypeHash = Animator.StringToHash("deathType");

	/// <summary>
	/// The body's velocity saved when the game pauses, restored on resume; resetPhys marks that the
	/// body is currently frozen.
	/// </summary>
	private Vector3 prevVel;
	private bool resetPhys;

	private bool _isScanned;
	private bool _weakSpotIsExploded;

	/// <summary>
	/// Added to by CalcDamageStatistics when this character is the source of damage.
	/// </summary>
	[NonSerialized]
	public float dealtDamage;
	[NonSerialized]
	public float dealtDamageCover;

	/// <summary>
	/// The numeric order matters, because the value is cast to int for the deathType animator
	/// parameter: Casual is 0 and Surrender is 1.
	/// </summary>
	protected enum DeathType
	{
		Casual,
		Surrender
	}

	/// <summary>
	/// Selects how OnUpdate moves the transform. Init turns Unknown into CharController, but only
	/// after the agent setup has been skipped for it.
	/// </summary>
	protected enum MovementType
	{
		Unknown,
		CharController,
		Agent,
		AgentAnimator
	}

	/////////////////////////	
	
	// main states
	protected class CharState : State { }
	protected class FullState : CharState { }
	protected class UpperState : CharState { }

	/// <summary>
	/// Every state here derives from FullState, the type the state machine is built for; IsAlive
	/// and IsNotAlive test against Alive and NotAlive.
	/// </summary>
	protected class NotAlive : FullState { }
	protected class Dying : NotAlive
	{
		/// <summary>
		/// Set once the base layer enters a state tagged Dying; from then on the isDying animator
		/// bool is cleared.
		/// </summary>
		public bool animationStarted;
	}
	protected class Dead : NotAlive { }
	protected class Appearing : NotAlive { }
	
	protected class Alive : FullState { }		
	/// <summary>
	/// Lets the exclamation sound play only once per Staying state.
	/// </summary>
	protected class Staying : Alive { public bool exclaimed; }
	protected class Moving : Alive
	{
		public Vector3 to;
		public bool stayOnEnd = true;
		/// <summary>
		/// A value of -1 is replaced with speedBase when the state is entered.
		/// </summary>
		public float speed = -1;
		public Moving(Vector3 to) { this.to = to; }
		public Moving(Vector3 to, bool stayOnEnd, float speed) { this.to = to; this.stayOnEnd = stayOnEnd; this.speed = speed; }
	}
	protected class Jumping : Alive
	{
		public Vector3 to;
		/// <summary>
		/// Added to the vertical velocity every frame, so a negative value pulls the jump down.
		/// </summary>
		public float gravity;
		public enum State
		{
			Start,
			Middle,
			End
		};
		public Vector3 velocity;
		public State state;
		/// <summary>
		/// When false, OnUpdate does not integrate the jump and the transform is left to other
		/// code.
		/// </summary>
		public bool move = true;
		public Jumping(Vector3 to) {
			this.to = to;
		}
	}

	protected StateMachine<FullState> states { get; private set; }
	/// <summary>
	/// Reads the state machine, so it must not be used before Init has created states.
	/// </summary>
	protected FullState state { get { return states.current; } }


	////////////////////////////	

	// health

	public float health { get; set; }
	/// <summary>
	/// While Moving, this is overwritten each frame with the speed measured from actual
	/// displacement; MaybeRagdoll uses it to launch the body.
	/// </summary>
	public float speed { get; protected set; }
	public Vector3 direction { get; set; }
	
	protected bool preplaced { get; private set; }

	/// <summary>
	/// Added as a displacement of this vector times deltaTime each Moving frame, not integrated as
	/// a velocity; Init sets it to Physics.gravity.
	/// </summary>
	protected Vector3 affectedByGravity { get; set; }
	public bool localHitEffects { get; protected set; }

	public bool isInvulnerable { get; set; }

	private enum Group
	{
		Friend,
		Enemy
	}
	/// <summary>
	/// Set in Init: Player, Hostage, or data named with "friend" are Friend, and all others are
	/// Enemy; projectile team checks rely on it.
	/// </summary>
	private Group group { get; set; }

	/////////////////////////////

	public CapsuleCollider capsuleCollider
	{
		get { return _capsuleCollider; }
	}
	protected NavMeshAgent _navMeshAgent { get; private set; }
	protected NavMeshObstacle _navMeshObstacle { get; private set; }
	protected MovementType _movementType { get; set; }

	protected Animator _animator { get; private set; }
	protected AnimatorHelper _animatorHelper { get; private set; }

	/// <summary>
	/// Every event starts with an empty handler, so raising it needs no null check.
	/// </summary>
	public event Action<Character, DamageInfo> onDamage = (a,b) => {};
	public event Action<Character> onDying = a => {};
	public event Action<Character> onPreDestroy = a => {};
	public event Action<Character> onDestroy = a => {};

	/// <summary>
	/// The most recent accepted damage; the kill event, dissolve delay and ragdoll forces all read
	/// it.
	/// </summary>
	protected DamageInfo lastDamageInfo { get; private set; }

	public Transform headBone { get; private set; }
	
	/// <summary>
	/// Multicast delegates: GismoText calls each handler in the invocation list separately and
	/// joins the non-empty results.
	/// </summary>
	protected Func<Character, string> gizmoBase { get; set; }
	protected Func<Character, string> gizmoText { get; set; }
	protected Func<Character, string> gizmoSelected { get; set; }

	public EnemyData data { get; protected set; }

	/// <summary>
	/// Must run before Init, which reads the animator, capsule and navigation components cached
	/// here.
	/// </summary>
	protected virtual void Awake()
	{
		// Attaches a glow prefab under each child named LampGlowPos and records its flare.
		foreach(GameObject gameObject in Util.FindCustomChildren(this, child => child.name == "LampGlowPos"))
		{
			GameObject lamp = Instantiate(Resources.Load<GameObject>("LampGlow")) as GameObject;
			LensFlare flare = lamp.GetComponent<LensFlare>();
			Util.SetParentAndReset(flare.transform, gameObject.transform);
			float brightness = flare.brightness;  // hack bcs prefab (or script) is being modified on the go
			flares[flare] = brightness;
		}

		_visual = Util.GetOrAddComponent<CharacterVisual>(gameObject);

		_animator = GetComponent<Animator>();
		_animatorHelper = GetComponent<AnimatorHelper>();
		_capsuleCollider = GetComponent<CapsuleCollider>();
		_navMeshAgent = GetComponent<NavMeshAgent>();
		_navMeshObstacle = GetComponent<NavMeshObstacle>();
    }

	public virtual void Init(Hive.EnemyInfo newEnemyInfo)
	{
		LogTo("Char.Base");
		ProcessName();
		// A null argument means the character was placed in the scene, so the info is built from
		// the object itself and preplaced is set below.
		enemyInfo = newEnemyInfo != null ? newEnemyInfo : Hive.EnemyInfo.PrePlaced(gameObject);
		data = enemyInfo.data;

		OnDataChanged(null);

		// Player health is not scaled by the mission; for example, 200 data health with a modifier
		// of 1.5 gives 300.
		healthTotal = data.health * (this is Player ? 1 : Scene.Mission.HealthMod());
		speedBase = data.speed;
		
		// Small lift so the character does not start inside the ground.
		transform.position = transform.position + Vector3.up * 0.05f;
		
		if (newEnemyInfo == null)
			preplaced = true;
		
		health = healthTotal;
		affectedByGravity = Physics.gravity;
		localHitEffects = true;
		isInvulnerable = false;

		gizmoBase = c => "";
		gizmoText = c => "";
		gizmoSelected = c => "";

		// Falls back to the first configured wave when no mission is present.
		originalWave = Scene.Mission ? Scene.Mission.GetCurrentWave() : Singleton.data.waves.Values.First();

		// An Animator without a helper gets one added here, so the state-change callbacks below
		// are always wired when there is an Animator.
		if (_animator != null && _animatorHelper == null)
		{
			_animatorHelper = Util.GetOrAddComponent<AnimatorHelper>(gameObject);
		}

		if (_animatorHelper != null)
		{
			_animatorHelper.onBaseLayerTransitionStarted += OnBaseLayerTransitionStarted;
			_animatorHelper.onSecondLayerTransitionStarted += OnSecondLayerTransitionStarted;

			_animatorHelper.onBaseLayerStateChanged += OnBaseLayerStateChanged;
			_animatorHelper.onSecondLayerStateChanged += OnSecondLayerStateChanged;
		}

		headBone = (_animator != null) && _animator.isHuman ? _animator.GetBoneTransform(HumanBodyBones.Head) : null;
		// Chicken has no humanoid head bone, so a child whose name ends with Object010 is used
		// instead.
		if (!headBone && this is Chicken) {
			headBone = Util.FindCustomChild(this, n => n.name.EndsWith("Object010")).transform;
		}
		_headCollider = headBone != null ? headBone.GetComponent<Collider>() : null;

		// The agent setup runs only for agent movement types; it clamps the character onto the
		// navmesh and copies speed, acceleration, turning and size into the agent.
		if (_movementType == MovementType.Agent || _movementType == MovementType.AgentAnimator)
        {
			Util.PlaceOnNavMesh(gameObject);

			_navMeshAgent.radius = _capsuleCollider.radius;
			speedBase = Util.ApplyRandomness(speedBase, speedMaxRandomness);
			_navMeshAgent.speed = speedBase;
			_navMeshAgent.acceleration = acceleration;
			_navMeshAgent.angularSpeed = _rotationSpeed;
			_navMeshAgent.radius = Radius();
			_navMeshAgent.height = Height();
			_navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
			_navMeshAgent.autoRepath = true;
		}

		if (_navMeshObstacle != null)
		{
			// The obstacle uses twice the capsule radius so other agents keep a wider berth.
			_navMeshObstacle.radius = _capsuleCollider.radius * 2;
			_navMeshObstacle.height = _capsuleCollider.height;
		}

		if (_movementType == MovementType.Unknown)
			_movementType = MovementType.CharController;

		// With Agent movement the agent moves the transform, so root motion is turned off.
		if (_movementType == MovementType.Agent)
			_animator.applyRootMotion = false;

		if (_movementType == MovementType.AgentAnimator)
		{
			// With AgentAnimator the agent only plans the path; OnAnimatorMove applies root motion
			// and PlaceOnNavMesh keeps it on the mesh.
			_navMeshAgent.updatePosition = _navMeshAgent.updateRotation = false;
		}

		group = this is Player || this is Hostage || data.name.Contains("friend") ? Group.Friend : Group.Enemy;

		// Boss data adds KillBoss; Start and ShowBossCutScene also check IsBoss.
		if (data.HasMod("boss"))
		{
			gameObject.AddComponent<KillBoss>();
		}

		// Specify turns a bare Alive into Staying before the machine uses it, and the three
		// callbacks receive every enter, update and leave.
		states = new StateMachine<FullState>(new Staying(), OnEnter, OnUpdate, OnLeave, s => (FullState)Specify(s));

		gizmoBase = c => data.id;
		// Adding to the delegate keeps the earlier empty handler, so the label shows every part
		// that is not empty.
		gizmoText = gizmoText + (c => Util.ToStringShort(state));
		gizmoSelected = gizmoSelected + (c => "plan: " + states.planStr);
		gizmoSelected = gizmoSelected + (c => "history: " + states.historyStr);

		// Registers with the scene; OnDestroy removes the character again.
		Scene.AddChar(this);
	}

	/// <summary>
	/// Outside the tutorial a boss stays invulnerable until MarkCharacterAsBoss clears the flag;
	/// the cut scene check starts half a second after Start.
	/// </summary>
	protected virtual void Start()
	{
		_status = Util.GetOrAddComponent<CharacterStatus>(gameObject);
		UpdateColliderSizes();
		if (IsBoss()) {
			if (!Tutorial.IsRunning()) {
				isInvulnerable = true;
			}

			Invoke("ShowBossCutScene", 0.5f);
		}
	}

	private float _showBossCutSceneTimeout = ShowBossCutSceneDelay;
	/// <summary>
	/// The flag is true outside the tutorial and for Tank, and inside the tutorial it is true only
	/// for characters other than Chicken. When it is true, a main camera exists and no bullet
	/// camera is active, the camera cut scene path runs. Otherwise the boss is simply marked.
	/// </summary>
	private void ShowBossCutScene()
	{
		if (IsBoss()) {
			bool bossCutSceneDisabled = Tutorial.IsRunning() ? !(this is Chicken) : true;
			bossCutSceneDisabled = this is Tank ? true : bossCutSceneDisabled;
			if (!BulletCamera.isBulletCameraExists && Scene.MainCamera && bossCutSceneDisabled) {
				Vector3 from = Scene.MainCamera.transform.position;
				Vector3 to = headBone != null ? headBone.position : Center();
				// Aims half a metre to the camera's right of the head, or of the capsule centre
				// when there is no head bone.
				to += Scene.MainCamera.transform.right * 0.5f;

				bool cameraCanSeePoint = true;
				if (_showBossCutSceneTimeout > 0) {
					cameraCanSeePoint = false;
				}
				else {
					// Once the timeout is used up, the shot proceeds only if nothing in the
					// obstacle mask blocks the line and scan mode is off; otherwise the method
					// retries every 0.25 seconds.
					cameraCanSeePoint = !Physics.Linecast(from, to, Const.MaskObstacles) && !Singleton.nui.hud.IsScanModeActive();	
				}

				if (!cameraCanSeePoint) {
					Invoke("ShowBossCutScene", 0.25f);
					_showBossCutSceneTimeout -= 0.25f;
				}
				else {
					Scene.MainCamera.gameObject.AddComponent<BulletCamera>().Init(from, to, this, 6, 0.125f, 0.25f, 0.75f);
				}
			}
			else {
				MarkCharacterAsBoss();
			}
		}
	}

	/// <summary>
	/// Removes the character from the scene before raising onDestroy, which fires after
	/// onPreDestroy from DestroyMyself.
	/// </summary>
	protected virtual void OnDestroy()
	{
		Scene.RemoveChar(this);
		onDestroy(this);
	}

	protected virtual void Update()
	{
		// This 0.1 lift on the first frame adds to the 0.05 applied in Init.
		if (!shiftedUp) {
			this.transform.position += Vector3.up * 0.1f;
			shiftedUp = true;
		}

		foreach (var flare in flares)
		{
			// Brightness equals 1.5 times the base brightness times the clamped dot product: 1.5b
			// when the flare's down axis faces the camera direction, 0.75b at a dot of 0.5, and 0
			// when it faces away.
			flare.Key.brightness = Mathf.Lerp(1.5f * flare.Value, 0, 1 - Mathf.Clamp01(Vector3.Dot(-flare.Key.transform.up, Scene.Camera.transform.forward)));
		}

		// Dead bodies are frozen while time is paused. Their velocity is stored, all constraints
		// are set and velocity is zeroed; on resume the constraints are cleared and the stored
		// velocity is restored.
		if (IsNotAlive()) {
			if (TimeControl.IsPaused() && !resetPhys) {
				prevVel = this.rigidbody.velocity;
				this.rigidbody.constraints = RigidbodyConstraints.FreezeAll;
				this.rigidbody.isKinematic = false;
				this.rigidbody.velocity = Vector3.zero;
				resetPhys = true;
			}
			else if (resetPhys && !TimeControl.IsPaused()) {
				this.rigidbody.constraints = RigidbodyConstraints.None;
				this.rigidbody.velocity = prevVel;
				this.rigidbody.isKinematic = true;
				prevVel = Vector3.zero;
				resetPhys = false;
			}
		}

		// Drives OnUpdate for the current state and any state transitions queued by Change or
		// Done.
		states.Update();
	}

	/// <summary>
	/// Runs after the frame's animation, so collider fitting, dismemberment and bone hiding work on
	/// the final pose.
	/// </summary>
	protected virtual void LateUpdate()
	{
		UpdateColliderSizes();
		UpdateDismemberment();
		UpdateHiddenBones();
	}

	/// <summary>
	/// Only the exact Alive type is replaced; subclasses of Alive pass through unchanged.
	/// </summary>
	protected virtual CharState Specify(CharState state)
	{
		if (state.GetType() == typeof(Alive))
		{
			return new Staying();
		}

		return state;
	}

	protected virtual void OnEnter(CharState state)
	{
		// Entering Moving resets the measurement origin and animator smoothing, so speed and angle
		// ramp from zero.
		if (state is Moving)
		{
			previousPos = transform.position;
			_animatorSpeedSmoothed = 0;
			_animatorAngleSmoothed = 0;
			_animatorSpeed = 0;

			if (_movementType == MovementType.Agent || _movementType == MovementType.AgentAnimator)
			{
				Moving m = state as Moving;
				// Speed -1 means the state was created without a speed, so speedBase is used.
				if (m.speed == -1) m.speed = speedBase;

				bool plan = PlanMovementTo(m.to, m.speed);
				// When no path can be planned, a red line to the target stays in the scene view
				// for 60 seconds.
				if (!plan)
				Debug.DrawLine(transform.position, m.to, Color.red, 60);
			}
			
		}

		if (state is Jumping)
		{
			// The jump disables the capsule and shadow; OnLeave restores both.
			_capsuleCollider.enabled = false;
			ShowShadow(false);
		}

		if (state is Staying && _movementType == MovementType.AgentAnimator)
		{
			_animatorSpeed = 0;
		}

		if (state is NotAlive)
		{
			// All NotAlive states stop agent movement, disable the capsule and turn off avoidance,
			// so other agents walk through the body; OnLeave undoes this.
			StopMovement();
			_capsuleCollider.enabled = false;
			if (_navMeshAgent)
			{
				_navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.NoObstacleAvoidance;
			}

			if (state is Dying)
			{
				// Robots and the player do not dissolve here. After an explosion the dissolve
				// waits an extra 0.5 seconds.
				if(!IsRobot() && !(this is Player))
					Dissolve(GetDisappearanceTime(), disappearanceDelay + ((lastDamageInfo is ExplosionInfo) ? 0.5f : 0 ), disappearanceColor);

				// In the tutorial a dying Chicken reports and is detached from its parent.
				if(Tutorial.IsRunning() && this is Chicken) {
					ReportUpwards("OnCharacterDying", this);
					Util.SetParent(gameObject, null);
				}
			}

			if (state is Dead)
			{
				ReportUpwards("OnCharacterDead", this);
				OnDead();
				
				// Non-player characters are destroyed on entering Dead, and the return skips
				// Animate on the destroyed object.
				if (!(this is Player))
				{
					DestroyMyself();
					return;                  
				}
			}

		}

		// Every state in the machine is a FullState, so Animate(true) runs on each entry.
		if (state is FullState)
		{
			Animate(true);				
		}

	}

	protected virtual void OnUpdate(CharState state)
	{
		// regenerate health
		if (state is Alive)
		{
			// For "hp", a morph happens when the health ratio drops to or below morphValue
			// percent: 200 of 500 is 0.4, which triggers at a morphValue of 50. For "time", a
			// timer of morphValue is created and the morph happens when it stops.
			if (data.morph != string.Empty)
			{
				bool needMorph = false;

				if (data.morphCond == "hp")
				{
					if (health / healthTotal <= data.morphValue / 100f)
					{
						needMorph = true;
					}
				}
				else if (data.morphCond == "time")
				{
					if (morphTimer == null)
						morphTimer = new CountdownTimer(data.morphValue);

					if (!morphTimer.IsRunning())
					{
						needMorph = true;
						morphTimer = null;
					}
				}

				if (needMorph)
				{
					EnemyData dataOld = data;
					// Only data is swapped; healthTotal, health and speedBase are not recomputed
					// in this method.
					data = Singleton.data.enemies[data.morphTo];
					OnDataChanged(dataOld);
				}
			}

			if (health < healthTotal)
			{
				health = Mathf.Min(healthTotal, health + Time.deltaTime * regenerationPerSecond);
			}

			// Handles a death that arrived while dying was disabled.
			if (_dyingEnabled && _delayedDying)
			{
				_delayedDying = false;
				OnDying();
			}
		}

		// The exclamation is heard once as the character comes to stand.
		if (state is Staying && !(state as Staying).exclaimed && Singleton.quality.HitSoundsOnScene && exclamationSound != string.Empty)
		{
			(state as Staying).exclaimed = true;
			Scene.EffectsManager.PlayCachedSound(exclamationSound, transform.position);
		}

		if (state is Moving)
		{
			Moving m = state as Moving;

			if (_movementType == MovementType.Agent || _movementType == MovementType.AgentAnimator)
			{
				// Arrival compares horizontal distance only: an offset of 0.2 gives 0.04, below
				// 0.0625, so the state completes.
				if (m.stayOnEnd && (Util.ZeroY(transform.position - m.to).sqrMagnitude < _minDistanceToReachPoint * _minDistanceToReachPoint))
				{
					states.Done();
					return;
				}
			}

			// The movement uses the speed and direction measured on the previous frame, before
			// they are re-measured below.
			Vector3 movement = speed * direction * Time.deltaTime;
			movement += affectedByGravity * Time.deltaTime;

			// Measured from actual displacement: 0.05 m in a 1/60 second frame gives a speed of 3.
			speed = (transform.position - previousPos).magnitude / Time.deltaTime;
			direction = (transform.position - previousPos).normalized;
			previousPos = transform.position;

			if (_movementType == MovementType.CharController) {
				transform.position += movement;
			}
			else if (_movementType == MovementType.Agent)
			{
				_navMeshAgent.Move(Util.ZeroY(movement));
			}
			// must rotate here, no animation for that and rotation does not cooperate with root motion
			else if (_movementType == MovementType.AgentAnimator)
			{
				Vector3 directionToPos = Util.ZeroY(_navMeshAgent.velocity).normalized;
				Vector3 localDir = Quaternion.Inverse(transform.rotation) * directionToPos;

				// The agent's velocity in local space gives a signed yaw; a local direction of
				// (1,0,0) gives 90 degrees.
				_animatorAngle = Mathf.Atan2(localDir.x, localDir.z) * Mathf.Rad2Deg;

				// Forward speed is halved whenever the turn exceeds 4 degrees.
				_animatorSpeed = Mathf.Abs(_animatorAngle) > 4 ? 0.5f : 1;

				if (!_isRotatedByAnimation || Mathf.Abs(_animatorAngle) > _minAbsAngleToAutorotate)
				{
					if (!_isStrafe)
					{
						Rotate(Quaternion.Euler(0, _animatorAngle, 0) * transform.forward, _rotationSpeed);
						_animatorAngle = Mathf.MoveTowardsAngle(_animatorAngle, 0, Time.deltaTime * _rotationSpeed);
					}
				}
			}

			if (_movementType == MovementType.Agent || _movementType == MovementType.AgentAnimator) {
				// When the agent has finished path calculation and the path is not complete, the
				// character is teleported to the destination.
				if (!_navMeshAgent.pathPending && _navMeshAgent.pathStatus != NavMeshPathStatus.PathComplete) {
					TeleportTo(false, m.to, transform.forward);
				}

				// A move that lasts longer than 30 seconds in onslaught missions or for Chicken,
				// and longer than 15 seconds otherwise, ends in a teleport to the target.
				float intermediateMaxRange = Scene.Mission.mission.IsOnslaught() || this is Chicken ? 30 : 15;
				if (m.time > intermediateMaxRange) {
					TeleportTo(false, m.to, transform.forward);
				}
			}
		}

		if (state is Jumping)
		{
			Jumping jump = state as Jumping;
			if (jump.move)
			{
				// Explicit Euler step: velocity gains gravity times deltaTime, then the position
				// moves by the new velocity.
				jump.velocity += Vector3.up * jump.gravity * Time.deltaTime;
				transform.position += jump.velocity * Time.deltaTime;
			}
		}

		if (state is NotAlive) {
			// A zero duration means the body has not yet gone ragdoll. After a successful ragdoll
			// the duration becomes the disappearance time, which is never zero, so this block runs
			// once. If ragdolling fails it is retried every frame.
			if (state.duration == 0 && MaybeRagdoll()) {
				state.duration = GetDisappearanceTime();
				if (_animator) {
					_animator.enabled = false;
				}
				
				OnDyingEffectsHandler();
			}

			// Dying ends after 3 seconds, or 7 for a surrender, or earlier once the ragdoll's
			// duration has run out; Done then moves on to the queued Dead state.
			if (state is Dying && state.time > GetDyingDuration())
			{
				states.Done();
				return;
			}

			if (state is Dying && state.duration != 0 && state.progress >= 1)
			{
				states.Done();
				return;
			}

			if (_animator != null && _animator.runtimeAnimatorController)
			{
				// isDying stays true only until the dying animation has started, which keeps the
				// transition from firing again.
				_animator.SetBool(_isDyingHash, state is Dying && !(state as Dying).animationStarted);
				_animator.SetInteger(_deathTypeHash, (int)_deathType);
			}
		}

		if (state is FullState)
		{
			if (_movementType == MovementType.AgentAnimator)
			{
				// The angle follows at _rotationSpeed degrees per second and speed at 1 unit per
				// second; the strafe blend moves 4 per second, so a full switch takes 0.25
				// seconds.
				_animatorAngleSmoothed = Util.NormAngle(Mathf.MoveTowardsAngle(_animatorAngleSmoothed, _animatorAngle, Time.deltaTime * _rotationSpeed * 1));
				_animatorSpeedSmoothed = Mathf.MoveTowards(_animatorSpeedSmoothed, _animatorSpeed, Time.deltaTime * 1);
				_isStrafeSmoothed = Mathf.MoveTowards(_isStrafeSmoothed, _isStrafe ? 1 : 0, Time.deltaTime * 4);

				if (_animator.runtimeAnimatorController)
				{
					_animator.SetFloat(_speedHash, _animatorSpeedSmoothed);
					_animator.SetFloat(_moveYawHash, _animatorAngleSmoothed);
					_animator.SetFloat(_isStrafeHash, _isStrafeSmoothed);
				}
			}

			Animate(false);
		}
	}


	/// <summary>
	/// Hook called once when the body turns into a ragdoll; it is empty here.
	/// </summary>
	protected virtual void OnDyingEffectsHandler()
	{
		
	}

	protected virtual void OnLeave(CharState state)
	{
		if (state is Moving)
		{
			StopMovement();
		}

		if (state is Jumping)
		{
			// Leaving a jump snaps the character to its target, sampled onto the mesh, whether or
			// not the arc reached it.
			TeleportTo(false, (state as Jumping).to, transform.forward);
            ShowShadow(true);
			_capsuleCollider.enabled = true;
		}

		if (state is NotAlive)
		{
			_capsuleCollider.enabled = true;
			if (_navMeshAgent)
			{
				_navMeshAgent.obstacleAvoidanceType = ObstacleAvoidanceType.HighQualityObstacleAvoidance;
			}
		}
	}

	/// <summary>
	/// Infinite damage sets health straight to zero and skips ModifyDamage, so actualDamage is not
	/// written in that case.
	/// </summary>
	void ReduceHealth(DamageInfo info)
	{
		if (info.damage == float.PositiveInfinity)
		{
			health = 0;
		}
		else
		{
			info.actualDamage = ModifyDamage(info.damage, info);
			health -= info.actualDamage;
		}
	}

	/// <summary>
	/// Local listeners are notified first, then the global damage event with the source.
	/// </summary>
	void CallDamageEvents(DamageInfo info)
	{
		onDamage(this, info);
		Singleton.events.onDamage(info.source, this, info);
	}

	/// <summary>
	/// Reads lastDamageInfo, which OnDamage has just set to this same info. Damage taken by friends
	/// goes to realDamage and damage to enemies goes to dealtDamage.
	/// </summary>
	void CalcDamageStatistics(DamageInfo info)
	{
		if (IsFriend())
		{
			Scene.Hive.realDamage += lastDamageInfo.actualDamage;
		}
		else
		{
			Scene.Hive.dealtDamage += lastDamageInfo.actualDamage;
		}

		if (info.source != null)
		{
			info.source.dealtDamage += info.actualDamage;
		}
	}

	/// <summary>
	/// A dead character with an explosive weak spot that was hit sets it off once. The effect is
	/// spawned and destroyed after 10 seconds, explosion damage scaled by healthTotal is dealt
	/// around the spot with a filter that excludes this character, and ragdoll animation is turned
	/// off.
	/// </summary>
	private void HandleDeathFromDamage(DamageInfo info) {
		Singleton.nui.hud.hudScan.UpdateActiveScanners();
		if (WeakSpotIsExplosive() && GetWeakSpotHits() > 0 && GetWeakSpot() && !_weakSpotIsExploded) {
			ragdollAnimationEnabled = false;
			_weakSpotIsExploded = true;

			Vector3 point = GetWeakSpot().transform.position;
			GameObject go = Instantiate(Resources.Load("FxExplosion03") as GameObject, point, Quaternion.identity) as GameObject;
			Destroy(go, 10f);
			Scene.EffectsManager.PlayCachedSound("grenade_explosion_01", point);

			Util.ExplosionDealsDamage(healthTotal, healthTotal, 
										0f , point, 3f, 0, this,
										null, 1f, c => c != this, null);
		}

		// A kill cam plays when no bullet camera exists, a Bot or Drone is killed by the player, a
		// friend or an explosion, and it is a boss or the last enemy killed by point shooting.
		if (!BulletCamera.isBulletCameraExists) {
			if (info.source is Player || (info.source != null && info.source.IsFriend()) || info is ExplosionInfo) {
				Player player = info.source as Player;
				if (this is Bot || this is Drone) {
					if (IsBoss() || (Tutorial.pointShootingBulletCameraEnabled && Singleton.nui.hud.IsPlayerShootingWithPointShooting() && Scene.Enemies.Count == 0)) {
						// The shot runs from the player's muzzle, else the source's centre, else
						// this position. It aims at the player's shooting point, else the head,
						// else this position.
						Vector3 from = player != null ? player.GetMuzzle(player.inventory.weapon, 0).position :
							info.source != null ? info.source.Center() : transform.position;
						Vector3 to = player != null && player.shootingToCharacter ? player.shootingTo :
							headBone != null ? headBone.position : transform.position;

						// hack bcs i don't want to provide ExplosionInfo to the OnDamage method
						if (info is ExplosionInfo) {
							from = (info as ExplosionInfo).epicenter;
						}
						
						ragdollAnimationEnabled = false;
						// Ensures the body stays visible for at least 2 seconds of the kill cam.
						DisappearanceTimeAtLeast(2f);
						Scene.MainCamera.gameObject.AddComponent<BulletCamera>().InitKillCam(from, to);
						
					}
				}
			}
		}

		if (_dyingEnabled)
		{
			OnDying();
		}
		else
		{
			_delayedDying = true;
		}
	}

	/// <summary>
	/// Starting the coroutine by its name lets it be stopped by that name, and the damage is
	/// applied after the current frame has rendered.
	/// </summary>
	public void DeferredDamage(DamageInfo info)
	{
		StartCoroutine("DeferredDamageCoroutine", info);
	}

	IEnumerator DeferredDamageCoroutine(DamageInfo info)
	{
		yield return new WaitForEndOfFrame();
		OnDamage(info);
	}

	/// <summary>
	/// The order matters: health is reduced before the damage events, so listeners see the new
	/// value, and statistics use actualDamage as set by ReduceHealth.
	/// </summary>
	public virtual void OnDamage(DamageInfo info)
	{
		if (!CanBeHurt())
		{
			return;
		}

		lastDamageInfo = info;

		ReduceHealth(info);
		CallDamageEvents(info);
		CalcDamageStatistics(info);
		
		if (health > 0)
		{
			// Quest counters for barrel explosions are adjusted both when the character survives
			// and when it dies.
			if (info.type == DamageInfo.Type.Explosion && GQuestWrapper.Instance.BarrelHasExploded) {
				GQuestWrapper.Instance.CharacterExplosionCount -= 1;
			}
			
			OnHurt();
		}
		else
		{
			if (info.type == DamageInfo.Type.Explosion && GQuestWrapper.Instance.BarrelHasExploded) {
				GQuestWrapper.Instance.QuestEventOccured("barrel_kill", 1);
				GQuestWrapper.Instance.CharacterExplosionCount -= 1;
			}
			else if (IsBoss()) {
				GQuestWrapper.Instance.QuestEventOccured("boss_killed", 1);
			}
			else {
				if (enemyInfo.data.HasMod("robot")) {
					GQuestWrapper.Instance.QuestEventOccured("robot_killed", 1);
				}
				GQuestWrapper.Instance.QuestEventOccured("enemy_killed", 1);
			}
			
			HandleDeathFromDamage(info);
		}
	}

	/// <summary>
	/// Dead or invulnerable characters ignore damage completely, with no events and no statistics.
	/// </summary>
	protected virtual bool CanBeHurt()
	{
		return IsAlive() && !isInvulnerable;
	}

	protected virtual bool CanBePained(DamageInfo info)
	{
		return IsAlive();
	}

	protected virtual bool CanBeStunned(DamageInfo info)
	{
		return IsAlive() && (info.stunned || info.pained);
	}

	protected virtual float ModifyDamage(float damage, DamageInfo info)
	{
		// Critical hits apply only when the hit object's collider is a SphereCollider; a
		// CharacterController hit is never multiplied.
		if (info is HitInfo)
		{
			HitInfo hit = info as HitInfo;
			if (hit.hitObject && !(hit.hitObject.collider is CharacterController))
			{
				if (hit.hitObject.collider is SphereCollider)
				{
					damage *= hit.criticalMod;
				}
			}
		}

		// min hp
		if (minHealthPercent != 0)
		{
			// With a floor set, damage is cut so health ends at the floor: health 150, total 500
			// and floor 0.2 cut damage of 80 down to 50. If health is already below the floor, the
			// result is negative and raises health to it.
			if (health - damage < minHealthPercent * healthTotal)
			{
				damage = health - minHealthPercent * healthTotal;
			}
		}

		return damage;
	}
    
	protected virtual void OnHurt()
	{
		if (Singleton.quality.HitSoundsOnScene && hitSound != string.Empty)
		{
			Scene.EffectsManager.PlayCachedSound(hitSound, transform.position);
		}
	}

    /// <summary>
    /// Calling this again once the character is NotAlive does nothing, so repeated lethal hits or a
    /// surrender after death cannot restart dying.
    /// </summary>
    protected virtual void OnDying()
    {
		if (state is NotAlive) {  
			return;
		}

		if (IsBoss()) {
			// The count includes this boss, which is still alive at this point, so one or fewer
			// means it is the last. Every remaining non-boss enemy then surrenders.
			bool isLastBoss = Scene.Enemies.Count(enemy => enemy.IsBoss() && enemy.IsAlive()) <= 1;
			if (isLastBoss) {
				foreach (var enemy in Scene.Enemies) {
					if (enemy == this) continue;

					if (!enemy.IsBoss()) {
						enemy.Surrender();
					}
				}
			}
		}
        
        
        if (Singleton.quality.HitSoundsOnScene && dyingSound != string.Empty)
		{
			Scene.EffectsManager.PlayCachedSound(dyingSound, transform.position);
		}

        this.onDying(this);
		Singleton.events.onKill(lastDamageInfo != null ? lastDamageInfo.source : null, this, lastDamageInfo);
        // Dying becomes current and Dead is queued to follow when Dying calls Done.
        states.Change(new Dying(), new Dead());
    }

	protected virtual void OnDead()
	{
		PlayDeathEffect();
		if (deathSound != string.Empty)
		{
			Scene.EffectsManager.PlayCachedSound(deathSound, transform.position);
		}
	}

    protected void PlayDeathEffect()
    {
		if (deathEffect)
		{
			GameObject bone = Util.FindChildInHierarchy(this, "chest_Bone");
			// The effect is spawned at the chest bone, or the root when that bone is missing,
			// turned -90 degrees about X, and removed after 10 seconds.
			GameObject go = Instantiate(deathEffect, bone ? bone.transform.position : transform.position, Quaternion.AngleAxis(-90, Vector3.right) * Quaternion.identity) as GameObject;
			Destroy(go, 10f);
		}
	}

	protected virtual float GetDyingDuration()
	{
		return _deathType == DeathType.Surrender ? 7 : 3;
	}

	public bool IsScanned()
	{
		return _isScanned;
	}

	/// <summary>
	/// Raises the scan quest event on every call; the modifier and flag are not used in this base
	/// version.
	/// </summary>
	public virtual void Scan(float damageModifier, bool scanExplosivePoints) {
		GQuestWrapper.Instance.QuestEventOccured("enemy_scanned", 1);
		_isScanned = true;
	}

	/// <summary>
	/// The base character has no weak spot; these defaults keep the explosive weak spot path in
	/// HandleDeathFromDamage off.
	/// </summary>
	public virtual Collider GetWeakSpot()
	{
		return null;
	}

	public virtual int GetWeakSpotHits()
	{
		return 0;
	}

	public virtual bool WeakSpotIsExplosive()
	{
		return false;
	}

	protected bool PlanMovementTo(Vector3 point, float desiredSpeed)
	{
		_navMeshAgent.speed = desiredSpeed;
		_navMeshAgent.autoRepath = true;
		Moving m = state as Moving;

		// SetDestination is relatively expensive
		// set it only once, let it lead to destination on its own
		bool hasChanged = m == null || Vector3.Distance(point, m.to) >= 0.1f;
		if (hasChanged && m != null) m.to = point;

		_navMeshAgent.SetDestination(m != null ? m.to : point);
		// Returns false when an unchanged target has no path and none is being calculated, or when
		// the path is invalid.
		if (!hasChanged && !_navMeshAgent.hasPath && !_navMeshAgent.pathPending)
		{
			return false;
		}

		if (_navMeshAgent.pathStatus == NavMeshPathStatus.PathInvalid)
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Only agent movement is stopped here; CharController movement halts because the Moving state
	/// is left.
	/// </summary>
	protected void StopMovement()
	{
		if (_movementType == MovementType.Agent || _movementType == MovementType.AgentAnimator)
		{
			_navMeshAgent.Stop();
			_navMeshAgent.ResetPath();
			_navMeshAgent.velocity = Vector3.zero;
			speed = 0;
		}

	}

	protected void RotateTo(Vector3 point, float angularSpeed)
	{
        Vector3 targetDir = Util.ZeroY(point - transform.position);
		Rotate(targetDir, angularSpeed);
	}

	/// <summary>
	/// The direction is flattened, so the character only turns about Y, by at most deltaTime times
	/// angularSpeed degrees per frame.
	/// </summary>
	protected void Rotate(Vector3 direction, float angularSpeed)
	{
		direction.y = 0;

		transform.rotation = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(direction), Time.deltaTime * angularSpeed);
	}

	/// <summary>
	/// Called when the CharacterController collides while moving. It pushes non-kinematic
	/// rigidbodies sideways with a force of 700 times the horizontal move direction, but not when
	/// the move is steeply downward.
	/// </summary>
	void OnControllerColliderHit(ControllerColliderHit hit)
	{
		Rigidbody body = hit.collider.attachedRigidbody;

		if (body == null || body.isKinematic)
			return;

		if (hit.moveDirection.y < -0.3f)
			return;

		Vector3 pushDir = new Vector3(hit.moveDirection.x, 0, hit.moveDirection.z);
		pushDir *= 700;
		body.AddForce(pushDir);
    }

	protected virtual void UpdateColliderSizes()
	{
		SetColliderSizes(0.25f, 0.2f);
	}

	/// <summary>
	/// Fits the capsule from the root to just above the head. A head 1.6 m up with headHeight 0.25
	/// at scale 1 gives height 1.85, centre Y 0.955 and radius 0.2. Values are divided by local Y
	/// scale because the collider uses local units.
	/// </summary>
	protected void SetColliderSizes(float headHeight, float radius)
	{
		if (!_animator || !headBone)
		{
			return;
		}

		float headHeightAbs = Mathf.Max(0, headBone.position.y - transform.position.y);
		float height = (headHeightAbs + headHeight) / transform.localScale.y;

		_capsuleCollider.center = new Vector3(_capsuleCollider.center.x, height / 2 + 0.03f, _capsuleCollider.center.z);
		_capsuleCollider.height = height;
		_capsuleCollider.radius = radius / transform.localScale.y;
	}

	/// <summary>
	/// Parented characters notify their ancestors; top-level ones notify the mission instead.
	/// </summary>
	void ReportUpwards(string method, object arg)
	{
		if (transform.parent != null)
        {
			SendMessageUpwards(method, arg, SendMessageOptions.DontRequireReceiver);
        }
		else if (Scene.Mission != null)
        {
			Scene.Mission.SendMessage(method, arg, SendMessageOptions.DontRequireReceiver);
        }
	}

	/// <summary>
	/// Approximates the gap between surfaces: a centre distance of 5, an own radius of 0.3 and a
	/// target radius of 0.4 give 4.3. A non-character target uses its renderer bounds, or 0.1
	/// without a renderer.
	/// </summary>
	protected float GetIntermediateRange(GameObject target)
	{
		return (target.transform.position - transform.position).magnitude - Radius() - (target.GetComponent<Character>() ? target.GetComponent<Character>().Radius() : target.renderer ? target.renderer.bounds.extents.magnitude : 0.1f);
	}

	/// <summary>
	/// onPreDestroy fires now; onDestroy follows later from OnDestroy once Unity actually destroys
	/// the object.
	/// </summary>
	protected void DestroyMyself()
	{
		onPreDestroy(this);
		Destroy(gameObject);
	}

	/// <summary>
	/// Non-robot humans get a surrender death: dissolve starts at 7 − 1.2 − 0.15 = 5.65 seconds,
	/// lasts 1.2 seconds and is tinted green. Every character then goes through OnDying.
	/// </summary>
	public virtual void Surrender()
	{
		if (!IsRobot() && this is Human)
		{
			_deathType = DeathType.Surrender;
			disappearanceTime = 1.2f;
			disappearanceDelay = GetDyingDuration() - disappearanceTime - 0.15f;
			disappearanceColor = new Color(0.25f, 0.75f, 0.25f, 0);

			GQuestWrapper.Instance.QuestEventOccured("enemy_surrender", 1);
		}

		OnDying();
	}

	protected virtual void ProcessName()
	{
		Util.RemoveClonePostfix(gameObject);
	}

	protected bool IsWeakSpotHit(Rigidbody weakSpot, Vector3 hitPoint, float distance)
	{
		return IsWeakSpotHit(weakSpot != null ? weakSpot.collider : null, hitPoint, distance);
	}

    /// <summary>
    /// The offset is projected onto the camera plane, and distance is compared with its squared
    /// length, so it acts as a squared radius: an offset of 0.3 gives 0.09, which hits at a
    /// distance of 0.1.
    /// </summary>
    protected bool IsWeakSpotHit(Collider weakSpot, Vector3 hitPoint, float distance)
	{
        if (weakSpot == null)
        {
            return false;
        }

        Vector3 vect = hitPoint - weakSpot.bounds.center;
		vect  = vect - Vector3.Project(vect, Scene.Camera.transform.forward);
		return vect.sqrMagnitude < distance;
	}

    protected virtual void OnActivate()
    {
	    Animate(true);
    }

	protected string PlayAnimationAndAddTime(params string[] animations)
	{
		return PlayAnimationAndAddTime(1, animations);
	}

	protected string PlayAnimationAndAddTime(float speed, params string[] animations)
	{
		return PlayAnimationAndAddTime(-1, speed, animations);
	}

	protected string PlayAnimationAndAddTime(float fadeDuration, float speed, params string[] animations)
	{
		return PlayAnimationAndAddTime(false, fadeDuration, speed, animations);
	}

	/// <summary>
	/// Adds clip length divided by absolute speed to the state's duration; a queued clip overlaps
	/// by its fade. A 2-second clip at speed 2 adds 1 second, or 0.7 seconds when queued with a 0.3
	/// fade.
	/// </summary>
	protected string PlayAnimationAndAddTime(bool queued, float fadeDuration, float speed, params string[] animations)
	{
		if (fadeDuration < 0)
		{
			fadeDuration = defaultFade;
		}
        string animation = PlayAnimation(queued, fadeDuration, speed, animations);
        if (animation == string.Empty)
        {
            return string.Empty;
        }

        float time = Mathf.Abs(this.animation[animation].length / this.animation[animation].speed);
		state.duration += time - (queued ? Mathf.Min(fadeDuration, time) : 0);

		return animation;
	}

	protected string PlayAnimation(params string[] animations)
	{
		return PlayAnimation(1, animations);
	}

	protected string PlayAnimation(float speed, params string[] animations)
	{
		return PlayAnimation(-1, speed, animations);
	}

	protected string PlayAnimation(float fadeDuration, float speed, params string[] animations)
	{
		return PlayAnimation(false, fadeDuration, speed, animations);
	}

	protected string PlayAnimation(bool queued, float fadeDuration, float speed, params string[] animations)
	{
		if (fadeDuration < 0)
		{
			fadeDuration = defaultFade;
		}

        // Picks one of the names at random and returns an empty string when the legacy animation
        // has no such clip.
        string animation = Util.RandomFrom(animations);
        if (!this.animation[animation])
        {
            return string.Empty;
        }

        this.animation[animation].speed = speed;
		// A clip that is already playing is restarted from its beginning unless it is queued.
		if (!queued && this.animation[animation].weight > 0)
		{
			this.animation.Rewind(animation);
		}

		// A zero fade plays immediately; any other value crossfades, both forms optionally queued.
		if (fadeDuration != 0)
		{
			if (!queued)
			{
				this.animation.CrossFade(animation, fadeDuration);
			}
			else
			{
				this.animation.CrossFadeQueued(animation, fadeDuration);
			}
		}
		else
		{
			if (!queued)
			{
				this.animation.Play(animation);
			}
			else
			{
				this.animation.PlayQueued(animation);
			}
		}

        return animation;
	}

	protected string PlayAnimationQueued(params string[] animations)
	{
		return PlayAnimation(true, -1, 1, animations);
	}

	protected string PlayAnimationQueuedAndAddTime(params string[] animations)
	{
		return PlayAnimationAndAddTime(true, -1, 1, animations);
	}

	/// <summary>
	/// Hook for subclasses, called with true when a state is entered and with false on every
	/// update.
	/// </summary>
	protected virtual void Animate(bool firstRun)
	{

	}

	/////// Animator events

	protected virtual void OnBaseLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to)
	{
		if (to.tagHash == _DyingHash && state is Dying)
		{
			(state as Dying).animationStarted = true;
		}
	}

	protected virtual void OnSecondLayerStateChanged(AnimatorStateInfo from, AnimatorStateInfo to)
	{

	}

	protected virtual void OnBaseLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
	{

	}

	protected virtual void OnSecondLayerTransitionStarted(AnimatorTransitionInfo transitionInfo)
	{

	}

	/// <summary>
	/// Because OnAnimatorMove exists, Unity leaves root motion to this method, so the jump is not
	/// pulled back onto the navmesh.
	/// </summary>
	protected virtual void OnAnimatorMove()
	{
		if (!(state is Jumping))
		{
			PlaceOnNavMesh();
		}
	}

	/// <summary>
	/// Follows the animator's root position. When the agent moves vertically, the height is
	/// advanced by that velocity and resampled, so slopes are followed.
	/// </summary>
	protected virtual void PlaceOnNavMesh()
	{
		if (Mathf.Abs(_navMeshAgent.velocity.y) > 0.01f)
		{
			Vector3 newPos = _animator.rootPosition;
			newPos.y = newPos.y + _navMeshAgent.velocity.y * Time.deltaTime;
			transform.position = Util.SamplePosition(newPos);
		}
		else
		{
			transform.position = _animator.rootPosition;
		}
		transform.rotation = _animator.rootRotation;
	}
	/////// end of Animator events

	[System.Diagnostics.Conditional("RBC_CHEATS"), System.Diagnostics.Conditional("UNITY_EDITOR")]
	protected void StatesDebug(string action, State state)
	{
		// Calls to this method are removed at compile time unless one of the two conditional
		// symbols is defined.
		string stateName = state.GetType().Name;
		string debug = string.Format("{0} {1} {2}", action, stateName, Util.ToStringShort(state.GetType().Name));

		statesDebug.Append(debug + "\n");

		if (action == "update" && Util.DoRarely(state, stateName + "_update", 1f))
		{
		}
	}

	// DEBUG

	public string GismoText()
	{
		// Prints the base text, then ": " only when it is not empty, then the non-empty parts
		// joined by commas, for example "soldier: Staying".
		return gizmoBase(this) + (gizmoBase(this) != string.Empty ? ": " : string.Empty)
					+ string.Join(", ", gizmoText.GetInvocationList().Select(f => ((Func<Character, string>)f)(this)).Where(s => s != string.Empty).ToArray());
	}

	protected virtual void OnDrawGizmos()
	{
		// Labels are drawn only in play mode, when the state machine exists.
		if (!Application.isPlaying || this == null) return;

		string text = GismoText();
		Util.LabelInEditor(transform.position + transform.up * Height(), text);
		if (Util.IsSelectedInEditor(gameObject))
		{
			string extra = "\n" + string.Join("\n", gizmoSelected.GetInvocationList().Select(f => ((Func<Character, string>)f)(this)).Where(s => s != string.Empty).ToArray());
			Util.LabelInEditor(transform.position + transform.up * Height(), extra);
		}
	}

	protected void OnDataChanged(EnemyData dataOld)
	{
		if (this is Player) return;
	}

// helpers

    public Vector3 Center()
	{
		// The capsule centre is added without rotation or scale, so the result is an
		// approximation.
		return transform.position + _capsuleCollider.center;
	}

	public Vector3 PartialHeight(float progressToTop)
	{
	    return transform.position + Vector3.up * _capsuleCollider.height * progressToTop;
	}

	public Vector3 Eyes()
	{
		// Prefers the head collider centre, then the head bone, then 85 percent of the capsule
		// height.
		return _headCollider != null ? _headCollider.bounds.center : headBone != null ? headBone.position : PartialHeight(0.85f);
	}

	public virtual float Height()
	{
		// Uses world-space bounds, while Radius returns the collider's local radius.
		return _capsuleCollider.bounds.extents.y * 2;
	}

	public float Radius()
	{
		return _capsuleCollider.radius;
	}

	public bool IsAlive()
	{
		return state is Alive;
	}

	public bool IsNotAlive()
	{
		return state is NotAlive;
	}

	public bool IsFriend()
	{
		return group == Group.Friend;
	}

	public bool IsEnemy()
	{
		return group == Group.Enemy;
	}

	public bool IsSameGroupAs(Character character)
    {
        return group == character.group;
    }

	///////////////////////////////////////////
	// info

	public void MoveTo(Vector3 point)
	{
		MoveTo(point, speedBase);
	}

	/// <summary>
	/// The point is sampled onto the mesh first, and the new Moving state stays at the end of the
	/// path.
	/// </summary>
	public virtual void MoveTo(Vector3 point, float speed)
	{
		point = Util.SamplePosition(point);
		states.Change(new Moving(point, true, speed));
		Util.PlaceOnNavMesh(this.gameObject);
	}

	public void Stop()
	{
		if (state is Moving)
		{
			states.Change(new Staying());
		}
	}

	public bool IsMoving()
	{
		return state is Moving;
	}

	/// <summary>
	/// The agent is disabled while the transform is set, so it does not pull the character back. An
	/// active move is then replanned from the new position.
	/// </summary>
	public void TeleportTo(bool stay, Vector3 position, Vector3 forward)
	{
		_animator.InterruptMatchTarget(false);
		if (stay)
		{
			states.Change(new Staying());
		}

		// helpful when desiring, but failing to teleport inbetween the destinations
		if (_movementType == MovementType.Agent || _movementType == MovementType.AgentAnimator)
		{
			_navMeshAgent.enabled = false;
		}
		transform.position = Util.SamplePosition(position);
		transform.forward = forward;
		
		
		if (_movementType == MovementType.Agent || _movementType == MovementType.AgentAnimator)
		{
			_navMeshAgent.enabled = true;
		}

		// update meta data
		Moving m = state as Moving;
		if (m != null)
		{
			if (_movementType == MovementType.Agent || _movementType == MovementType.AgentAnimator)
			{
                PlanMovementTo(m.to, m.speed);
			}
		}
	}

	/// <summary>
	/// For chicken data, the damages are averaged weighted by their times: times 1, 2, 1 with
	/// damages 10, 20, 30 give (10 + 40 + 30) / 4 = 20.
	/// </summary>
	public static float GetDps(EnemyData e)
	{
		if (e.HasMod("chicken")) {
			float T1 = e.GetParam<float>("chicken", 0, 1.0f);
			float T2 = e.GetParam<float>("chicken", 1, 1.0f);
			float T3 = e.GetParam<float>("chicken", 2, 1.0f);
			float DAMAGE1 = e.GetParam<float>("chicken", 3, 1.0f);
			float DAMAGE2 = e.GetParam<float>("chicken", 4, 1.0f);
			float DAMAGE3 = e.GetParam<float>("chicken", 5, 1.0f);
			return (DAMAGE1 * T1 + DAMAGE2 * T2 + DAMAGE3 * T3) / (T1 + T2 + T3);
		}
		else if (e.HasMod("sniper")) {
			// A sniper deals its shot damage once per full cycle of wait, pre-shoot (scaled by the
			// mission), shoot, post-shoot, after-shoot and covered times.
			return e.GetParam<float>("sniper", 0, 100) /
			(e.rBeforeShoot + 
			e.tPreShoot * (1 + Scene.Mission.PreShootTimeMod(true)) +
			e.tShoot +
			e.tPostShoot +
			e.tAfterShoot + 
			e.tCovered);
		}
		else if (e.HasMod("grenade")) {
			// The grenade ratio is a percentage: at 25, the result is 75 percent of normal dps
			// plus 25 percent of the grenade cycle's dps.
			float ratio = e.GetParam<float>("grenade", 1, 100) / 100;
            float grenadeDps = e.GetParam<float>("grenade", 0, 100) /
            (e.GetParam<float>("grenade", 3, e.tPreShoot * (1 + Scene.Mission.PreShootTimeMod(false))) +
			e.GetParam<float>("grenade", 4, e.tShoot) +
			e.GetParam<float>("grenade", 5, e.tPostShoot) + 
			e.tCovered);
			return e.dps * (1 - ratio) + grenadeDps * ratio;
		}
		else {
			return e.dps;
		}
	}

	public void Outline(float duration, Color color)
	{
		_visual.Outline(duration, color, true);
	}

	/// <summary>
	/// These wrappers use _status, which Start assigns, so they cannot be used before Start has
	/// run.
	/// </summary>
	protected virtual void Report(string text)
	{
		_status.Report(text);
	}

	protected void ReportQuick(string text)
	{
		_status.ReportQuick(text);
	}

    protected void SetStatus(CharacterStatus.Status status, float duration)
    {
        _status.SetStatus(status, duration);
    }

	protected void SetStatusText(string text, float duration)
	{
		_status.SetStatusText(text, duration);
	}

	protected void Dissolve(float disappearanceTime, float delay, Color color)
	{
		_visual.Dissolve(disappearanceTime, delay, color);
	}

    protected void Dissolve<R>(float disappearanceTime, float disappearanceDelay, Color color) where R : Renderer
	{
        _visual.Dissolve<R>(disappearanceTime, disappearanceDelay, color);
    }

    protected void SetShadowAdaptiveMode(bool flag)
    {
        _visual.SetShadowAdaptiveMode(flag);
    }

	protected void ShowShadow(bool show) {
        _visual.ShowShadow(show);
    }
	
	/// <summary>
	/// Shows the boss label for 15 seconds and, outside the tutorial, removes the invulnerability
	/// set in Start.
	/// </summary>
	public void MarkCharacterAsBoss()
	{
		if (IsBoss()) {
			SetStatusText(string.Format("[FFD571]{0}[-], [FF0000]{1}[-]", Strings.GetString("BOSS"), Strings.GetString("DANGER!")), 15);
			SetStatus(CharacterStatus.Status.IsBoss, 15);

			if (!Tutorial.IsRunning()) {
				isInvulnerable = false;
			}
		}
	}

	public string GetName()
	{
		return data.uiName;
	}

	public bool IsRobot()
	{
		return data.HasMod("robot");
	}

	public bool IsGrenadier() {
		return data.HasMod("grenade");
	}

	/// <summary>
	/// Decided by the object name rather than by the data modifiers.
	/// </summary>
	public bool IsRobotHeavy()
	{
		return this.name.Contains("Robot2");
	}

	public bool IsBoss()
	{
		return data.HasMod("boss");
	}

	public bool IsSniper()
	{
		return data.HasMod("sniper");
	}

	public float TimeStarted()
	{
		// The start time of the last entry in the state history.
		return states.xhistory.Last().startTime;
	}

	public float TimeLived()
	{
		return Time.time - TimeStarted();
	}

	/////////
	// graphics

	public bool HasLaserSight()
	{
		return IsSniper();
	}

	protected float plannedDamage { get; private set; }
	private int shotsLeft { get; set; }
	/// <summary>
	/// Snipers skip auto-balance. Transferred damage goes into this character's budget but not into
	/// the hive's planned total. A non-sniper with tShoot 3, rate 2 and bursts of 3 at rate 10
	/// plans floor(3 / 0.7) = 4 shots per weapon.
	/// </summary>
	protected void PlanShooting(float damage, float damageTransfered, params Weapon[] arms)
	{
		if (IsSniper())
		{

		}
		else
		{
			damage = Scene.Mission.AutoBalance(damage);
		}

		plannedDamage = damage + damageTransfered;
		Scene.Hive.plannedDamage += damage;

		shotsLeft = 0;
		foreach (var arm in arms)
		{
			int num = 1;
			Firearm arm2 = arm is Firearm ? arm as Firearm : null;
			if (IsSniper())
			{
				num = arm2 != null ? arm2.burstNumShots : 1;
			}
			else
			{
				num = Mathf.FloorToInt(data.tShoot /
					(1f / arm.rateOfFire + (arm2 != null && arm2.burstRateOfFire != 0
						? (arm2.burstNumShots - 1) / arm2.burstRateOfFire
						: 0)));
			}

			shotsLeft += num;
		}
	}

	public bool IsBallisticsUsed()
	{
		return !(this is Player);
	}

	/// <summary>
	/// Returns false when a projectile should pass through instead of hitting: a same-team
	/// character, the shooter's own cover, a destroyed cover, or any obstacle off the
	/// anti-projectile layer. Friends in covers with destructibles are also passed for most
	/// shooters.
	/// </summary>
	public bool ProjectileHit(RaycastHit hit, Character toCharacter, Destructible toCover, GameObject toObstacle)
	{
		// hit by team or cover, don't care
		if (toCharacter) {
            if ((IsEnemy() && toCharacter.IsEnemy()) || (IsFriend() && toCharacter.IsFriend())) {
                return false;
            }
		}

		if (toCover) {
			var isOwner = Scene.Mission.GetCovers(IsEnemy() ? Mission.CoverFilter.Enemy : Mission.CoverFilter.Friendly)
					.Any(c => c.GetDestructibles().Contains(toCover));
			if (isOwner) {
				return false;
			}
		}

		// hit by piercing projectile
		if (toCover && toCover.IsDestroyed())
		{
			return false;
		}
		if (toObstacle && toObstacle.layer != Const.LayerAntiProjectile)
        {
            return false;
        }

		if (!IsSniper() && !(this is Drone) && !(this is Chicken && (this as Chicken).IsShootingWithCannon())) {
			if (toCharacter is Human && toCharacter.IsFriend() && (toCharacter as Human).IsCoveredIn() &&
				(toCharacter as Human).GetCover().GetDestructibles().Any()) {
			   return false;
			}
		}

        return true;
	}

	/// <summary>
	/// Sniper shots go through covers, and so do shots from friendly drones.
	/// </summary>
	public bool ProjectilePiercing(RaycastHit hit, Character toCharacter, Destructible toCover, GameObject toObstacle)
	{
		if (IsSniper() && toCover)
		{
			return true;
		}

		if (this is Drone && IsFriend() && toCover) {
			return true;
		}

		return false;
	}

	/// <summary>
	/// Each shot takes an equal share of the remaining budget, capped at the budget: 90 over 3
	/// shots gives 30. The modifier is applied after the share is subtracted, so at 0.5 the hit
	/// does 15 while 60 remains for 2 shots. Sniper shots into cover keep their shot.
	/// </summary>
	public float ProjectileDamage(Character toCharacter, Destructible toCover, bool toObstacle)
	{
		float result = 0;
		float mod = 1;
		bool removeShot = true;

		if (toCover)
		{
			float toCoversRatio = data.damageToCoversFactor;
			mod = toCoversRatio;
			result = plannedDamage;
			
			bool useWeapon = Scene.Mission.GetCovers(IsEnemy() ? Mission.CoverFilter.Enemy : Mission.CoverFilter.Friendly)
					.Any(c => c.GetDestructibles().Contains(toCover));
			// Hitting its own side's cover still uses up a shot, but deals no damage.
			if (useWeapon) {
				result = 0;
			}
			
			if (IsSniper())
			{
				removeShot = false;
			}
		}
		
		else if (toCharacter)
		{
			if (this is Drone && IsFriend() && toCharacter.data.HasMod("boss")) {
				mod = EnemyOption.droneToBossDamageRatio;
			}

			result = plannedDamage;

			var targetEnemy = Hive.GetTarget(this);
			if (targetEnemy is Player && targetEnemy.IsMoving()) {
				mod = IsRobot() ? EnemyOption.damageToMovingRatioRobot : EnemyOption.damageToMovingRatio;
			}
		}

		result = shotsLeft > 0 ? (result / (float)shotsLeft) : 0;
		result = Mathf.Min(result, plannedDamage);
		if (removeShot)
		{
			plannedDamage -= result;
			shotsLeft--;
		}
        result *= mod;

		return result; 
	}
	
	// dissolve
	[NonSerialized]
	private bool ragdollAnimationEnabled = true;
	[NonSerialized]
	private float disappearanceTime = 0;
	[NonSerialized]
	private float disappearanceDelay = 0;
	[NonSerialized]
	protected Color disappearanceColor = new Color(0.25f, 0.25f, 0.75f, 0);

	/// <summary>
	/// An explicit time wins; otherwise snipers take 5 seconds, robots 1.75 and others 1.
	/// </summary>
	private float GetDisappearanceTime()
	{
		return disappearanceTime != 0 ? disappearanceTime
			: IsSniper() ? 5 : IsRobot() ? 1.75f : 1;
	}

	public void DisappearanceTimeAtLeast(float duration) {
		disappearanceTime = Mathf.Max(disappearanceTime, duration);
	}

	/// <summary>
	/// Only a randomly picked rigidbody that has a rigidbody above it and none found below it is
	/// removed; otherwise null is returned so the caller can try again.
	/// </summary>
	private GameObject DismemberRandomRagdollLimb()
	{
		Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();
		if (rigidbodies.Length == 0) {
			return null;
		}

		Rigidbody ragdolled = rigidbodies[Random.Range(0, rigidbodies.Length)];
		Rigidbody parentRigidbody = Util.FindComponentInParents<Rigidbody>(ragdolled.gameObject);
		GameObject childRigidbody = Util.FindChildWithComponent<Rigidbody>(ragdolled.gameObject, true);
		if (parentRigidbody && !childRigidbody) {
			GameObject limbToDismember = ragdolled.gameObject;
			DismemberRagdollLimb(limbToDismember);
			return limbToDismember;
		}

		return null;
	}

	private void DismemberRagdollLimb(GameObject limb)
	{
		DisableRagdollLimb(limb);
		HideBone(limb.transform);
		if (IsRobot() && Scene.Exists()) {
			Scene.EffectsManager.OnRobotDismemberment(limb.transform.position, (Scene.MainCamera.transform.position - limb.transform.position).normalized);
		}
	}

	/// <summary>
	/// Strips joints, bodies, colliders and flares from the limb and its whole subtree. Destroy
	/// takes effect at the end of the frame.
	/// </summary>
	private void DisableRagdollLimb(GameObject limb)
	{
		if (limb) {
			if (limb.GetComponent<CharacterJoint>()) {
				Destroy(limb.GetComponent<CharacterJoint>());
			}
			if (limb.GetComponent<Rigidbody>()) {
				Destroy(limb.GetComponent<Rigidbody>());
			}
			if (limb.GetComponent<SphereCollider>()) {
				Destroy(limb.GetComponent<SphereCollider>());
			}
			if (limb.GetComponent<BoxCollider>()) {
				Destroy(limb.GetComponent<BoxCollider>());
			}
			if (limb.GetComponent<CapsuleCollider>()) {
				Destroy(limb.GetComponent<CapsuleCollider>());
			}
			if (limb.GetComponent<LensFlare>()) {
				Destroy(limb.GetComponent<LensFlare>());
			}

			int childCount = limb.transform.GetChildCount();
			for (int i = 0; i < childCount; i++) {
				DisableRagdollLimb(limb.transform.GetChild(i).gameObject);
			}
		}
	}

	private static readonly Vector3 InvisibleScale = Vector3.one * 0.005f;

	/// <summary>
	/// Grows the array by one on each call, and UpdateHiddenBones shrinks each entry to 0.005 scale
	/// every LateUpdate.
	/// </summary>
	private void HideBone(Transform t)
	{
		Array.Resize(ref _hiddenBones, _hiddenBones != null ? _hiddenBones.Length + 1 : 1);
		_hiddenBones[_hiddenBones.Length - 1] = t;
	}

	private void UpdateHiddenBones()
	{
		if (_hiddenBones != null) {
			for (int i = 0; i < _hiddenBones.Length; i++) {
				if (_hiddenBones[i]) {
					_hiddenBones[i].localScale = InvisibleScale;
				}
			}
		}
	}

	[NonSerialized]
	private bool _isDismembermentAllowed;
	private Transform[] _hiddenBones;
	private void UpdateDismemberment()
	{
		// Runs every 0.5 to 1 seconds once allowed. The loop makes up to four attempts, stopping
		// at the first limb actually removed.
		if (_isDismembermentAllowed && Util.DoRarely(this, "UD", Util.Range(0.5f, 1f))) {
			const int tries = 3;
			for (int tried = tries; !DismemberRandomRagdollLimb() && tried > 0; tried--) {
			}
		}
	}

	/// <summary>
	/// Bodies lose gravity, gain drag and get an upward force of 0.125 times their mass, so they
	/// drift upward slowly.
	/// </summary>
	private void AscendRagdoll()
	{
		Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();
		if (rigidbodies.Length > 0) {
			foreach (var body in rigidbodies) {
				body.useGravity = false;
				body.drag = 1.25f;

				ConstantForce f = body.gameObject.AddComponent<ConstantForce>();
				f.force = Vector3.up * body.mass * 0.125f;
			}
		}
	}

	/// <summary>
	/// A FixedJoint without a connected body holds the hip in place briefly until it is destroyed.
	/// </summary>
	protected void AddFixedJoint(float fixedJointLifeTime) {
		GameObject hip = Util.FindChildInHierarchy(this, "HIP_Bone");
		if (hip) {
			FixedJoint joint = hip.AddComponent<FixedJoint>();
			Destroy(joint, fixedJointLifeTime);
		}
	}

	protected void ApplyForces()
	{
		if (lastDamageInfo == null) {
			return;
		}

		Vector3 characterToSource = lastDamageInfo.source ? transform.position - lastDamageInfo.source.transform.position : Vector3.zero;
		// When the character stands at least 2 m higher than its sniper killer, limbs float, the
		// hip and chest are pushed back along the view and upward for 0.75 seconds, and the legs
		// rise for 1.75 seconds.
		if (characterToSource.y >= 2 && IsSniper()) {
			string[] legs = new string[] {"L_thigh_Bone", "R_thigh_Bone", "L_shoulder_Bone", "R_shoulder_Bone"};
			foreach (var leg in legs) {
				GameObject bone = Util.FindChildInHierarchy(this, leg);
				if (bone) {
					bone.rigidbody.useGravity = false;
					bone.rigidbody.drag = 0.25f;
				}
			}
			string[] pelvises = new string[] {"HIP_Bone", "chest_Bone"};
			foreach (var pelvis in pelvises) {
				GameObject bone = Util.FindChildInHierarchy(this, pelvis);
				if (bone) {
					var f = bone.AddComponent<ConstantForce>();
					f.force = (-Scene.Camera.transform.forward + Vector3.up).normalized * 250;
					Destroy(f, .75f);
				}
			}
			string[] feet = new string[] {"L_leg_Bone", "R_leg_Bone"};
			foreach (var foot in feet) {
				GameObject bone = Util.FindChildInHierarchy(this, foot);
				if (bone) {
					var f = bone.AddComponent<ConstantForce>();
					f.force = Vector3.up * 50;
					Destroy(f, 1.75f);
				}
			}
		}
		else {
			// Otherwise the chest or the head, chosen at even odds, gets an impulse up and along
			// the view, scaled by mass and 5–10 for robots or 10–20 for others.
			float forceFactor = IsRobot() ? Random.Range(5f, 10f) : Random.Range(10f, 20f);
			GameObject go;
			if (Util.Chance(50)) {
				go = Util.FindChildInHierarchy(this, "chest_Bone");
			}
			else {
				go = Util.FindChildInHierarchy(this, "head_Bone");
			}

			if (go && go.rigidbody) {
				go.rigidbody.AddForce((Vector3.up + Scene.Camera.transform.forward)* go.rigidbody.mass * forceFactor, ForceMode.Impulse);
			}
		}
	}

	private void ExplosionRagdoll() {
		if (!(lastDamageInfo is ExplosionInfo)) {
			return;
		}

		ExplosionInfo explInfo = lastDamageInfo as ExplosionInfo;
		if (explInfo.source && explInfo.source is Human) {
			Weapon weapon = (explInfo.source as Human).inventory.weapon;
			if (weapon is Firearm && (weapon as Firearm).ammunition == WeaponData.AmmoType.Explosive) {
				// to avoid cheap kills: the player kills enemy with direct shot and the character flies away
				return;
			}	
		}

		Vector3 characterToSource = transform.position - explInfo.epicenter;
		float distToEpicenter = characterToSource.magnitude;
		// The force falls linearly from 50 at the epicenter to 0 at 10 m: at 4 m the factor is
		// 0.6, giving 30.
		float forceFactor = 50 * Mathf.InverseLerp(10, 0, distToEpicenter);

 		GameObject go = Util.FindChildInHierarchy(this, "chest_Bone");
 		if (go && go.rigidbody) {
 			go.rigidbody.AddForce((Vector3.up*3 + characterToSource).normalized * 
 				go.rigidbody.mass * forceFactor, ForceMode.Impulse);
 		}
	}

	/// <summary>
	/// Player and surrendering characters never ragdoll, and neither do characters without
	/// rigidbodies; a false result makes OnUpdate try again next frame.
	/// </summary>
	protected bool MaybeRagdoll()
	{
		if (this is Player || _deathType == DeathType.Surrender) {
			return false;
		}

		Rigidbody[] rigidbodies = GetComponentsInChildren<Rigidbody>();
		if (rigidbodies.Length == 0) {
			return false;
		}

		bool isBoss = IsBoss();
		foreach (var rigidbody in rigidbodies) {
			rigidbody.isKinematic = false;
			if (isBoss) {
				rigidbody.drag *= 20;
			}
			Util.SetLayer(rigidbody.gameObject, Const.LayerRagdoll);
		}

		// dynamize the body
		Vector3 velocity = direction * speed;
		// Bodies moving faster than 2 m/s keep 75 percent of that velocity, so they tumble onward.
		if (velocity.magnitude > 2f) {
			foreach (var rigidbody in rigidbodies) {
				rigidbody.velocity = velocity * 0.75f;
			}
		}
		
		// ragdoll characters
		if (ragdollAnimationEnabled) {
			if (lastDamageInfo is ExplosionInfo) {
				ExplosionRagdoll();
			}
			else if (!IsRobot() && this is Bot && (this as Bot).IsScanned() && (this as Bot).IsInformant()) {
				AscendRagdoll();
			}
			else {
				// Only robots are dismembered, pinned at the hip for half a second, before the hit
				// forces are applied.
				_isDismembermentAllowed = IsRobot();
				if (_isDismembermentAllowed) {
					AddFixedJoint(0.5f);
				}
				ApplyForces();
			}
		}

		Singleton.visual.HideOverlays(gameObject);

		Human human = this as Human;
		if (human && human.humanWeapon) {
			human.humanWeapon.DropWeapon();
		}

        SetShadowAdaptiveMode(true);

		// A time already set, for example 2 from a kill cam, becomes 5, or 1.5 for robot humans;
		// an unset time stays on the defaults from GetDisappearanceTime.
		if (disappearanceTime != 0) {
			disappearanceTime = 5f;
			if (this is Human && (this as Human).IsRobot()) {
				disappearanceTime = 1.5f;
			}
		}

		return true;
	}
}
