using UnityEngine;

// A state of a StateMachine: how long it lasts (0 = until it is changed or done) and when it began.
public class State
{
	public float duration;
	public float startTime;
	public bool interrupted;

	public float time
	{
		get { return Time.time - startTime; }
	}

	public float progress
	{
		get { return duration > 0 ? time / duration : 0; }
	}
}
