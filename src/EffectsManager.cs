using System.Collections.Generic;
using UnityEngine;
using Zenmetor.SoundManager;

// The in-mission effects: cached sounds, hit and shot effects (prefabs under Resources/Effects,
// skipped when missing), decals left on obstacles, and ricochet chances.
public class EffectsManager : MonoBehaviour
{
	public ParticleSystem characterThermalShock;
	public float decalLifetime = 10;

	private readonly Dictionary<string, ISoundEffect> _sounds = new Dictionary<string, ISoundEffect>();
	private readonly Dictionary<string, GameObject> _effects = new Dictionary<string, GameObject>();
	private readonly List<GameObject> _decals = new List<GameObject>();

	public void PlayCachedSound(string name, Vector3 position)
	{
		ISoundEffect effect;
		if (!_sounds.TryGetValue(name, out effect))
		{
			effect = SoundManager.Instance.GetEffect(name);
			_sounds[name] = effect;
		}
		if (effect != null)
		{
			effect.Play(position);
		}
	}

	private GameObject SpawnEffect(string name, Vector3 position, Quaternion rotation, float lifetime)
	{
		GameObject prefab;
		if (!_effects.TryGetValue(name, out prefab))
		{
			prefab = Resources.Load<GameObject>("Effects/" + name);
			_effects[name] = prefab;
		}
		if (prefab == null)
		{
			return null;
		}
		GameObject go = Instantiate(prefab, position, rotation) as GameObject;
		Destroy(go, lifetime);
		return go;
	}

	public void OnShot(Vector3 position, Vector3 direction, Character shooter, WeaponData.CartridgeType cartridge, WeaponData.AmmoType ammo)
	{
		SpawnEffect("MuzzleFlash", position, Quaternion.LookRotation(direction), 0.1f);
	}

	// Blood on humans, sparks on robots and everything else; obstacles keep a decal.
	public void OnHit(Character target, Collider collider, Vector3 point, Vector3 normal, Vector3 velocity, bool ricochet, HitInfo hitInfo = null, Weapon weapon = null)
	{
		Quaternion rotation = Quaternion.LookRotation(normal);
		if (target != null)
		{
			if (!target.localHitEffects)
			{
				return;
			}
			bool robot = target.IsRobot() || target is Drone || target is Chicken || target is Tank;
			SpawnEffect(robot ? "HitSparks" : "HitBlood", point, rotation, 2);
			return;
		}

		SpawnEffect(ricochet ? "Ricochet" : "HitDust", point, rotation, 2);
		if (collider != null && !ricochet)
		{
			GameObject decal = SpawnEffect("Decal", point + normal * 0.01f, rotation, decalLifetime);
			if (decal != null)
			{
				decal.transform.parent = collider.transform;
				_decals.RemoveAll(d => d == null);
				_decals.Add(decal);
			}
		}
		if (Singleton.quality.HitSoundsOnScene)
		{
			PlayCachedSound(ricochet ? "ricochet" : "bullet_impact", point);
		}
	}

	// Hard surfaces bounce grazing bullets: none up to 60 degrees from the normal, up to half at 90.
	public float GetRicochetProbability(Collider collider, float angle)
	{
		if (collider == null || Util.FindComponentUpwards<Character>(collider.gameObject) != null)
		{
			return 0;
		}
		return 0.5f * Mathf.Clamp01((angle - 60) / 30);
	}

	public void OnChargedHit(Vector3 position, Vector3 normal)
	{
		SpawnEffect("ChargedHit", position, Quaternion.LookRotation(normal), 2);
	}

	public void OnRobotDismemberment(Vector3 position, Vector3 direction)
	{
		SpawnEffect("HitSparks", position, Quaternion.LookRotation(direction), 2);
		PlayCachedSound("robot_dismemberment", position);
	}

	// Removes the decals left on the object or its children, e.g. when it breaks.
	public void HideDecals(GameObject obj)
	{
		foreach (var decal in _decals)
		{
			if (decal != null && decal.transform.parent != null && Util.FindTransformUpwards(decal.transform.parent, obj.name) == obj.transform)
			{
				Destroy(decal);
			}
		}
		_decals.RemoveAll(d => d == null);
	}

	// Removes a body (a flying part, say) after the given time.
	public void Kill(Rigidbody body, float time)
	{
		Destroy(body.gameObject, time);
	}
}
