using UnityEngine;

/// <summary>
/// Counts a duration down on the scaled game clock. A timer that was never run is not running.
/// </summary>
public class CountdownTimer
{
	private float _startTime;
	private float _duration;
	private bool _started;

	public CountdownTimer()
	{
	}

	public CountdownTimer(float duration)
	{
		Run(duration);
	}

	public void Run(float duration)
	{
		_startTime = Time.time;
		_duration = duration;
		_started = true;
	}

	public bool IsRunning()
	{
		return _started && Time.time - _startTime < _duration;
	}

	public float TimeLeft()
	{
		return IsRunning() ? _duration - (Time.time - _startTime) : 0f;
	}

	/// <summary>
	/// Part of the duration already gone, from 0 to 1; 1 once the time is up or if never run.
	/// </summary>
	public float Progress()
	{
		if (!_started || _duration <= 0f)
			return 1f;
		return Mathf.Clamp01((Time.time - _startTime) / _duration);
	}
}
