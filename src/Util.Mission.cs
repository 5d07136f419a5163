using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = UnityEngine.Random;

// Helpers of the in-mission code: blasts, hierarchy lookups, randomness and the navigation
// stand-ins (there is no navigation mesh: a point is its own nearest navigable point).
public static partial class Util
{
	// Blast damage: max inside innerRadius, falling linearly to min at radius, each target's share
	// varied by randomness (0.2 = up to 20% either way). Characters pass charFilter and take an
	// ExplosionInfo pushing them away from the centre; destructibles pass destructibleFilter.
	public static void ExplosionDealsDamage(float maxDamage, float minDamage, float randomness, Vector3 center, float radius, float innerRadius,
		Character source, Consumable consumable, float impulse, Func<Character, bool> charFilter, Func<Destructible, bool> destructibleFilter = null)
	{
		if (!Scene.Exists())
		{
			return;
		}

		Func<Vector3, float> damageAt = point =>
		{
			float distance = (point - center).magnitude;
			float t = distance <= innerRadius ? 0 : Mathf.InverseLerp(innerRadius, radius, distance);
			float damage = Mathf.Lerp(maxDamage, minDamage, t);
			return damage * (1 + Range(-randomness, randomness));
		};

		foreach (var character in Scene.CharsAll.ToList())
		{
			if (!character || !character.IsAlive() || (charFilter != null && !charFilter(character)))
				continue;
			Vector3 point = character.Center();
			if ((point - center).magnitude > radius + character.Radius())
				continue;
			Vector3 push = (point - center).normalized * impulse;
			character.OnDamage(new ExplosionInfo(damageAt(point), source, push, center, consumable));
		}

		foreach (var destructible in Scene.Destructibles.ToList())
		{
			if (!destructible || destructible.IsDestroyed() || (destructibleFilter != null && !destructibleFilter(destructible)))
				continue;
			Bounds bounds = destructible.GetBounds();
			Vector3 closest = Vector3.Max(bounds.min, Vector3.Min(bounds.max, center));
			if ((closest - center).magnitude > radius)
				continue;
			Vector3 push = (bounds.center - center).normalized * impulse;
			destructible.OnDamage(new ExplosionInfo(damageAt(bounds.center), source, push, center, consumable));
		}
	}

	// the first element of the given type, or null
	public static TFind FirstOfType<TFind, TElem>(this IEnumerable<TElem> items) where TFind : class
	{
		return items.OfType<TFind>().FirstOrDefault();
	}

	// randomness

	public static float ApplyRandomness(float value, float randomness)
	{
		return Mathf.Max(0, value + Range(-randomness, randomness));
	}

	// A chance in percent, tried at most once per interval per owner and key.
	public static bool ChancePerTime(float percent, object owner, string key, float interval)
	{
		return DoRarely(owner, key, interval) && Chance(percent);
	}

	public static T RandomByWeights<T>(Dictionary<T, float> weights)
	{
		float total = weights.Values.Sum();
		float roll = Range(0, total);
		foreach (var pair in weights)
		{
			roll -= pair.Value;
			if (roll <= 0)
				return pair.Key;
		}
		return weights.Keys.Last();
	}

	// a random point of the box with these half extents
	public static Vector3 RandomVector(Vector3 extents)
	{
		return new Vector3(Range(-extents.x, extents.x), Range(-extents.y, extents.y), Range(-extents.z, extents.z));
	}

	public static void Shuffle<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = Random.Range(0, i + 1);
			T item = list[i];
			list[i] = list[j];
			list[j] = item;
		}
	}

	// maths and names

	public static Vector3 ZeroY(Vector3 v)
	{
		return new Vector3(v.x, 0, v.z);
	}

	// an angle in (-180, 180]
	public static float NormAngle(float angle)
	{
		angle %= 360;
		if (angle > 180) angle -= 360;
		if (angle <= -180) angle += 360;
		return angle;
	}

	public static string WithoutPrefix(string text, string prefix)
	{
		return text.StartsWith(prefix) ? text.Substring(prefix.Length) : text;
	}

	// hierarchy

	public static GameObject GetParent(GameObject obj)
	{
		return obj.transform.parent != null ? obj.transform.parent.gameObject : null;
	}

	// the component on the object or the nearest of its parents
	public static T FindComponentUpwards<T>(GameObject obj) where T : Component
	{
		for (Transform t = obj != null ? obj.transform : null; t != null; t = t.parent)
		{
			T component = t.GetComponent<T>();
			if (component != null)
				return component;
		}
		return null;
	}

	// the component on the nearest of the object's parents, not on the object itself
	public static T FindComponentInParents<T>(GameObject obj) where T : Component
	{
		return obj != null && obj.transform.parent != null ? FindComponentUpwards<T>(obj.transform.parent.gameObject) : null;
	}

	// the transform or its nearest parent with this name
	public static Transform FindTransformUpwards(Transform transform, string name)
	{
		for (Transform t = transform; t != null; t = t.parent)
		{
			if (t.name == name)
				return t;
		}
		return null;
	}

	public static IEnumerable<GameObject> FindCustomChildren(Component root, Func<GameObject, bool> test)
	{
		return root.GetComponentsInChildren<Transform>(true).Select(t => t.gameObject).Where(go => go != root.gameObject && test(go)).ToList();
	}

	public static GameObject FindChildWithComponent<T>(GameObject root, bool excludeSelf) where T : Component
	{
		foreach (var component in root.GetComponentsInChildren<T>(true))
		{
			if (!excludeSelf || component.gameObject != root)
				return component.gameObject;
		}
		return null;
	}

	public static T[] FindObjectsOfType<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectsOfType<T>();
	}

	public static void MoveToLocal(GameObject obj, Vector3 localPosition, Quaternion localRotation)
	{
		obj.transform.localPosition = localPosition;
		obj.transform.localRotation = localRotation;
	}

	// navigation stand-ins

	public static Vector3 SamplePosition(Vector3 point)
	{
		return point;
	}

	public static void PlaceOnNavMesh(GameObject obj)
	{
		obj.transform.position = SamplePosition(obj.transform.position);
	}

	// editor only: there is no selection and no scene view outside the editor

	public static bool IsSelectedInEditor(GameObject obj)
	{
		return false;
	}

	public static void LabelInEditor(Vector3 position, string text)
	{
	}
}
