using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A group of animations played and stopped together. Entries destroyed after finishing count as
/// not playing.
/// </summary>
public class UIAnimationList
{
	private List<UIAnimation> _animations;

	public UIAnimationList(int capacity)
	{
		_animations = new List<UIAnimation>(capacity);
	}

	public void Add(UIAnimation animation)
	{
		_animations.Add(animation);
	}

	public void AddRange(UIAnimation[] animations)
	{
		_animations.AddRange(animations);
	}

	public void Play()
	{
		foreach (UIAnimation animation in _animations.ToArray())
			animation.Play();
	}

	public void Stop()
	{
		foreach (UIAnimation animation in _animations.ToArray())
		{
			if (animation != null)
				animation.Stop();
		}
	}

	public void Clear()
	{
		_animations.Clear();
	}

	/// <summary>
	/// Empties the list before stopping, so it is safe to call from an entry's onFinish.
	/// </summary>
	public void StopAndClear()
	{
		UIAnimation[] animations = _animations.ToArray();
		_animations.Clear();

		foreach (UIAnimation animation in animations)
		{
			if (animation != null)
				animation.Stop();
		}
	}

	/// <summary>
	/// Removes the components where they are, without jumping to their final values.
	/// </summary>
	public void DestroyAndClear()
	{
		foreach (UIAnimation animation in _animations)
		{
			if (animation != null)
			{
				animation.enabled = false;
				UnityEngine.Object.Destroy(animation);
			}
		}
		_animations.Clear();
	}

	/// <summary>
	/// True while any entry plays, including an entry still waiting out its delay.
	/// </summary>
	public bool IsPlaying()
	{
		return _animations.Exists(a => a != null && a.isPlaying);
	}

	public void ForEach(Action<UIAnimation> action)
	{
		_animations.ForEach(action);
	}

	/// <summary>
	/// The entry that ends last (delay plus duration); of equal ones, the last added.
	/// </summary>
	public UIAnimation GetLongest()
	{
		UIAnimation longest = null;
		foreach (UIAnimation animation in _animations)
		{
			if (longest == null || animation.delayBeforeStart + animation.duration >= longest.delayBeforeStart + longest.duration)
				longest = animation;
		}
		return longest;
	}
}
