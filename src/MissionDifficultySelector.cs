using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Difficulty choice of a training mission: children named after Mission.Difficulty. Easy is
/// always open; Normal and Hard open with the side tutorials of the medium and hard challenges. A
/// tap on an open button raises onDifficultySelected; SelectDifficulty only marks the choice.
/// </summary>
public class MissionDifficultySelector : MonoBehaviour
{
	public Action<Mission.Difficulty> onDifficultySelected;

	private Dictionary<Mission.Difficulty, MissionDifficultyButton> _buttons = new Dictionary<Mission.Difficulty, MissionDifficultyButton>();

	void Awake()
	{
		foreach (Mission.Difficulty difficulty in Enum.GetValues(typeof(Mission.Difficulty)))
		{
			var child = transform.Find(difficulty.ToString());
			if (child == null)
			{
				continue;
			}
			var button = child.GetComponent<MissionDifficultyButton>();
			var d = difficulty;
			button.onClick += () =>
			{
				if (!button.isDisabled && onDifficultySelected != null)
				{
					onDifficultySelected(d);
				}
			};
			_buttons.Add(d, button);
		}
		RefreshLocks();
	}

	void OnEnable()
	{
		RefreshLocks();
	}

	private void RefreshLocks()
	{
		var stats = Singleton.playerInfo.stats;
		foreach (var pair in _buttons)
		{
			bool open = pair.Key == Mission.Difficulty.Easy
				|| (pair.Key == Mission.Difficulty.Normal && stats.IsSideTutorialCompleted(Events.GameFeature.MediumChallengeMission))
				|| (pair.Key == Mission.Difficulty.Hard && stats.IsSideTutorialCompleted(Events.GameFeature.HardChallengeMission));
			pair.Value.isDisabled = !open;
		}
	}

	public MissionDifficultyButton GetMissionDifficultyButton(Mission.Difficulty difficulty)
	{
		return _buttons[difficulty];
	}

	public void SelectDifficulty(Mission.Difficulty difficulty)
	{
		RefreshLocks();
		foreach (var pair in _buttons)
		{
			pair.Value.selected = pair.Key == difficulty;
		}
	}
}
