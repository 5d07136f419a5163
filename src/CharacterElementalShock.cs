using UnityEngine;

// A shock (electric, cryo, thermal) put on a hit character: it deals its damage per second, the
// rate for robots or for humans, in ticks until its time is up, then removes itself.
public class CharacterElementalShock : MonoBehaviour
{
	public const float TickTime = 0.25f;

	protected Character _target;
	protected float _duration;
	protected float _dpsHumans;
	protected float _dpsRobots;
	protected WeaponData.AmmoType _ammo;
	protected Character _source;
	protected float _time;
	private float _tick;

	public virtual void Init(Vector3 position, float duration, float dpsHumans, float dpsRobots, float dpsCovers, WeaponData.AmmoType ammo, Character source)
	{
		_target = GetComponent<Character>();
		_duration = duration;
		_dpsHumans = dpsHumans;
		_dpsRobots = dpsRobots;
		_ammo = ammo;
		_source = source;
		_time = 0;
		_tick = 0;
	}

	protected virtual void Update()
	{
		if (_target == null || _target.IsNotAlive())
		{
			Destroy(this);
			return;
		}

		float dt = Mathf.Min(Time.deltaTime, _duration - _time);
		_time += Time.deltaTime;
		_tick += dt;
		bool robot = _target.IsRobot() || _target.IsRobotHeavy() || _target is Drone || _target is Chicken || _target is Tank;
		if (_tick >= TickTime || _time >= _duration)
		{
			float damage = (robot ? _dpsRobots : _dpsHumans) * _tick;
			_tick = 0;
			if (damage > 0)
			{
				var info = new HitInfo(damage, DamageInfo.Type.Elemental, _ammo, _source, Vector3.zero, 0, 0, 0, 1, _target.Center());
				_target.OnDamage(info);
			}
		}

		if (_time >= _duration)
		{
			OnFinish();
			Destroy(this);
		}
	}

	protected virtual void OnFinish()
	{
	}
}
