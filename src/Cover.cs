using System.Collections.Generic;
using System.Linq;
using UnityEngine;

// A place a character takes cover at. "inside" is the spot the character stands on behind it
// (the cover's own transform when not set); the destructibles under it are its walls.
public class Cover : MonoBehaviour
{
	public enum Side
	{
		Left,
		Right
	}

	public Transform inside;

	protected virtual void Awake()
	{
		if (inside == null)
		{
			inside = transform;
		}
	}

	public List<Destructible> GetDestructibles()
	{
		return GetComponentsInChildren<Destructible>().Where(d => !d.IsDestroyed()).ToList();
	}

	// Called by a destructible of this cover when it is destroyed: once no wall is left, the
	// characters in this cover are told.
	public void OnDestructibleDestroyed(Destructible destructible)
	{
		if (GetDestructibles().Count > 0)
		{
			return;
		}

		foreach (var character in Scene.CharsAll.ToList())
		{
			Human human = character as Human;
			if (human != null && human.GetCoverAny() == this)
			{
				human.onCurrentCoverDestroyed(human);
			}
		}
	}
}
