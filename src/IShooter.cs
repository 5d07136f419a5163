using UnityEngine;

// Whoever holds and fires a weapon: the weapon asks it whether it fires, where to and from which
// muzzle, and tells it when a shot went off.
public interface IShooter
{
	void OnWeaponShot();
	bool IsActuallyShooting(Weapon weapon);
	Vector3 ShootingTo();
	Transform GetMuzzle(Weapon weapon, int barrel);
	bool IsInCover();
}
