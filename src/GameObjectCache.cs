using UnityEngine;

// Makes an instance of a prefab for the caller to keep (weapon models).
public static class GameObjectCache
{
	public static GameObject Instantiate(GameObject prefab)
	{
		return Object.Instantiate(prefab) as GameObject;
	}
}
