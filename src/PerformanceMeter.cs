using UnityEngine;

/// <summary>
/// Measures the frame rate of each mission, from its start to its end, and logs the average and
/// the slowest frame. Added while the Singleton is built: Init only subscribes.
/// </summary>
public class PerformanceMeter : MonoBehaviour
{
	private bool _measuring;
	private int _frames;
	private float _startTime;
	private float _slowestFrame;

	public void Init(Events events)
	{
		events.onMissionStarted += OnMissionStarted;
		events.onMissionFinished += OnMissionFinished;
	}

	void OnMissionStarted(MissionData mission)
	{
		_measuring = true;
		_frames = 0;
		_slowestFrame = 0f;
		_startTime = Time.realtimeSinceStartup;
	}

	void Update()
	{
		if (!_measuring)
			return;
		_frames++;
		_slowestFrame = Mathf.Max(_slowestFrame, Time.unscaledDeltaTime);
	}

	void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
	{
		if (!_measuring)
			return;
		_measuring = false;
		float duration = Time.realtimeSinceStartup - _startTime;
		float averageFps = duration > 0f ? _frames / duration : 0f;
		Debug.Log(string.Format("Performance of mission '{0}': {1:0.0} fps on average, slowest frame {2:0.000} s",
			mission != null ? mission.id : string.Empty, averageFps, _slowestFrame));
	}
}
