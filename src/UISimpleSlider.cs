using System;
using UnityEngine;
using Zenmetor.SoundManager;

/// <summary>
/// A 0..1 slider dragged along its bar. Setting progressValue (by code or by dragging) raises
/// onValueChanged; the bar follows smoothly, and after a drag the end-of-smoothing sound plays
/// once the bar has caught up.
/// </summary>
public class UISimpleSlider : MonoBehaviour
{
	public UISprite bar;

	public Action<float> onValueChanged;

	private float _value;
	private float _shownValue;
	private float _barMaxWidth;
	private float _lastRealTime;
	private bool _dragged;
	private string _endSmoothedSoundName = string.Empty;

	public float progressValue
	{
		get { return _value; }
		set
		{
			_value = Mathf.Clamp01(value);
			if (onValueChanged != null)
				onValueChanged(_value);
		}
	}

	void Awake()
	{
		_barMaxWidth = UIUtil.GetWidth(bar);
		_lastRealTime = Time.realtimeSinceStartup;
		ShowValue(0f);
	}

	public void SetColor(Color color)
	{
		bar.color = color;
	}

	public void SetEndSmoothedSoundName(string soundName)
	{
		_endSmoothedSoundName = soundName;
	}

	void OnDrag(Vector2 delta)
	{
		_dragged = true;
		progressValue += delta.x * UIUtil.PixelsToLocal() / _barMaxWidth;
	}

	void Update()
	{
		// Real time, so the slider also moves in the pause popup of a mission.
		float now = Time.realtimeSinceStartup;
		float deltaTime = now - _lastRealTime;
		_lastRealTime = now;

		if (_shownValue == _value)
			return;

		float shown = Mathf.Lerp(_shownValue, _value, Mathf.Clamp01(deltaTime * 10f));
		if (Mathf.Abs(shown - _value) < 0.001f)
		{
			shown = _value;
			if (_dragged && !string.IsNullOrEmpty(_endSmoothedSoundName))
			{
				using (ISoundEffect effect = SoundManager.Instance.GetEffect(_endSmoothedSoundName))
				{
					if (effect != null)
						effect.Play();
				}
			}
			_dragged = false;
		}
		ShowValue(shown);
	}

	private void ShowValue(float value)
	{
		_shownValue = value;
		UIUtil.SetWidth(bar, _barMaxWidth * value);
	}
}
