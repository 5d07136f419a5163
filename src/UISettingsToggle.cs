using UnityEngine;

/// <summary>
/// An on/off switch flipped by a tap; the check mark shows the state.
/// </summary>
public class UISettingsToggle : MonoBehaviour
{
	public GameObject checkMark;

	private bool _toggle;

	public bool toggle
	{
		get { return _toggle; }
		set
		{
			_toggle = value;
			checkMark.SetActive(value);
		}
	}

	void OnClick()
	{
		toggle = !toggle;
	}
}
