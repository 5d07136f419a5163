/*
 * Runs a temporary cinematic camera that flies from a start point toward an end point under bullet
 * time, with the scene camera disabled meanwhile. Init stores the timing, starts bullet time and
 * hides the HUD. For a boss, it also plays post effects and opens a cutscene popup. LateUpdate
 * counts down unscaled time, blends a boss color correction in and out, and moves and aims the
 * camera, then destroys the component when the time is spent. OnDestroy clears the static flag,
 * re-enables the scene camera and cuts bullet time short.
 */
using UnityEngine;

public class BulletCamera: MonoBehaviour
{
	/// <summary>
	/// Shared by all instances: set true by any Init and set false by any instance's OnDestroy.
	/// </summary>
	private static bool _isBulletCameraExists = false;

	public static bool isBulletCameraExists
	{
		get { return _isBulletCameraExists; }
	}

	private Camera _camera;
	private Vector3 _startPos;
	private Vector3 _endPos;
	private float _lifeTimeLeft;
	private Character _boss;

	private float _lifeTime;
	private float _timeScale;
	private float _fadeInTime;
	private float _fadeOutTime;

	private BossCutscenePopup _cutscenePopup;

	public void InitKillCam(Vector3 startPos, Vector3 endPos)
	{
		// Kill-cam preset: no boss, 2.75 s of camera life, a 0.25 time scale, 0.25 s fade-in and
		// 1.5 s fade-out.
		Init(startPos, endPos, null, 2.75f, 0.25f, 0.25f, 1.5f);
	}

	public void Init(Vector3 startPos, Vector3 endPos, Character boss, float lifeTime, float timeScale, float fadeInTime, float fadeOutTime)
	{
		_boss = boss;
		_lifeTime = lifeTime;
		_timeScale = timeScale;
		_fadeInTime = fadeInTime;
		_fadeOutTime = fadeOutTime;
		_camera = GetComponent<Camera>();
		// The scene camera stays disabled until OnDestroy turns it back on.
		Scene.Camera.enabled = false;

		// TimeControl schedules duration plus both fades (2.75 + 0.25 + 1.5 = 4.5 s for the kill
		// cam), but OnDestroy calls StopBulletTime after lifeTime, which leaves only the fade-out.
		Singleton.timeControl.RunBulletTime(_lifeTime, _timeScale, _fadeInTime, _fadeOutTime, true);
		
		_lifeTimeLeft = _lifeTime;
		_startPos = startPos;
		_endPos = endPos;
		
		_isBulletCameraExists = true;

		if (_boss)
		{
			Scene.PostEffects.SetLowHealthColorCorrectionFactor(0.0f);
            Scene.PostEffects.PlayAberration(0.5f);
            Scene.PostEffects.PlayNoise(0.5f);

			// The popup opens only when the mission names a story boss, and that name keys the
			// boss data table.
			if (!string.IsNullOrEmpty(Scene.Mission.mission.storyBoss))
			{
				BossData bossData = Singleton.data.bosses[Scene.Mission.mission.storyBoss];

				BossCutscenePopup.BossType type;

				// Checks run in this order, so a Drone or Chicken is typed by class before IsRobot
				// is asked; anything else is Human.
				if (_boss is Drone)
					type = BossCutscenePopup.BossType.Drone;
				else if (_boss is Chicken)
					type = BossCutscenePopup.BossType.Chicken;
				else if (_boss.IsRobot())
					type = BossCutscenePopup.BossType.Robot;
				else
					type = BossCutscenePopup.BossType.Human;

				_cutscenePopup = BossCutscenePopup.Open();
				_cutscenePopup.Init(Zenmetor.Localization.Strings.GetString(bossData.name), bossData.image, type);
			}
		}
        
        // Passes this object to the HUD when hiding, and passes it again when showing on expiry.
        Singleton.nui.hud.Show(false, this);

    }

	void LateUpdate()
    {
		// Unscaled delta, so the flight lasts lifeTime seconds of real time however slow the game
		// clock runs.
		_lifeTimeLeft -= TimeControl.realTimeDelta;

		if (_boss)
		{
			const float bossCutsceneColorCorrectionLeadIn = 0.75f;

			float k = 0f;
			// Ramps the factor 0→1 over the first 0.75 s, holds 1, then falls to 0 over the last
			// 0.75 s. Example with lifeTime 2.75: after 0.3 s, left = 2.45 ≥ 2.0, so k = 0.3 /
			// 0.75 = 0.4. With left = 0.3, k = 0.3 / 0.75 = 0.4 as well.
			if (_lifeTimeLeft >= _lifeTime - bossCutsceneColorCorrectionLeadIn)
			{
				k = (_lifeTime - _lifeTimeLeft) / bossCutsceneColorCorrectionLeadIn;
			}
			else if (_lifeTimeLeft <= bossCutsceneColorCorrectionLeadIn)
			{
				k = _lifeTimeLeft / bossCutsceneColorCorrectionLeadIn;
			}
			else
			{
				k = 1f;
			}
			
			Scene.PostEffects.SetBossCutsceneColorCorrectionFactor(k);
		}


        if (_lifeTimeLeft <= 0)
        {
			if (_boss)
			{
                Scene.PostEffects.SetBossCutsceneColorCorrectionFactor(0);
				Scene.PostEffects.SetBossCutsceneColorCorrectionFactor(-1);

				if (_cutscenePopup)
					_cutscenePopup.Close();

				// The character is marked as boss only after the cutscene has ended.
				_boss.MarkCharacterAsBoss();
			}

            Singleton.nui.hud.Show(true, this);
			// Removes only this component, which runs OnDestroy; the return skips moving the
			// camera on the last frame.
			Destroy(this);
			return;
		}

		// Progress of the flight from 0 at start to 1 at expiry.
		float k1 = Mathf.Clamp01(1f - _lifeTimeLeft / (_lifeTime));

		if (_boss)
		{
			var headPos = _boss.headBone != null ? _boss.headBone.position : _boss.Center();
			headPos += Scene.MainCamera.transform.right * 0.5f;
			// The end point moves halfway toward a point 0.5 units right of the boss head each
			// frame, so the remaining gap halves every frame and the end point tracks a moving
			// boss.
			_endPos = (_endPos + headPos) * 0.5f;
		}
        
		// Square-root easing moves the camera fast early: at k1 = 0.25 it is already halfway along
		// the line.
		Vector3 target = Vector3.Lerp(_startPos, _endPos, Mathf.Pow(k1, 0.5f));

		float offsetFactor = 2f;
		// Backs the camera off toward the start by up to 2 units, mostly late in the flight
		// (k1^1.5).
		target += Vector3.Lerp(Vector3.zero, offsetFactor * (_startPos - _endPos).normalized, Mathf.Pow(k1, 1.5f));
		
		// Lifts the camera up to 2 units, mostly early (k1^0.25 gives 0.5 of the rise at k1 =
		// 0.0625).
		target += Vector3.Lerp(Vector3.zero, offsetFactor * Vector3.up, Mathf.Pow(k1, 0.25f));

		_camera.transform.position = target;
		_camera.transform.rotation = Quaternion.LookRotation((_endPos - _camera.transform.position).normalized);

    }

	void OnDestroy()
	{
		_isBulletCameraExists = false;
		if (Scene.Exists())
		{
			Scene.Camera.enabled = true;
			// Scene may already be gone on quit or level change; the camera is restored only if it
			// exists.
			Scene.Camera.ResetOnEnableDamping();
		}

		// Shortens any running bullet time to its fade-out.
		Singleton.timeControl.StopBulletTime();
	}
}
