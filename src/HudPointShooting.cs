using System.Collections.Generic;
using UnityEngine;

// Point shooting: the player marks points on enemies, then the shots go to them one after another
// in slowed time. The mode is active while a marked point on a living target is left. Launched
// grenades deal damageModifier times more in this mode.
public class HudPointShooting : MonoBehaviour
{
	public class ShootingPoint
	{
		public Character target;
		public Vector3 localPoint;

		public Vector3 GetWorldPos()
		{
			return target.transform.TransformPoint(localPoint);
		}
	}

	public float damageModifier = 1;

	private readonly List<ShootingPoint> _points = new List<ShootingPoint>();

	public bool IsActive()
	{
		return GetCurrentShootingPoint() != null;
	}

	public ShootingPoint GetCurrentShootingPoint()
	{
		_points.RemoveAll(p => p.target == null || !p.target.IsAlive());
		return _points.Count > 0 ? _points[0] : null;
	}
}
