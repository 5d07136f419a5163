using System.Linq;
using UnityEngine;

// A projectile that can home in: with guidance on, its flight turns towards the target most in
// front of it (a scanned enemy, any enemy while point shooting; the player for enemy shots).
public class GuidedProjectile : AbstractProjectile
{
	public bool GuidanceEnabled;
	// degrees per second the flight can turn
	public float GuidanceTurnRate = 90;

	protected override void FixedUpdate()
	{
		if (Active && GuidanceEnabled && rigidbody && Scene.Exists())
		{
			Vector3 velocity = rigidbody.velocity;
			Character target = FindTarget(velocity);
			if (target != null && velocity.sqrMagnitude > 0)
			{
				Quaternion to = Quaternion.LookRotation(target.Center() - transform.position);
				Quaternion turned = Quaternion.RotateTowards(Quaternion.LookRotation(velocity), to, GuidanceTurnRate * Time.fixedDeltaTime);
				rigidbody.velocity = turned * Vector3.forward * velocity.magnitude;
			}
		}

		base.FixedUpdate();
	}

	private Character FindTarget(Vector3 velocity)
	{
		if (Source != null && Source.IsEnemy())
		{
			return Scene.Player;
		}

		bool pointShooting = Singleton.nui.hud != null && Singleton.nui.hud.hudPointShooting.IsActive();
		return Scene.Enemies
			.Where(e => pointShooting || e.IsScanned())
			.Where(e => Vector3.Dot(e.Center() - transform.position, velocity) > 0)
			.OrderBy(e => Vector3.Angle(velocity, e.Center() - transform.position))
			.FirstOrDefault();
	}
}
