using System;
using UnityEngine;

// A rocket (the prefab of a launcher's model): it flies at its launcher's speed to the point its
// target gives and blows up there or on the first obstacle in its way, hurting the characters and
// destructibles its filters let through.
public class Rocket : MonoBehaviour
{
	public Character source;
	public LauncherData data;
	public Func<Vector3> target;
	public float damage;
	public Func<Character, bool> charFilter = c => true;
	public Func<Destructible, bool> destructibleFilter = d => true;
	public float impulse = 10;

	private bool _exploded;

	void Update()
	{
		if (_exploded || target == null || data == null)
		{
			return;
		}

		Vector3 to = target();
		Vector3 from = transform.position;
		float step = data.speed * Time.deltaTime;
		Vector3 next = Vector3.MoveTowards(from, to, step);
		if ((next - from).sqrMagnitude > 0)
		{
			transform.forward = next - from;
		}

		RaycastHit hit;
		if (Physics.Linecast(from, next, out hit, Const.MaskObstacles))
		{
			transform.position = hit.point;
			Explode();
		}
		else
		{
			transform.position = next;
			if ((to - next).sqrMagnitude < 0.0001f)
			{
				Explode();
			}
		}
	}

	private void Explode()
	{
		_exploded = true;
		Vector3 at = transform.position;
		Util.ExplosionDealsDamage(damage, damage * 0.5f, 0, at, data.radius, data.innerRadius, source, null, impulse, charFilter, destructibleFilter);

		if (!string.IsNullOrEmpty(data.explosionEffect))
		{
			GameObject prefab = Resources.Load<GameObject>(data.explosionEffect);
			if (prefab)
			{
				Destroy(Instantiate(prefab, at, Quaternion.identity) as GameObject, 5);
			}
		}
		if (!string.IsNullOrEmpty(data.explosionSound) && Scene.Exists())
		{
			Scene.EffectsManager.PlayCachedSound(data.explosionSound, at);
		}
		if (Scene.Exists() && Scene.Camera)
		{
			Scene.Camera.OnExplosion(at);
		}
		Destroy(gameObject);
	}
}
