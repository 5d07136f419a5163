using UnityEngine;

// The floating text over a character: reports (what it says), quick reports and a status text
// with a status flag, each shown for a while.
public class CharacterStatus : MonoBehaviour
{
	public enum Status
	{
		None,
		IsBoss
	}

	public float reportDuration = 3;
	public float quickReportDuration = 1;

	private string _text;
	private float _textUntil;
	private string _statusText;
	private float _statusTextUntil;
	private Status _status;
	private float _statusUntil;

	public void Report(string text)
	{
		_text = text;
		_textUntil = Time.time + reportDuration;
	}

	public void ReportQuick(string text)
	{
		_text = text;
		_textUntil = Time.time + quickReportDuration;
	}

	public void SetStatus(Status status, float duration)
	{
		_status = status;
		_statusUntil = Time.time + duration;
	}

	public void SetStatusText(string text, float duration)
	{
		_statusText = text;
		_statusTextUntil = Time.time + duration;
	}
}
