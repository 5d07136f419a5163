using System;
using UnityEngine;

/// <summary>
/// Base of the UI tweens. Play waits delayBeforeStart (isPlaying is already true), then calls OnPlay
/// and OnUpdate with the eased progress each frame; the last frame delivers exactly 1. The run
/// counts real time, so tweens go on while the game is paused under a popup.
/// </summary>
public abstract class UIAnimation : MonoBehaviour
{
	public string id;
	public float delayBeforeStart;
	public float duration = 0.5f;
	public Interpolators.EasingType easingType = Interpolators.EasingType.Linear;
	public bool destroyOnFinish = true;
	/// <summary>
	/// Set on a view for pulses: the run goes back and forth until stopped, and never finishes.
	/// </summary>
	public bool loop;

	public Action onFinish;

	public bool isPlaying { get; private set; }

	private bool _started;
	private bool _backwards;
	private float _time;
	private float _lastRealTime;
	private bool _restarting;

	public UIAnimation Setup(float delay, float duration, Interpolators.EasingType easingType = Interpolators.EasingType.Linear)
	{
		delayBeforeStart = delay;
		this.duration = duration;
		this.easingType = easingType;
		return this;
	}

	/// <summary>
	/// Restarts from the beginning if already playing.
	/// </summary>
	public void Play()
	{
		_restarting = true;
		Stop();
		_restarting = false;
		isPlaying = true;
		_started = false;
		_backwards = false;
		_time = 0f;
		_lastRealTime = Time.realtimeSinceStartup;
	}

	/// <summary>
	/// Like Play, but the starting value is shown at once instead of after the delay.
	/// </summary>
	public void ForcePlay()
	{
		Play();
		Begin();
		OnUpdate(Ease(0f));
	}

	/// <summary>
	/// Jumps to the final value (a loop to its starting value) and ends the run without calling
	/// onFinish. Does nothing when not playing. A run whose end falls in this frame (stopped by a
	/// sibling that ended in the same frame) finishes as in its own Update, with onFinish.
	/// </summary>
	public void Stop()
	{
		if (!isPlaying)
			return;
		if (!loop && _time + Time.realtimeSinceStartup - _lastRealTime >= delayBeforeStart + duration)
		{
			Update();
			return;
		}

		Begin();
		OnUpdate(loop ? Ease(0f) : 1f);
		End();
	}

	protected virtual void OnPlay()
	{
	}

	protected virtual void OnStop()
	{
	}

	protected abstract void OnUpdate(float factor);

	private void Begin()
	{
		if (!_started)
		{
			_started = true;
			OnPlay();
		}
	}

	private void End()
	{
		isPlaying = false;
		_started = false;
		OnStop();
	}

	protected void Update()
	{
		if (!isPlaying)
			return;

		float now = Time.realtimeSinceStartup;
		_time += now - _lastRealTime;
		_lastRealTime = now;

		if (_time < delayBeforeStart)
			return;

		Begin();

		// duration is read after OnPlay, which may change it.
		float t = duration > 0f ? Mathf.Clamp01((_time - delayBeforeStart) / duration) : 1f;
		if (loop && t >= 1f)
		{
			_time -= duration;
			_backwards = !_backwards;
			t = Mathf.Clamp01((_time - delayBeforeStart) / duration);
		}
		if (t < 1f || loop)
		{
			OnUpdate(Ease(_backwards ? 1f - t : t));
			return;
		}

		OnUpdate(1f);
		End();

		if (onFinish != null)
			onFinish();

		// onFinish may have restarted this animation, or Play is restarting it.
		if (destroyOnFinish && !isPlaying && !_restarting)
			Destroy(this);
	}

	private float Ease(float t)
	{
		switch (easingType)
		{
			case Interpolators.EasingType.BackIn:
				return t * t * (2.70158f * t - 1.70158f);
			case Interpolators.EasingType.ExponentialIn:
				return t <= 0f ? 0f : Mathf.Pow(2f, 10f * (t - 1f));
			case Interpolators.EasingType.ExponentialOut:
				return t >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * t);
			case Interpolators.EasingType.QuinticOut:
				return 1f + Mathf.Pow(t - 1f, 5f);
			case Interpolators.EasingType.SinusoidalOut:
				return Mathf.Sin(t * Mathf.PI * 0.5f);
			default:
				return t;
		}
	}
}
