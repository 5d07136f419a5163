using UnityEngine;

/// <summary>
/// One difficulty of a training mission in MissionDifficultySelector; its "Selection" child shows
/// while it is the chosen one.
/// </summary>
public class MissionDifficultyButton : UIBaseButton
{
	private GameObject _selection;

	public bool selected
	{
		set { selection.SetActive(value); }
	}

	// Looked up on first use, so the button keeps its base class's own Awake.
	private GameObject selection
	{
		get
		{
			if (_selection == null)
			{
				_selection = Util.FindChild(this, "Selection");
			}
			return _selection;
		}
	}
}
