/*
 * Extension methods that play, stop or look up UIAnimation components. Some act only on the
 * component's own GameObject; the InChildren variants also reach active children.
 */
using System;
using UnityEngine;

public static class UIAnimationUtil
{
	/* Plays all UIAnimation attached to component */
	public static void PlayAllUIAnimations(this MonoBehaviour component)
	{
		// GetComponents covers this GameObject only, not its children.
		UIAnimation[] animations = component.gameObject.GetComponents<UIAnimation>();
		
		foreach(UIAnimation animation in animations)
			animation.Play();
	}

	/* Returns attached animation with given id */
	public static UIAnimation GetUIAnimationById(this MonoBehaviour component, string id)
	{
		// Returns the first animation whose id matches in component order, or null when none does.
		UIAnimation[] animations = component.gameObject.GetComponents<UIAnimation>();
		
		foreach(UIAnimation animation in animations)
		{
			if(animation.id == id)
				return animation;
		}
		
		return null;
	}

	/// <summary>
	/// Despite its name, it returns nothing and calls the action for every matching animation.
	/// </summary>
	public static void GetAllUIAnimationsById(this MonoBehaviour component, string id, Action<UIAnimation> action)
	{
		UIAnimation[] animations = component.gameObject.GetComponents<UIAnimation>();
		
		foreach(UIAnimation animation in animations)
		{
			if(animation.id == id)
				action(animation);
		}
	}

	/* Stops all UIAnimation attached to component */
	public static void StopAllUIAnimations(this MonoBehaviour component)
	{
		UIAnimation[] animations = component.gameObject.GetComponents<UIAnimation>();
		
		foreach(UIAnimation animation in animations)
			animation.Stop();
	}

	public static void PlayAllUIAnimationsInChildren(this MonoBehaviour component)
	{
		// Includes this object's own animations and those of active children. Inactive children
		// are skipped by the default GetComponentsInChildren.
		UIAnimation[] animations = component.gameObject.GetComponentsInChildren<UIAnimation>();
		
		foreach(UIAnimation animation in animations)
			animation.Play();
	}

	public static void StopAllUIAnimationsInChildren(this MonoBehaviour component)
	{
		UIAnimation[] animations = component.gameObject.GetComponentsInChildren<UIAnimation>();
		
		foreach(UIAnimation animation in animations)
			animation.Stop();
	}
}
