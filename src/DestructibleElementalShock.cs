using UnityEngine;

// A shock put on a hit destructible: it wears it down by the covers' damage per second until its
// time is up.
public class DestructibleElementalShock : MonoBehaviour
{
	private Destructible _target;
	private float _duration;
	private float _dpsCovers;
	private WeaponData.AmmoType _ammo;
	private Character _source;
	private float _time;

	public void Init(Vector3 position, float duration, float dpsHumans, float dpsRobots, float dpsCovers, WeaponData.AmmoType ammo, Character source)
	{
		_target = GetComponent<Destructible>();
		_duration = duration;
		_dpsCovers = dpsCovers;
		_ammo = ammo;
		_source = source;
		_time = 0;
	}

	void Update()
	{
		if (_target == null || _target.IsDestroyed())
		{
			Destroy(this);
			return;
		}

		float dt = Mathf.Min(Time.deltaTime, _duration - _time);
		_time += Time.deltaTime;
		if (dt > 0 && _dpsCovers > 0)
		{
			_target.OnDamage(new HitInfo(_dpsCovers * dt, DamageInfo.Type.Elemental, _ammo, _source, Vector3.zero, 0, 0, 0, 1, _target.center));
		}
		if (_time >= _duration)
		{
			Destroy(this);
		}
	}
}
