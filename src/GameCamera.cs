using UnityEngine;

// The mission camera's controller, on the main camera's object: it follows the player from the
// offset it had when the player registered, turned with the mission's fighting direction, and adds
// shakes and flinches. The kill and cut-scene cameras switch it off while they run; when it is
// switched back on it eases back into place. Each frame it ends with the onCameraLateUpdate event.
public class GameCamera : MonoBehaviour
{
	public float followSpeed = 5;
	// how fast the ease back after being switched on reaches full speed
	public float onEnableCurveSlopeFactor = 1;

	private Player _player;
	private Vector3 _offset;
	private Quaternion _rotationOffset = Quaternion.identity;
	private float _enableTime = -1000;

	private float _shakeTime;
	private float _shakeDuration;
	private float _shakeAmplitude;
	private float _shakeFrequency;
	private float _shakeDamping;
	private Vector3 _shakeDir = Vector3.one;

	private float _flinchTime;
	private float _flinchDuration;
	private Vector3 _flinchAngles;

	public float hitFeedback { get; private set; }

	public void RegisterPlayer(Player player)
	{
		_player = player;
		Quaternion frame = Frame();
		_offset = Quaternion.Inverse(frame) * (transform.position - player.transform.position);
		_rotationOffset = Quaternion.Inverse(frame) * transform.rotation;
	}

	private Quaternion Frame()
	{
		Vector3 dir = Scene.Mission ? Scene.Mission.FightingDir() : Vector3.forward;
		return Quaternion.LookRotation(dir.sqrMagnitude > 0 ? dir : Vector3.forward);
	}

	void OnEnable()
	{
		_enableTime = Time.time;
	}

	public void ResetOnEnableDamping()
	{
		_enableTime = -1000;
	}

	public void Shake(float duration, float amplitude, float frequency, float damping)
	{
		Shake(Vector3.one, duration, amplitude, frequency, damping);
	}

	public void Shake(Vector3 direction, float duration, float amplitude, float frequency, float damping)
	{
		_shakeDir = direction;
		_shakeTime = 0;
		_shakeDuration = duration;
		_shakeAmplitude = amplitude;
		_shakeFrequency = frequency;
		_shakeDamping = damping;
	}

	// A kick of the view by the given angles (degrees) that fades over the duration.
	public void Flinch(float duration, Vector3 angles)
	{
		_flinchTime = 0;
		_flinchDuration = duration;
		_flinchAngles = angles;
	}

	public void OnWeaponShot()
	{
		Flinch(0.1f, new Vector3(-0.3f, 0, 0));
	}

	// Blasts shake the view, less the farther they are: full at the camera, none from 20 m.
	public void OnExplosion(Vector3 position)
	{
		float strength = Mathf.InverseLerp(20, 0, (position - transform.position).magnitude);
		if (strength > 0)
		{
			Shake(0.5f, 0.2f * strength, 30, 2.5f);
		}
	}

	// How hard the last hit was (its share of the target's health); it fades over the duration.
	public void ShowHitFeedback(float percentage, float duration)
	{
		hitFeedback = Mathf.Clamp01(percentage);
		_hitFeedbackFade = duration > 0 ? hitFeedback / duration : hitFeedback;
	}
	private float _hitFeedbackFade;

	void LateUpdate()
	{
		float dt = Time.deltaTime;
		hitFeedback = Mathf.Max(0, hitFeedback - _hitFeedbackFade * dt);

		if (_player)
		{
			Quaternion frame = Frame();
			Vector3 target = _player.transform.position + frame * _offset;
			float ease = Mathf.Clamp01((Time.time - _enableTime) * onEnableCurveSlopeFactor);
			transform.position = Vector3.Lerp(transform.position, target, ease >= 1 ? 1 : Mathf.Clamp01(dt * followSpeed * ease));
			transform.rotation = frame * _rotationOffset;
		}

		if (_shakeTime < _shakeDuration)
		{
			_shakeTime += dt;
			float fade = Mathf.Exp(-_shakeDamping * _shakeTime);
			float wave = Mathf.Sin(_shakeTime * _shakeFrequency * 2 * Mathf.PI) * _shakeAmplitude * fade;
			transform.position += transform.TransformDirection(Vector3.Scale(_shakeDir, new Vector3(wave, wave * 0.5f, 0)));
		}

		if (_flinchTime < _flinchDuration)
		{
			_flinchTime += dt;
			float k = 1 - Mathf.Clamp01(_flinchTime / _flinchDuration);
			transform.rotation = transform.rotation * Quaternion.Euler(_flinchAngles * k);
		}

		Singleton.events.onCameraLateUpdate();
	}
}
