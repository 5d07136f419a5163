using System.Collections.Generic;
using UnityEngine;

// Point shooting: while the mode is on (the point-shooting button switches it), each touch lifted
// from the aim zone marks the point under the sight on the enemy there, at most taps points (plus
// the stats tree's point-shooting taps) each time the mode is switched on; the player then shoots
// the points one after another, each shot dealing a second's worth of the weapon's damage times
// damageModifier to its point (the bullets themselves hit nothing). Shooting goes on while a
// marked point on a living target is left. Launched grenades deal damageModifier times more in
// this mode.
public class HudPointShooting : MonoBehaviour
{
	public class ShootingPoint
	{
		public Character target;
		public Vector3 localPoint;
		public GameObject hitObject;

		public Vector3 GetWorldPos()
		{
			return target.transform.TransformPoint(localPoint);
		}
	}

	public float damageModifier = 1;
	public int taps = 3;

	public bool isMarking { get; set; }

	private readonly List<ShootingPoint> _points = new List<ShootingPoint>();
	private int _tapsLeft;

	void Awake()
	{
		Singleton.events.onWeaponShot += OnWeaponShot;
	}

	void OnDestroy()
	{
		if (Singleton.Exists())
		{
			Singleton.events.onWeaponShot -= OnWeaponShot;
		}
	}

	public void Switch()
	{
		isMarking = !isMarking;
		_tapsLeft = taps + Singleton.data.statsUpgradeSumNode.pointShootingTaps;
	}

	public void MarkPoint()
	{
		if (!isMarking || _tapsLeft == 0 || !Scene.Exists())
		{
			return;
		}
		RaycastHit hit;
		Character enemy = GetComponent<HudScreen>().EnemyUnderSight(out hit);
		if (enemy != null)
		{
			_points.Add(new ShootingPoint { target = enemy, localPoint = enemy.transform.InverseTransformPoint(hit.point), hitObject = hit.collider.gameObject });
			_tapsLeft--;
		}
	}

	public bool IsActive()
	{
		return GetCurrentShootingPoint() != null;
	}

	public ShootingPoint GetCurrentShootingPoint()
	{
		_points.RemoveAll(p => p.target == null || !p.target.IsAlive());
		return _points.Count > 0 ? _points[0] : null;
	}

	// The player's shot goes to the current point.
	private void OnWeaponShot(Character shooter, Weapon weapon)
	{
		Player player = shooter as Player;
		ShootingPoint point = player != null ? GetCurrentShootingPoint() : null;
		if (point == null)
		{
			return;
		}
		Firearm firearm = weapon as Firearm;
		if (firearm != null && firearm.data.type != WeaponData.Type.Launcher)
		{
			Hit(point, player, firearm);
		}
		// removed after the hit, so that a kill by it counts as point shooting's
		_points.Remove(point);
	}

	private void Hit(ShootingPoint point, Player player, Firearm firearm)
	{
		Character target = point.target;
		bool robot = target.IsRobot() || target.IsRobotHeavy() || target is Drone || target is Chicken;
		float damage = (robot ? firearm.damageToRobots : firearm.damageToHumans) * firearm.numPellets * firearm.rateOfFire * damageModifier;
		Vector3 momentum = (point.GetWorldPos() - player.transform.position).normalized * firearm.data.bulletMass;
		target.OnDamage(new HitInfo(player.ModifyDamageToEnemies(damage), DamageInfo.Type.Bullet, firearm.ammunition, player, momentum,
			firearm.data.stunChance, firearm.data.stunTime, 0, firearm.criticalMultiplier, point.GetWorldPos(), point.hitObject, 0, firearm.data.weakSpotDistance));
	}
}
