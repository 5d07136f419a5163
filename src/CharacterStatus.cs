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

	private string _text = string.Empty;
	private float _textUntil;
	private string _statusText = string.Empty;
	private float _statusTextUntil;
	private Status _status;
	private float _statusUntil;

	// what is shown now: the latest report, else the status text
	public string text
	{
		get
		{
			if (Time.time < _textUntil) return _text;
			if (Time.time < _statusTextUntil) return _statusText;
			return string.Empty;
		}
	}

	public Status status
	{
		get { return Time.time < _statusUntil ? _status : Status.None; }
	}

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
