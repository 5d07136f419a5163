/*
 * Cutscene camera that swings the main camera around a point above a character and settles on this
 * object's own position and rotation. Awake keeps it disabled until Play records that pose as the
 * endpoint, disables Scene.Camera and enables updates. Each late update samples the curves at
 * normalised time. Once the duration passes, Finish restores Scene.Camera and destroys this
 * object.
 */
using UnityEngine;

public class CharacterCameraRotateAround : MonoBehaviour
{
	public AnimationCurve rotationCurve;

	public AnimationCurve distance;

	public float duration;

	private float _time;

	private Camera _camera;

	private Transform _cameraTransform;

	private Character _character;

	private Vector3 _finalDir;

	private Quaternion _finalRot;

	private Vector3 _anchorPoint;

	public float angle = 360f;

	public float onEnableCurveSlopeFactor = 2f;

	private void Awake()
	{
		base.enabled = false;
	}

	public void Play(Character character)
	{
		_camera = Scene.MainCamera;
		_cameraTransform = _camera.transform;
		Scene.Camera.enabled = false;
		base.enabled = true;
		_character = character;
		_anchorPoint = character.transform.position + Vector3.up * 1.5f;
		_finalDir = base.transform.position - _anchorPoint;
		_finalRot = base.transform.rotation;
	}

	private void OnEnable()
	{
		_time = 0f;
	}

	private void LateUpdate()
	{
		float realTimeDelta = TimeControl.realTimeDelta;
		float t = Mathf.Clamp01(_time / duration);
		// The yaw offset shrinks as rotationCurve rises: a curve value of 0 gives the full angle
		// (360 by default), and 1 gives none, leaving the recorded direction.
		Quaternion quaternion = Quaternion.Euler(0f, angle * (1f - rotationCurve.Evaluate(t)), 0f);
		Vector3 vector = quaternion * _finalDir;
		// distance scales the recorded radius, so a curve value of 1 keeps it unchanged.
		float d = vector.magnitude * distance.Evaluate(t);
		_cameraTransform.position = _anchorPoint + vector.normalized * d;
		// Blends from looking straight at the anchor at t=0 to the recorded rotation turned by the
		// same yaw at t=1.
		_cameraTransform.rotation = Quaternion.Lerp(Quaternion.LookRotation(_anchorPoint - _cameraTransform.position), _finalRot * quaternion, t);
		_time += realTimeDelta;
		if (_time > duration)
		{
			Finish();
		}
		if (Singleton.Exists())
		{
			Singleton.events.onCameraLateUpdate();
		}
	}

	public void Finish()
	{
		if (Scene.Exists())
		{
			Scene.Camera.enabled = true;
			Scene.Camera.onEnableCurveSlopeFactor = onEnableCurveSlopeFactor;
		}
		Object.Destroy(base.gameObject);
	}
}
