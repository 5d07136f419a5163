using System;
using UnityEngine;

/// <summary>
/// Measures frames per second over real-time intervals and keeps the lowest and highest values
/// since the last Reset. debugInfo adds lines (from any number of sources) to the text.
/// </summary>
public class FpsCounter : MonoBehaviour
{
	public float updateInterval = 0.5f;
	/// <summary>Where the text sits on screen, from the top left.</summary>
	public float debugInfoOffsetX;
	public float debugInfoOffsetY;
	public Func<string> debugInfo;

	private float fps;
	private float _minFps;
	private float _maxFps;
	private int _frames;
	private float _intervalStart;

	void Awake()
	{
		Reset();
	}

	public void Reset()
	{
		fps = 0f;
		_minFps = float.MaxValue;
		_maxFps = 0f;
		_frames = 0;
		_intervalStart = Time.realtimeSinceStartup;
	}

	void Update()
	{
		_frames++;
		float elapsed = Time.realtimeSinceStartup - _intervalStart;
		if (elapsed >= updateInterval && elapsed > 0f)
		{
			fps = _frames / elapsed;
			_minFps = Mathf.Min(_minFps, fps);
			_maxFps = Mathf.Max(_maxFps, fps);
			_frames = 0;
			_intervalStart = Time.realtimeSinceStartup;
		}
	}

	/// <summary>
	/// "fps: 60.0 (min 55.2, max 61.0)", and with withDebugInfo one line per debugInfo source.
	/// </summary>
	public string GetText(bool withDebugInfo)
	{
		string text = _maxFps > 0f
			? string.Format("fps: {0:0.0} (min {1:0.0}, max {2:0.0})", fps, _minFps, _maxFps)
			: "fps: -";
		if (withDebugInfo && debugInfo != null)
		{
			foreach (Func<string> info in debugInfo.GetInvocationList())
			{
				text += "\n" + info();
			}
		}
		return text;
	}
}
