/*
 * Base for cameras that temporarily take over from Scene.Camera. Init disables that camera, and
 * destroying this component enables it again. Each late update eases the field of view toward fov.
 * The component removes itself once Scene.Camera is enabled again or the character is gone.
 */
using UnityEngine;

public abstract class CharacterCamera : MonoBehaviour
{
	protected Camera _camera;

	protected Character _character;

	public float fov;

	protected void Init(Character character)
	{
		_character = character;
		_camera = GetComponent<Camera>();
		Scene.Camera.enabled = false;
	}

	protected virtual void LateUpdate()
	{
		if (Scene.Camera.enabled || _character == null)
		{
			Object.Destroy(this);
		}
		float realTimeDelta = TimeControl.realTimeDelta;
		_camera.fieldOfView = Mathf.Lerp(_camera.fieldOfView, fov, realTimeDelta * 10f);
	}

	private void OnDestroy()
	{
		if (Scene.Exists())
		{
			Scene.Camera.enabled = true;
		}
	}

	public void Finish(float time)
	{
		base.gameObject.AddComponent<RTMiniScript>().Charge(time, null, null, null, delegate
		{
			Finish();
		});
	}

	public virtual void Finish()
	{
		Object.Destroy(this);
	}
}
