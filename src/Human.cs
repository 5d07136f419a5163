/*
 * Cover works as a cycle of states that all share _cover. MoveToCover walks to the cover's inside
 * point through a Moving state followed by CoveringIn. CoverOut leans out through CoveringOut into
 * CoveredOut. OnUpdate sends a CoveredOut character back to CoveringIn once neither wantToShoot
 * nor isShooting has held for coverInDelay seconds. Specify also turns a plain Staying state into
 * CoveredIn while a cover is held. Each Update runs the reload check, and CanActuallyShoot allows
 * shots only in CoveredOut when no reload is pending.
 */
using System.Collections.Generic;
using UnityEngine;

// A character that fights from cover with the weapons it carries: the player, hostages and the
// bots. It walks to a cover, leans out to shoot and ducks back, aims at shootingTo, reloads an
// empty clip and plays one-off animator actions.
public class Human : Character, IShooter
{
	// cover states, all alive
	protected class CoveringIn : Alive
	{
		public CoveringIn() { duration = 0.3f; }
	}
	protected class CoveredIn : Alive { }
	protected class CoveringOut : Alive
	{
		public CoveringOut() { duration = 0.3f; }
	}
	protected class CoveredOut : Alive { }

	// time out of cover without wanting to shoot before ducking back in
	public float coverInDelay = 0.5f;

	[System.NonSerialized]
	public Vector3 shootingTo;
	[System.NonSerialized]
	public GameObject shootingToObject;
	[System.NonSerialized]
	public Character shootingToCharacter;
	[System.NonSerialized]
	public bool isShooting;
	[System.NonSerialized]
	public bool wantToShoot;
	[System.NonSerialized]
	public List<Cover> covers = new List<Cover>();

	protected float _aimingIKWeight;

	private Cover _cover;
	/// <summary>
	/// This is the last moment shooting was wanted. For example, if it is set at 10.0 with
	/// coverInDelay 0.5 and nothing is wanted after that, the character starts covering in at the
	/// first update after 10.5.
	/// </summary>
	private float _lastWantToShootTime;
	private float _reloadUntil;
	/// <summary>
	/// While this holds a weapon, IsReloading is true and no new reload starts. It keeps the weapon
	/// that began reloading, even if the equipped weapon changes meanwhile.
	/// </summary>
	private Weapon _reloading;

	private static readonly int _actionHash = Animator.StringToHash("action");
	private static readonly int _coveredHash = Animator.StringToHash("isCovered");

	public HumanInventory inventory { get; private set; }
	public HumanWeapon humanWeapon { get; private set; }

	protected override void Awake()
	{
		base.Awake();
		inventory = Util.GetOrAddComponent<HumanInventory>(gameObject);
		humanWeapon = Util.GetOrAddComponent<HumanWeapon>(gameObject);
	}

	public override void Init(Mission.Hive.EnemyInfo newEnemyInfo)
	{
		base.Init(newEnemyInfo);
		// humans walk from cover to cover straight at the cover's height
		affectedByGravity = Vector3.zero;
		inventory.startWeapons = data.weapons;
	}

	protected override void Update()
	{
		base.Update();
		UpdateReloading();
	}

	// An empty clip is refilled from the backpack after the weapon's reloading time.
	private void UpdateReloading()
	{
		Weapon weapon = inventory.weapon;
		// While a reload is pending the method only waits for _reloadUntil, so the old weapon
		// finishes its reload before any other weapon is checked.
		if (_reloading != null)
		{
			if (Time.time >= _reloadUntil)
			{
				_reloading.OnReloadCompleted();
				_reloading = null;
			}
			return;
		}

		// A reload needs a weapon with a clip and an empty clip, plus either unlimited ammo (a
		// negative maximum) or some backpack ammo. For example, with reloadingTime 2 at time 5,
		// the reload completes on the first Update at or after 7.
		if (weapon != null && IsAlive() && weapon.GetAmmoClipSize() > 0 && weapon.GetAmmoInClip() == 0
			&& (weapon.GetMaxAmmo() < 0 || weapon.GetAmmoInBackpack() > 0))
		{
			_reloading = weapon;
			_reloadUntil = Time.time + weapon.reloadingTime;
			weapon.OnReloadBegins();
		}
	}

	public bool IsReloading()
	{
		return _reloading != null;
	}

	protected override CharState Specify(CharState state)
	{
		// with a cover taken, standing means sitting in it
		if (state.GetType() == typeof(Staying) && _cover != null)
		{
			return new CoveredIn();
		}
		return base.Specify(state);
	}

	protected override void OnEnter(CharState state)
	{
		if ((state is CoveringIn || state is CoveredIn) && _cover != null)
		{
			// Entering the cover turns the character to face along the cover's inside direction.
			transform.forward = _cover.inside.forward;
		}
		if (state is CoveredOut)
		{
			// Entering CoveredOut restarts the delay, so the character is not pulled straight back
			// in.
			_lastWantToShootTime = Time.time;
		}
		if (_animator != null && _animator.runtimeAnimatorController)
		{
			// The animator's covered flag is true only while covering in or covered in. The
			// controller check skips characters whose animator has none.
			_animator.SetBool(_coveredHash, state is CoveringIn || state is CoveredIn);
		}

		base.OnEnter(state);
	}

	protected override void OnUpdate(CharState state)
	{
		if (state is Moving && _movementType == MovementType.CharController)
		{
			Moving m = state as Moving;
			float moveSpeed = m.speed > 0 ? m.speed : speedBase;
			Vector3 toTarget = m.to - transform.position;
			// Arrival uses the larger of the reach distance and one frame's step, so that a step
			// longer than the remaining distance snaps to the point instead of passing it.
			if (toTarget.magnitude <= Mathf.Max(_minDistanceToReachPoint, moveSpeed * Time.deltaTime))
			{
				transform.position = m.to;
				if (m.stayOnEnd)
				{
					states.Done();
					return;
				}
			}
			direction = toTarget.normalized;
			speed = moveSpeed;
			// Turning is skipped when the remaining offset is almost vertical or zero.
			if (Util.ZeroY(toTarget).sqrMagnitude > 0.0001f)
			{
				Rotate(toTarget, _rotationSpeed);
			}
		}

		if (state is CoveredOut)
		{
			if (wantToShoot || isShooting)
			{
				_lastWantToShootTime = Time.time;
			}
			else if (Time.time - _lastWantToShootTime > coverInDelay && _cover != null)
			{
				states.Change(new CoveringIn());
				return;
			}
		}

		base.OnUpdate(state);
	}

	// cover

	public void MoveToCover(Cover cover)
	{
		_cover = cover;
		// A character already within reach of the cover goes straight into CoveringIn without
		// walking.
		if ((cover.inside.position - transform.position).magnitude <= _minDistanceToReachPoint)
		{
			states.Change(new CoveringIn());
		}
		else
		{
			states.Change(new Moving(cover.inside.position, true, speedBase), new CoveringIn());
		}
	}

	// Puts the character straight into the cover. A pose or other special standing state runs on
	// and ends in the cover.
	public void TeleportIntoCover(Cover cover)
	{
		_cover = cover;
		TeleportTo(false, cover.inside.position, cover.inside.forward);
		if (state.GetType() == typeof(Staying) || state is Moving || IsInCoverAny())
		{
			states.Change(new CoveredIn());
		}
	}

	public void CoverOut()
	{
		// Leaning out starts only from CoveringIn or CoveredIn; calls in any other state do
		// nothing.
		if (IsCoveredIn() || IsCoveringIn())
		{
			states.Change(new CoveringOut(), new CoveredOut());
		}
	}

	public Cover GetCover()
	{
		return IsCoveredIn() ? _cover : null;
	}

	/// <summary>
	/// HudScreen.ChangeCover uses this to find the current cover, so any of the four cover states
	/// counts.
	/// </summary>
	public Cover GetCoverAny()
	{
		return IsInCoverAny() ? _cover : null;
	}

	public bool IsCoveredIn()
	{
		return state is CoveredIn;
	}

	public bool IsCoveringIn()
	{
		return state is CoveringIn;
	}

	public bool IsCoveringOut()
	{
		return state is CoveringOut;
	}

	public bool IsInCoverAny()
	{
		return state is CoveredIn || state is CoveringIn || state is CoveringOut || state is CoveredOut;
	}

	// animator actions

	public void StartAnimatorAction(AnimatorActions action)
	{
		if (_animator != null)
		{
			_animator.SetInteger(_actionHash, (int)action);
		}
	}

	public void FinishAnimatorAction()
	{
		if (_animator != null)
		{
			_animator.SetInteger(_actionHash, (int)AnimatorActions.None);
		}
	}

	// shooting

	public virtual bool CanActuallyShoot()
	{
		return state is CoveredOut && !IsReloading();
	}

	public virtual void OnWeaponShot()
	{
		// Each shot counts as wanting to shoot, which delays the return into cover.
		_lastWantToShootTime = Time.time;
	}

	public virtual bool IsActuallyShooting(Weapon weapon)
	{
		return isShooting && weapon == inventory.weapon && CanActuallyShoot();
	}

	public virtual Vector3 ShootingTo()
	{
		return shootingTo;
	}

	public Transform GetMuzzle(Weapon weapon, int barrel)
	{
		return humanWeapon.GetMuzzle(weapon, barrel);
	}

	public virtual bool IsInCover()
	{
		return IsCoveredIn() || IsCoveringIn();
	}
}
