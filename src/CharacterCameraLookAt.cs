/*
 * Takes over the camera to trail a character from a point in the character's local space while
 * aiming at a second local point. Both points are converted to world space every frame, so the
 * shot follows the character's movement and turning. Run adds it to Scene.Camera's object and sets
 * it up, or returns null when there is no character.
 */
using UnityEngine;

public class CharacterCameraLookAt : CharacterCamera
{
	public Vector3 posLocal;

	public Vector3 lookAtLocal;

	public float posDamping = 5f;

	public float rotationDamping = 5f;

	protected override void LateUpdate()
	{
		base.LateUpdate();
		if (_character == null)
		{
			return;
		}
		float realTimeDelta = TimeControl.realTimeDelta;
		Vector3 vector = _character.transform.TransformPoint(posLocal);
		Vector3 vector2 = _character.transform.TransformPoint(lookAtLocal);
		Quaternion b = Quaternion.LookRotation(vector2 - vector);
		// Lerping by delta times damping is exponential smoothing: at 60 fps with damping 5, each
		// frame closes about 8% of the remaining gap.
		base.transform.position = Vector3.Lerp(base.transform.position, vector, realTimeDelta * posDamping);
		base.transform.rotation = Quaternion.Lerp(base.transform.rotation, b, realTimeDelta * rotationDamping);
		_camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, fov, realTimeDelta * 10f);
		// Raised after the camera has moved, so registered followers copy its final pose.
		if (Singleton.Exists())
		{
			Singleton.events.onCameraLateUpdate();
		}
	}

	public static CharacterCameraLookAt Run(Character character, Vector3 posLocal, Vector3 lookAtLocal, float fov)
	{
		if (character != null)
		{
			CharacterCameraLookAt characterCameraLookAt = Scene.Camera.gameObject.AddComponent<CharacterCameraLookAt>();
			characterCameraLookAt.Init(character);
			characterCameraLookAt.posLocal = posLocal;
			characterCameraLookAt.lookAtLocal = lookAtLocal;
			characterCameraLookAt.fov = fov;
			return characterCameraLookAt;
		}
		return null;
	}
}
