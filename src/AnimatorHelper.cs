/*
 * Polls the Animator every frame and turns each layer's state into edge-triggered events. Update
 * calls Watch once per watched layer. Watch compares the current state's name hash with the last
 * one seen, and the transition flag with last frame's. Update stores the new flag only when Watch
 * found the layer.
 */
using System;
using UnityEngine;

// Watches the character's Animator and raises events when the base or second layer enters a new
// state or starts a transition. A layer index below 0 is not watched.
public class AnimatorHelper : MonoBehaviour
{
	/// <summary>
	/// Each event starts with an empty handler, so Watch can raise it without a null check.
	/// </summary>
	public event Action<AnimatorStateInfo, AnimatorStateInfo> onBaseLayerStateChanged = (a, b) => {};
	public event Action<AnimatorStateInfo, AnimatorStateInfo> onSecondLayerStateChanged = (a, b) => {};
	public event Action<AnimatorTransitionInfo> onBaseLayerTransitionStarted = a => {};
	public event Action<AnimatorTransitionInfo> onSecondLayerTransitionStarted = a => {};

	public int baseLayerIndex = 0;
	public int secondLayerIndex = 1;

	public bool isBaseLayerInTransition { get; private set; }

	private Animator _animator;
	private AnimatorStateInfo _baseState;
	private AnimatorStateInfo _secondState;
	private bool _secondInTransition;

	void Awake()
	{
		_animator = GetComponent<Animator>();
	}

	void Update()
	{
		if (_animator == null)
		{
			return;
		}

		bool inTransition;
		if (Watch(baseLayerIndex, ref _baseState, isBaseLayerInTransition, out inTransition, onBaseLayerStateChanged, onBaseLayerTransitionStarted))
		{
			isBaseLayerInTransition = inTransition;
		}
		if (Watch(secondLayerIndex, ref _secondState, _secondInTransition, out inTransition, onSecondLayerStateChanged, onSecondLayerTransitionStarted))
		{
			_secondInTransition = inTransition;
		}
	}

	private bool Watch(int layer, ref AnimatorStateInfo last, bool wasInTransition, out bool inTransition,
		Action<AnimatorStateInfo, AnimatorStateInfo> stateChanged, Action<AnimatorTransitionInfo> transitionStarted)
	{
		inTransition = false;
		// An index outside the animator's layers leaves the stored state and flag untouched,
		// because the caller ignores inTransition on false.
		if (layer < 0 || layer >= _animator.layerCount)
		{
			return false;
		}

		inTransition = _animator.IsInTransition(layer);
		if (inTransition && !wasInTransition)
		{
			transitionStarted(_animator.GetAnimatorTransitionInfo(layer));
		}

		AnimatorStateInfo current = _animator.GetCurrentAnimatorStateInfo(layer);
		// Only name hashes are compared, so re-entering the same state raises nothing; the first
		// watched frame reports a change from the default info.
		if (current.nameHash != last.nameHash)
		{
			AnimatorStateInfo from = last;
			last = current;
			stateChanged(from, current);
		}
		return true;
	}
}
