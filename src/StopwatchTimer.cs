/// <summary>
/// Measures the time since Start on the game clock (stops while paused) or on the real clock.
/// </summary>
public class StopwatchTimer
{
	public enum TimeType
	{
		GameTime,
		RealTime,
	}

	private TimeType _type;
	private float _startTime;

	public StopwatchTimer(TimeType type)
	{
		_type = type;
		_startTime = Now();
	}

	public void Start()
	{
		_startTime = Now();
	}

	public float time
	{
		get { return Now() - _startTime; }
	}

	private float Now()
	{
		return _type == TimeType.GameTime ? TimeControl.gameTime : TimeControl.realTime;
	}
}
