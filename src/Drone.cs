using System.Linq;
using UnityEngine;
using Hive = Mission.Hive;

// A flying robot; friendly drones draw the enemies' fire and their shots pierce cover.
// The player's drone is launched from a drone spawn of the current task and hovers there. Like the
// tank, it fights in rounds: it aims at its target, fires its weapon for the round on a planned
// damage (times damageMod), then waits, until it is destroyed.
public class Drone : Character, IShooter
{
	protected class Waiting : Staying {}
	protected class PreShoot : Staying {}
	protected class Shoot : Staying {}
	protected class PostShoot : Staying {}

	// golden drones (the suit's ability) deal more than the plain one
	public float damageMod = 1;

	private Weapon _weapon;

	public Vector3 shootingTo { get; protected set; }

	// Launches the player's drone from a drone spawn of the current task, with the weapon's own ammo
	// unless one is given; null when the task has no drone spawn.
	public static Drone Launch(float damageMod, WeaponData.AmmoType? ammo)
	{
		Task task = Scene.Mission.GetCurrentTask();
		var spawns = task != null ? task.GetPlayerDroneSpawns() : new System.Collections.Generic.List<PlayerDroneSpawn>();
		if (spawns.Count == 0)
		{
			return null;
		}

		EnemyData data = Singleton.data.enemies["drone"];
		Transform spawn = Util.RandomFrom(spawns).transform;
		GameObject go = Instantiate(Resources.Load<GameObject>("Enemies/" + data.models), spawn.position, spawn.rotation) as GameObject;
		go.transform.parent = task.transform;
		go.name = data.id;
		Drone drone = go.GetComponent<Drone>();
		drone.damageMod = damageMod;
		drone.Init(new Hive.EnemyInfo { data = data });
		if (ammo.HasValue)
		{
			drone._weapon.gameObject.AddComponent<PowerupModifier>().ammunition = ammo;
		}
		return drone;
	}

	public override void Init(Hive.EnemyInfo newEnemyInfo)
	{
		_movementType = MovementType.CharController;
		base.Init(newEnemyInfo);
		LogTo("Char.Drone");

		_weapon = Singleton.data.weapons[Util.HumanListToList(data.weapons).First()].Create();
		_weapon.transform.SetParentAndReset(Util.FindChildInHierarchy(gameObject, "Gun").transform);
		_weapon.SetOwner(this);
		states.Change(new Waiting());
	}

	protected override CharState Specify(CharState state)
	{
		if (state.GetType() == typeof(Staying))
		{
			return new Waiting();
		}
		return base.Specify(state);
	}

	protected override void OnEnter(CharState state)
	{
		// the round's damage, the dps over its whole cycle, is planned once, as it starts
		if (state is Shoot)
		{
			PlanShooting(GetDps(data) * (data.tPreShoot + data.tShoot + data.tPostShoot + data.tCovered) * damageMod, 0, _weapon);
		}
		base.OnEnter(state);
	}

	protected override void OnUpdate(CharState state)
	{
		Character target = Hive.GetTarget(this);
		if (state is Waiting && state.duration == 0f)
		{
			// the decision point: a round against the target if there is one
			if (target)
			{
				var preShoot = new PreShoot();
				preShoot.duration = Util.ApplyRandomness(data.tPreShoot, data.rPreShoot);
				var shoot = new Shoot();
				shoot.duration = Util.ApplyRandomness(data.tShoot, data.rShoot);
				var postShoot = new PostShoot();
				postShoot.duration = Util.ApplyRandomness(data.tPostShoot, data.rPostShoot);
				var stay = new Waiting();
				stay.duration = Util.ApplyRandomness(data.tCovered, data.rCovered);
				states.Plan(preShoot, shoot, postShoot, stay);
			}
			states.Done();
			return;
		}

		if (target && (state is PreShoot || state is Shoot))
		{
			shootingTo = AimPoint(target);
			RotateTo(shootingTo, _rotationSpeed * Time.deltaTime);
		}
		base.OnUpdate(state);
	}

	// Where the target's bullets land: its first hit collider below the root (its body parts), else
	// its centre.
	private static Vector3 AimPoint(Character target)
	{
		Collider part = target.GetComponentsInChildren<Collider>()
			.FirstOrDefault(c => c.gameObject != target.gameObject && c.enabled && ((1 << c.gameObject.layer) & Const.MaskAllHitable) != 0);
		return part ? part.bounds.center : target.Center();
	}

	// IShooter

	public virtual void OnWeaponShot() {}

	public bool IsActuallyShooting(Weapon weapon)
	{
		return state is Shoot && Hive.GetTarget(this);
	}

	public Vector3 ShootingTo()
	{
		return shootingTo;
	}

	public Transform GetMuzzle(Weapon weapon, int barrel)
	{
		return _weapon.transform;
	}

	public bool IsInCover()
	{
		return false;
	}
}
