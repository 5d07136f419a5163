using UnityEngine;

// A rocket launcher (the tank's, the rocket strike's). Its owner queues launches; each launch
// fires a rocket from both barrels at the owner's aim point, at the launcher's rate of fire, each
// dealing the data's damage times damageMod.
public class Launcher : Weapon
{
	private LauncherData _data;
	public new LauncherData data
	{
		get { return _data; }
	}

	public int launches;
	public float damageMod = 1;

	private float _cooldown;

	public override Weapon Init(WeaponData data)
	{
		base.Init(data);
		_data = data as LauncherData;
		return this;
	}

	public override bool CanShoot()
	{
		return launches > 0 && _cooldown <= 0 && owner != null;
	}

	protected override void Update()
	{
		base.Update();
		_cooldown -= Time.deltaTime;
		if (CanShoot())
		{
			launches--;
			_cooldown = rateOfFire > 0 ? 1f / rateOfFire : 0;
			Launch(0);
			Launch(1);
			owner.OnWeaponShot();
			if (shotEffect != null) shotEffect.Play(transform.position);
		}
	}

	private void Launch(int barrel)
	{
		Transform muzzle = owner.GetMuzzle(this, barrel);
		if (model == null || muzzle == null)
		{
			return;
		}

		Vector3 to = owner.ShootingTo();
		GameObject go = Instantiate(model, muzzle.position, Quaternion.LookRotation(to - muzzle.position)) as GameObject;
		Rocket rocket = go.GetComponent<Rocket>();
		if (rocket)
		{
			Character source = owner as Character;
			rocket.source = source;
			rocket.data = _data;
			rocket.target = () => to;
			rocket.damage = _data.damage * damageMod;
			rocket.charFilter = c => source == null || !c.IsSameGroupAs(source);
		}
		onLaunchAmmoObject(this, go);
	}
}
