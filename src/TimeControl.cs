/*
 * Owns the game's time scale. Pause requests from several sources are kept as bits in a static
 * mask, and bullet time runs as a fade-in, hold and fade-out curve. Both write a requested scale
 * that LateUpdate applies to Time.timeScale and, on pause changes, to Time.fixedDeltaTime. Update
 * steps bullet time, keeps real and game clocks from unscaled delta and raises onUpdate. Static
 * state outlives instances and is reset by Restart.
 */
using UnityEngine;
using System;
using Zenmetor.SoundManager;

public class TimeControl : MonoBehaviour
{
	/// <summary>
	/// Each value is a bit position in the pause mask, so sources can pause and unpause
	/// independently.
	/// </summary>
	public enum PauseTypes
	{
		Dialog = 1,
		Loading = 2,
		CutScene = 3,
		Misc = 4,
	}

	public event Action onUpdate;
	
	/// <summary>
	/// A nonzero pause scale keeps the division by Time.timeScale in Update finite.
	/// </summary>
	private const float PAUSE_TIME_SCALE = 0.001f;
	private const float bulletTimeDelay = 20f;	
	private const float minRangeForIdleEnemyForSlowMotion = 10f;
	private const float defaultBulletTimeDuration = 1.25f;
	private const float defaultBulletTimeFadeOutDuration = 0.5f;
	private const float defaultBulletTimeFadeInDuration = 0.25f;
	private const float bulletTimeDefaultTimeScale = 0.1f;
	private const float defaultTimeScale = 1.0f;
	private const bool defaultSounding = true;

	/// <summary>
	/// Dirty flag: LateUpdate keeps writing Time.timeScale until Unity reports the requested value.
	/// </summary>
	private static bool _updateScale = false; 
	private static float _timeScale = 1.0f;
	private static bool _updateFixedDeltaTime = false;
	/// <summary>
	/// -1 means the unpaused physics step has not been read yet.
	/// </summary>
	private static float _physicsFixedTimestep = -1;
	private static int _pauseMask = 0;
	
	private float _bulletTimeTimeScale = bulletTimeDefaultTimeScale;
	private float _bulletTimeStartTimeScale = defaultTimeScale;
	private float _bulletTimeEndTimeScale = defaultTimeScale;

	private float _bulletTimeLeft = 0;
	private float _bulletTimeDuration;
	private float _bulletTimeFadeOutDuration;
	private float _bulletTimeFadeInDuration;

    private ISoundEffect _slomoEnterEffect;



	public static void Pause(bool pause, PauseTypes type)
	{
		// Example: pausing Dialog (bit 1) and Loading (bit 2) gives mask 6. Unpausing Dialog
		// leaves 4, so the game stays paused. The & 31 keeps the shift inside an int.
		if(pause)
			_pauseMask |= (1<<((int)type & 31));
		else
			_pauseMask &= ~(1<<((int)type & 31));
		
		Pause(_pauseMask > 0);
	}

	private static void Pause(bool pauseOrNot)
	{
		// Unpausing sets 1.0 outright; a running bullet time sets its own scale again on the next
		// Update.
		_timeScale = pauseOrNot ? PAUSE_TIME_SCALE : defaultTimeScale;
		_updateScale = true;
		_updateFixedDeltaTime = true;
	}

	public static bool IsPaused()
	{
		return _pauseMask> 0;
	}

	public static bool IsPaused(PauseTypes type)
	{
		return (_pauseMask & (1<<(int)type))>0;
	}


	public static void TimeScale(float scale)
	{
		// Changes only the time scale; the physics step is rescaled only through pause changes or
		// the PhysicsFixedTimestep setter.
		_timeScale = scale;
		_updateScale = true;
	}
	
	public static float Scale
	{
		get { return _timeScale; }
	}

	public static float PhysicsFixedTimestep
	{
		get
		{
			// On first read, caches Time.fixedDeltaTime as the unpaused step that pause scaling
			// multiplies.
			float value;
			if(_physicsFixedTimestep >= 0)
				value = _physicsFixedTimestep;
			else
			{
				value = Time.fixedDeltaTime;
				_physicsFixedTimestep = value;
			}
			return value;
		}
		set
		{
			_physicsFixedTimestep = value;
			_updateScale = true;
			_updateFixedDeltaTime = true;
		}
	}

	/// <summary>
	/// gets time independent of Time.timeScale
	/// </summary>
	public static float realTime { get; private set; }

	public static float realTimeDelta { get; private set; }

	/// <summary>
	/// gets time independent of Time.timeScale, but stopped by Pause(true)
	/// </summary>
	public static float gameTime { get; private set; }

	/// <summary>
	/// see gameTime
	/// </summary>
	public static float gameTimeDelta { get ; private set; }

	/// <summary>
	/// gets time dependent of Time.timeScale
	/// </summary>
	public static float unityTime { get { return Time.time; } }
	
	private void LateUpdate()
	{
		if (_updateScale)
		{
			Time.timeScale = _timeScale;
			if(_updateFixedDeltaTime)
			{
				// The physics step follows the pause: a 0.02 step becomes 0.00002 while paused and
				// returns to 0.02 on resume.
				Time.fixedDeltaTime = PhysicsFixedTimestep * (IsPaused() ? PAUSE_TIME_SCALE : defaultTimeScale);
				_updateFixedDeltaTime = false;
			}
			if (Mathf.Abs(Time.timeScale - _timeScale) < 0.0001f)
				_updateScale = false;
		}
	}

	public bool IsBulletTime()
	{
		return _bulletTimeLeft>0;
	}

    private void OnDestroy()
    {
        if (_slomoEnterEffect != null)
        {
            _slomoEnterEffect.Dispose();
        }
    }

	void Update()
	{
		// Recovers unscaled delta: at scale 0.1, a 0.0016 s frame gives 0.016 s real time.
		float realTimeDelta = Time.deltaTime / Time.timeScale;
		if (_bulletTimeLeft > 0 && !IsPaused())		// if not paused, so we are not lying in lobby :)
		{				
			_bulletTimeLeft -= realTimeDelta;
			if (_bulletTimeLeft < 0)
				_bulletTimeLeft = 0;

			// Remaining time counts down through fade-in, hold and fade-out in that order. With
			// defaults (0.25 + 1.25 + 0.5 = 2.0 s), left above 1.75 is fade-in, below 0.5 is
			// fade-out, and in between the slow scale holds.
			if(_bulletTimeLeft > _bulletTimeDuration + _bulletTimeFadeOutDuration)
			{
				// k falls from 1 to 0 across the fade-in; at left = 1.875, k = 0.5, halfway
				// between start scale and slow scale.
				float k = (_bulletTimeLeft - _bulletTimeDuration - _bulletTimeFadeOutDuration)/_bulletTimeFadeInDuration;
				TimeScale(Mathf.Lerp(_bulletTimeTimeScale, _bulletTimeStartTimeScale, k));
			}
			else if(_bulletTimeLeft < _bulletTimeFadeOutDuration)
			{
				// k falls from 1 to 0, so the frame that reaches 0 sets the end scale exactly.
				float k = _bulletTimeLeft/_bulletTimeFadeOutDuration;
				TimeScale(Mathf.Lerp(_bulletTimeEndTimeScale, _bulletTimeTimeScale, k));
			}
			else
				TimeScale(_bulletTimeTimeScale);
		}

		TimeControl.realTimeDelta = realTimeDelta;
		realTime += TimeControl.realTimeDelta;
		// Game time stands still while any pause bit is set.
		gameTimeDelta = IsPaused() ? 0 : TimeControl.realTimeDelta;
		gameTime += gameTimeDelta;
		if (onUpdate != null)
			onUpdate();
	}

	public void RunBulletTime()
	{
		RunBulletTime(defaultBulletTimeDuration, bulletTimeDefaultTimeScale);
	}

	public void RunBulletTime(float duration)
	{
		RunBulletTime(duration, bulletTimeDefaultTimeScale);
	}

	public void RunBulletTime(float duration, float timeScale)
	{
		RunBulletTime(duration, timeScale, defaultBulletTimeFadeInDuration, defaultBulletTimeFadeOutDuration);
	}

	public void RunBulletTime(float duration, float timeScale, float fadeInDuration, float fadeOutDuration)
	{
		RunBulletTime(duration, timeScale, fadeInDuration, fadeOutDuration, _timeScale, defaultTimeScale, defaultSounding);
	}

	public void RunBulletTime(float duration, float timeScale, float fadeInDuration, float fadeOutDuration, bool playSound)
	{
		RunBulletTime(duration, timeScale, fadeInDuration, fadeOutDuration, _timeScale, defaultTimeScale, playSound);
	}

	public void RunBulletTime(float duration, float timeScale, float fadeInDuration, float fadeOutDuration, float startTimeScale, float endTimeScale, bool playSound)
	{
		// The sound plays only when starting from idle; the effect is created once, reused, and
		// disposed in OnDestroy.
		if(playSound && !IsBulletTime())
		{
            if (_slomoEnterEffect == null)
            {
                _slomoEnterEffect = SoundManager.Instance.GetEffect("slow_mo_simple");
            }
            
            _slomoEnterEffect.Play();
		}

		_bulletTimeDuration = duration;
		_bulletTimeFadeInDuration = fadeInDuration;
		_bulletTimeFadeOutDuration = fadeOutDuration;
		// Calling again while running restarts the whole curve, fade-in included, from the given
		// start scale; the shorter overloads use the current scale.
		_bulletTimeLeft = _bulletTimeDuration + _bulletTimeFadeOutDuration + _bulletTimeFadeInDuration;
		_bulletTimeTimeScale = timeScale;
		_bulletTimeStartTimeScale = startTimeScale;
		_bulletTimeEndTimeScale = endTimeScale;
	}

	public void ModifyCurrentBulletTimeScale(float timeScale)
	{
		// Changes the hold level of a running bullet time; the fades use it on the next Update.
		_bulletTimeTimeScale = timeScale;
	}

	public void StopBulletTime()
	{
		if (IsBulletTime())
		{
			// Jumps the remaining time to the fade-out length, so the scale eases from the slow
			// value to the end scale over that span.
			_bulletTimeLeft = _bulletTimeFadeOutDuration;
		}
	}

	public void StopBulletTime(float endTimeScale)
	{
		_bulletTimeEndTimeScale = endTimeScale;

		StopBulletTime();
	}

	public void ThisIsMassEffect()	// metaphorically speaking
	{
	}

	void OnLevelWasLoaded(int level)
	{
		Util.DoRarely(this, "bullet_time_delay", bulletTimeDelay);
	}

	public void ThisIsSparta(float distanceToEvent)
	{
        float dr = Mathf.Pow(Mathf.Clamp01((distanceToEvent - 5f) / bulletTimeDelay), 0.75f);
		float et = minRangeForIdleEnemyForSlowMotion * (1f - dr) + 5f * dr;
	}

	/// <summary>
	/// Resets the static state and clears the cached physics step so it is read again, after
	/// putting back the unpaused step. Time.timeScale itself is left untouched.
	/// </summary>
	public static void Restart()
	{
		_updateScale = false;
		_timeScale = 1.0f;
		_pauseMask = 0;
		if (_physicsFixedTimestep >= 0)
			Time.fixedDeltaTime = _physicsFixedTimestep;
		_physicsFixedTimestep = -1;
		
		TimeControl.realTime = 0;
		TimeControl.gameTime = 0;
	}    
}
