using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

/// <summary>
/// Shared helpers: lists and random picks, parsing of the data's "human lists" and mods, the
/// trusted clock, finding, creating and placing objects, and the in-mission helpers.
/// </summary>
public static class Util
{
	// =========================================================================
	// Lists and random
	// =========================================================================

	/// <summary>
	/// A random element; default(T) for an empty sequence.
	/// </summary>
	public static T RandomFrom<T>(this IEnumerable<T> items)
	{
		var list = items as IList<T> ?? items.ToList();
		return list.Count == 0 ? default(T) : list[Random.Range(0, list.Count)];
	}

	public static float Range(float min, float max)
	{
		return Random.Range(min, max);
	}

	/// <summary>
	/// True with the given chance in percent (0 never, 100 always).
	/// </summary>
	public static bool Chance(float percent)
	{
		return Random.Range(0f, 100f) < percent;
	}

	/// <summary>
	/// A random point in the unit circle on the ground plane (y = 0).
	/// </summary>
	public static Vector3 RandomInCircle()
	{
		Vector2 p = Random.insideUnitCircle;
		return new Vector3(p.x, 0f, p.y);
	}

	public static void Invert(ref bool value)
	{
		value = !value;
	}

	/// <summary>
	/// min inclusive, max exclusive.
	/// </summary>
	public static bool InRange(this float value, float min, float max)
	{
		return value >= min && value < max;
	}

	/// <summary>
	/// The element at index, or def when the list is shorter.
	/// </summary>
	public static T Peek<T>(this List<T> list, int index, T def)
	{
		return index >= 0 && index < list.Count ? list[index] : def;
	}

	/// <summary>
	/// The value under key, or def when there is none.
	/// </summary>
	public static V Peek<K, V>(Dictionary<K, V> dictionary, K key, V def)
	{
		V value;
		return dictionary.TryGetValue(key, out value) ? value : def;
	}

	public static HashSet<T> ToHashSet<T>(IEnumerable<T> items)
	{
		return new HashSet<T>(items);
	}

	/// <summary>
	/// The 32-bit one-at-a-time hash of a string: the same text always gives the same value.
	/// </summary>
	public static int JenkinsHash(string text)
	{
		uint hash = 0;
		foreach (char c in text)
		{
			hash += c;
			hash += hash << 10;
			hash ^= hash >> 6;
		}
		hash += hash << 3;
		hash ^= hash >> 11;
		hash += hash << 15;
		return unchecked((int)hash);
	}

	// =========================================================================
	// Text and data parsing
	// =========================================================================

	/// <summary>
	/// A "human list" is comma-separated text, such as "a, b, c"; entries are trimmed and empty
	/// ones dropped.
	/// </summary>
	public static List<string> HumanListToList(this string text)
	{
		if (string.IsNullOrEmpty(text))
			return new List<string>();
		return text.Split(',').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
	}

	/// <summary>
	/// A human list of "key:value" entries, such as "pistol:2, rifle"; an entry without a value
	/// maps to an empty string.
	/// </summary>
	public static Dictionary<string, string> HumanListToDict(string text)
	{
		var result = new Dictionary<string, string>();
		foreach (var entry in HumanListToList(text))
		{
			int colon = entry.IndexOf(':');
			if (colon < 0)
				result[entry] = string.Empty;
			else
				result[entry.Substring(0, colon).Trim()] = entry.Substring(colon + 1).Trim();
		}
		return result;
	}

	/// <summary>
	/// Mods are a human list of names with optional parameters in brackets, separated by ';':
	/// "hostage, armor(2;0.5)" gives hostage -> [] and armor -> ["2", "0.5"].
	/// </summary>
	public static Dictionary<string, List<string>> HumanModsToDictionary(string text)
	{
		var result = new Dictionary<string, List<string>>();
		foreach (var entry in HumanListToList(text))
		{
			int open = entry.IndexOf('(');
			if (open < 0)
			{
				result[entry] = new List<string>();
				continue;
			}
			string args = entry.Substring(open + 1).TrimEnd(')');
			result[entry.Substring(0, open).Trim()] = args.Split(';').Select(s => s.Trim()).Where(s => s.Length > 0).ToList();
		}
		return result;
	}

	/// <summary>
	/// Converts data text to T with invariant culture; enums by name, ignoring case.
	/// </summary>
	public static T ConvertGeneric<T>(string value)
	{
		if (typeof(T).IsEnum)
			return (T)Enum.Parse(typeof(T), value.Trim(), true);
		return (T)Convert.ChangeType(value.Trim(), typeof(T), CultureInfo.InvariantCulture);
	}

	public static string[] Split(string text, string separator)
	{
		return text.Split(new[] { separator }, StringSplitOptions.None);
	}

	public static string[] Split(string text, string[] separators)
	{
		return text.Split(separators, StringSplitOptions.None);
	}

	/// <summary>
	/// "x, y, z" (z may be left out) as a vector.
	/// </summary>
	public static Vector3 StringToVector(string text)
	{
		var v = HumanListToList(text).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList();
		return new Vector3(v.Peek(0, 0f), v.Peek(1, 0f), v.Peek(2, 0f));
	}

	/// <summary>
	/// "r, g, b, a" with components from 0 to 1 (a may be left out) as a colour.
	/// </summary>
	public static Color RGBAFromString(string text)
	{
		var v = HumanListToList(text).Select(s => float.Parse(s, CultureInfo.InvariantCulture)).ToList();
		return new Color(v.Peek(0, 0f), v.Peek(1, 0f), v.Peek(2, 0f), v.Peek(3, 1f));
	}

	public static Color ColorFromBytes(byte r, byte g, byte b, byte a)
	{
		return new Color(r / 255f, g / 255f, b / 255f, a / 255f);
	}

	public static Color SetA(this Color color, float a)
	{
		color.a = a;
		return color;
	}

	/// <summary>
	/// The text without its namespace or enclosing type: "Character+Staying" gives "Staying".
	/// </summary>
	public static string ToStringShort(this object value)
	{
		string text = value == null ? string.Empty : value.ToString();
		int cut = text.LastIndexOfAny(new[] { '.', '+' });
		return cut < 0 ? text : text.Substring(cut + 1);
	}

	/// <summary>
	/// A timer text: "2d 5h", "5h 20m" or "20m 15s"; withSeconds gives "2d 05:20:15" or
	/// "05:20:15".
	/// </summary>
	public static string ToRBCStyleString(this TimeSpan time, bool withSeconds = false)
	{
		if (time < TimeSpan.Zero)
			time = TimeSpan.Zero;
		if (withSeconds)
		{
			string clock = string.Format("{0:00}:{1:00}:{2:00}", time.Hours, time.Minutes, time.Seconds);
			return time.Days > 0 ? time.Days + "d " + clock : clock;
		}
		if (time.Days > 0)
			return string.Format("{0}d {1}h", time.Days, time.Hours);
		if (time.Hours > 0)
			return string.Format("{0}h {1}m", time.Hours, time.Minutes);
		return string.Format("{0}m {1}s", time.Minutes, time.Seconds);
	}

	// =========================================================================
	// Time
	// =========================================================================

	public static bool IsServerTimeAvailable()
	{
		return ServerTime.IsAvailable;
	}

	/// <summary>
	/// Server time in UTC; DateTime.MinValue while it is unavailable, so check first.
	/// </summary>
	public static DateTime ReliableUtcNow
	{
		get { return ServerTime.GetCurrentUtcTime(); }
	}

	/// <summary>
	/// Server time when available, else the device's clock.
	/// </summary>
	public static DateTime UnReliableUtcNow
	{
		get { return IsServerTimeAvailable() ? ReliableUtcNow : DateTime.UtcNow; }
	}

	private static readonly Dictionary<object, Dictionary<string, float>> _rarely =
		new Dictionary<object, Dictionary<string, float>>(ReferenceEqualityComparer.Instance);

	/// <summary>
	/// True at most once per interval (game time) for each owner and key; the first call is true.
	/// </summary>
	public static bool DoRarely(object owner, string key, float interval)
	{
		return DoRarely(owner, key, interval, Time.time);
	}

	/// <summary>
	/// Like DoRarely, on the real clock (runs on while the game is paused).
	/// </summary>
	public static bool DoRarelyReal(object owner, string key, float interval)
	{
		return DoRarely(owner, key, interval, Time.realtimeSinceStartup);
	}

	private static bool DoRarely(object owner, string key, float interval, float now)
	{
		Dictionary<string, float> times;
		if (!_rarely.TryGetValue(owner, out times))
		{
			times = new Dictionary<string, float>();
			_rarely[owner] = times;
		}
		float last;
		if (times.TryGetValue(key, out last) && now - last < interval && now >= last)
			return false;
		times[key] = now;
		return true;
	}

	// =========================================================================
	// Finding objects
	// =========================================================================

	/// <summary>
	/// GameObject.Find: "/a/b" from the scene root, or a name anywhere.
	/// </summary>
	public static GameObject Find(string path)
	{
		return GameObject.Find(path);
	}

	/// <summary>
	/// The object at path ("/a/b"), with every missing part of the path created empty.
	/// </summary>
	public static GameObject FindOrCreate(string path)
	{
		GameObject found = GameObject.Find(path);
		if (found != null)
			return found;

		Transform parent = null;
		string sofar = string.Empty;
		foreach (var part in path.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries))
		{
			sofar += "/" + part;
			GameObject go = GameObject.Find(sofar);
			if (go == null)
			{
				go = new GameObject(part);
				go.transform.parent = parent;
			}
			parent = go.transform;
		}
		return parent != null ? parent.gameObject : null;
	}

	/// <summary>
	/// The object at a relative path ("Right/Content") below root. Every child of a matching name
	/// is tried, so the path resolves even among siblings that share a name.
	/// </summary>
	public static GameObject FindChild(GameObject root, string path)
	{
		Transform t = FindPath(root.transform, path.Split('/'), 0);
		return t != null ? t.gameObject : null;
	}

	public static GameObject FindChild(Component root, string path)
	{
		return FindChild(root.gameObject, path);
	}

	private static Transform FindPath(Transform at, string[] parts, int index)
	{
		if (index == parts.Length)
			return at;
		if (parts[index].Length == 0)
			return FindPath(at, parts, index + 1);
		for (int i = 0; i < at.childCount; i++)
		{
			Transform child = at.GetChild(i);
			if (child.name != parts[index])
				continue;
			Transform found = FindPath(child, parts, index + 1);
			if (found != null)
				return found;
		}
		return null;
	}

	/// <summary>
	/// Sets field to the T on the object at path below c (see FindChild); null when absent.
	/// </summary>
	public static void GetComponent<T>(this Component c, ref T field, string path) where T : Component
	{
		GameObject go = FindChild(c.gameObject, path);
		field = go != null ? go.GetComponent<T>() : null;
	}

	/// <summary>
	/// The first object of that name anywhere below root (root excluded), depth first.
	/// </summary>
	public static GameObject FindChildInHierarchy(GameObject root, string name)
	{
		return FindCustomChild(root, go => go.name == name);
	}

	public static GameObject FindChildInHierarchy(Component root, string name)
	{
		return FindChildInHierarchy(root.gameObject, name);
	}

	/// <summary>
	/// Like FindChildInHierarchy; kept for lookups of a child that is near the top.
	/// </summary>
	public static GameObject QuickFindChild(this GameObject root, string name)
	{
		return FindChildInHierarchy(root, name);
	}

	/// <summary>
	/// The first object below root (root excluded), depth first, that passes the test.
	/// </summary>
	public static GameObject FindCustomChild(GameObject root, Func<GameObject, bool> test)
	{
		Transform t = root.transform;
		for (int i = 0; i < t.childCount; i++)
		{
			GameObject child = t.GetChild(i).gameObject;
			if (test(child))
				return child;
			GameObject found = FindCustomChild(child, test);
			if (found != null)
				return found;
		}
		return null;
	}

	public static GameObject FindCustomChild(Component root, Func<GameObject, bool> test)
	{
		return FindCustomChild(root.gameObject, test);
	}

	/// <summary>
	/// Every T on root and below it, inactive objects included.
	/// </summary>
	public static List<T> FindChildrenWithComponent<T>(GameObject root) where T : Component
	{
		return root.GetComponentsInChildren<T>(true).ToList();
	}

	// =========================================================================
	// Creating and destroying
	// =========================================================================

	/// <summary>
	/// An instance ("Name(Clone)") of the view at a Resources path; null when there is none. With
	/// useCache the loaded view is kept in the resources cache for the next call.
	/// </summary>
	public static GameObject CreateGameObject(string path, bool useCache = true)
	{
		GameObject prefab = useCache && Singleton.Exists() && Singleton.cache != null
			? Singleton.cache.PerResourceCache.Load(path)
			: Resources.Load(path) as GameObject;
		return prefab != null ? Object.Instantiate(prefab) as GameObject : null;
	}

	public static T CreateGameObject<T>(string path) where T : Component
	{
		GameObject go = CreateGameObject(path);
		return go != null ? go.GetComponent<T>() : null;
	}

	/// <summary>
	/// Drops the "(Clone)" that Instantiate adds to the name.
	/// </summary>
	public static void RemoveClonePostfix(GameObject go)
	{
		const string postfix = "(Clone)";
		if (go.name.EndsWith(postfix))
			go.name = go.name.Substring(0, go.name.Length - postfix.Length);
	}

	public static T GetOrAddComponent<T>(this GameObject go) where T : Component
	{
		T c = go.GetComponent<T>();
		return c != null ? c : go.AddComponent<T>();
	}

	public static void SafeDestroyComponent<T>(GameObject go) where T : Component
	{
		T c = go.GetComponent<T>();
		if (c != null)
			Object.Destroy(c);
	}

	/// <summary>
	/// Resources.Load of path; content kept for download ("bundles") sits under bundleFolder.
	/// </summary>
	public static T LoadFromResourcesOrBundles<T>(string bundleFolder, string path) where T : Object
	{
		return LoadFromResourcesOrBundles(bundleFolder, path, typeof(T)) as T;
	}

	public static Object LoadFromResourcesOrBundles(string bundleFolder, string path)
	{
		return LoadFromResourcesOrBundles(bundleFolder, path, typeof(Object));
	}

	private static Object LoadFromResourcesOrBundles(string bundleFolder, string path, Type type)
	{
		if (string.IsNullOrEmpty(path))
			return null;
		return Resources.Load(path, type) ?? Resources.Load(bundleFolder + "/" + path, type);
	}

	/// <summary>
	/// Loads into cache on first use and returns it.
	/// </summary>
	public static T GetCachedOrLoadFromResourcesOrBundles<T>(ref T cache, string bundleFolder, string path) where T : Object
	{
		if (cache == null)
			cache = LoadFromResourcesOrBundles<T>(bundleFolder, path);
		return cache;
	}

	// =========================================================================
	// Placing
	// =========================================================================

	public static void SetLocal(this Transform t, float x, float y, float z)
	{
		t.localPosition = new Vector3(x, y, z);
	}

	public static void SetLocalX(this Transform t, float x)
	{
		Vector3 p = t.localPosition;
		p.x = x;
		t.localPosition = p;
	}

	public static void SetLocalY(this Transform t, float y)
	{
		Vector3 p = t.localPosition;
		p.y = y;
		t.localPosition = p;
	}

	public static void SetLocalZ(this Transform t, float z)
	{
		Vector3 p = t.localPosition;
		p.z = z;
		t.localPosition = p;
	}

	public static void SetScale(Transform t, float x, float y, float z)
	{
		t.localScale = new Vector3(x, y, z);
	}

	/// <summary>
	/// Moves child under parent (null: the scene root), keeping its place in the world.
	/// </summary>
	public static void SetParent(Transform child, Transform parent)
	{
		child.parent = parent;
	}

	public static GameObject SetParent(this GameObject child, GameObject parent)
	{
		child.transform.parent = parent != null ? parent.transform : null;
		return child;
	}

	/// <summary>
	/// Moves child under parent and resets its local position, rotation and scale.
	/// </summary>
	public static void SetParentAndReset(this Transform child, Transform parent)
	{
		child.parent = parent;
		child.localPosition = Vector3.zero;
		child.localRotation = Quaternion.identity;
		child.localScale = Vector3.one;
	}

	public static GameObject SetParentAndReset(this GameObject child, GameObject parent)
	{
		SetParentAndReset(child.transform, parent != null ? parent.transform : null);
		return child;
	}

	public static void AddChildAndReset(Transform parent, Transform child)
	{
		SetParentAndReset(child, parent);
	}

	/// <summary>
	/// Sets the layer of go and of everything below it.
	/// </summary>
	public static void SetLayer(this GameObject go, int layer)
	{
		go.layer = layer;
		Transform t = go.transform;
		for (int i = 0; i < t.childCount; i++)
			SetLayer(t.GetChild(i).gameObject, layer);
	}

	/// <summary>
	/// Turns one shader keyword on and its counterpart off.
	/// </summary>
	public static void ToggleKeyword(this Material material, string on, string off)
	{
		material.EnableKeyword(on);
		material.DisableKeyword(off);
	}

	/// <summary>
	/// Clears what the camera shows: one render with a solid-colour clear.
	/// </summary>
	public static void DoClear(this Camera camera)
	{
		CameraClearFlags flags = camera.clearFlags;
		camera.clearFlags = CameraClearFlags.SolidColor;
		camera.Render();
		camera.clearFlags = flags;
	}

	// =========================================================================
	// In-mission helpers: blasts, hierarchy lookups, randomness and the navigation stand-ins
	// (there is no navigation mesh: a point is its own nearest navigable point).
	// =========================================================================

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
			character.OnDamage(new ExplosionInfo(damageAt(point), source, push, center));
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
			destructible.OnDamage(new ExplosionInfo(damageAt(bounds.center), source, push, center));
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
