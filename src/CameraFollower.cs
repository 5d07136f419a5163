/*
 * Keeps this object's position snapped to FollowTarget. When Singleton exists, the move is driven
 * by its camera late-update event so it follows the camera's own update. Otherwise Unity's
 * LateUpdate drives it.
 */
using UnityEngine;

public class CameraFollower : MonoBehaviourExt
{
	public Transform FollowTarget;

	private bool _hasRegisteredInCamera;

	private void Start()
	{
		if (FollowTarget == null)
		{
			// With no target there is nothing to follow, so the component removes itself.
			Object.Destroy(this);
			return;
		}
		if (Singleton.Exists())
		{
			Singleton.events.onCameraLateUpdate += OnLateUpdate;
			_hasRegisteredInCamera = true;
		}
	}

	private void OnDestroy()
	{
		if (_hasRegisteredInCamera && Singleton.Exists())
		{
			Singleton.events.onCameraLateUpdate -= OnLateUpdate;
		}
	}

	private void OnLateUpdate()
	{
		if (!(FollowTarget == null))
		{
			base.transform.position = FollowTarget.position;
		}
	}

	private void LateUpdate()
	{
		// Only runs as a fallback, so the position is not set twice in one frame.
		if (!_hasRegisteredInCamera)
		{
			OnLateUpdate();
		}
	}
}
