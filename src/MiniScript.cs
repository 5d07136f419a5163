using System;
using UnityEngine;

// A small timed behaviour added to an object: onStart once, onFixedUpdate and onUpdate every
// step, onFinish when the time is up; then it removes itself. Game time.
public class MiniScript : MonoBehaviour
{
	public float duration { get; private set; }
	public float time { get; private set; }

	private Action<MiniScript> _onStart;
	private Action<MiniScript> _onFixedUpdate;
	private Action<MiniScript> _onUpdate;
	private Action<MiniScript> _onFinish;
	private bool _started;

	public MiniScript Charge(float duration, Action<MiniScript> onStart, Action<MiniScript> onFixedUpdate, Action<MiniScript> onUpdate, Action<MiniScript> onFinish)
	{
		this.duration = duration;
		time = 0;
		_onStart = onStart;
		_onFixedUpdate = onFixedUpdate;
		_onUpdate = onUpdate;
		_onFinish = onFinish;
		_started = false;
		return this;
	}

	protected virtual float DeltaTime()
	{
		return Time.deltaTime;
	}

	void FixedUpdate()
	{
		if (_started && _onFixedUpdate != null) _onFixedUpdate(this);
	}

	void Update()
	{
		if (!_started)
		{
			_started = true;
			if (_onStart != null) _onStart(this);
		}

		time += DeltaTime();
		if (_onUpdate != null) _onUpdate(this);

		if (time >= duration)
		{
			if (_onFinish != null) _onFinish(this);
			Destroy(this);
			enabled = false;
		}
	}
}
