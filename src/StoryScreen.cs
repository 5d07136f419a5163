using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Briefing of a storyline mission, opened after the energy is spent: the mission's name and
/// description, and the boss card when the mission has a story boss. Start loads the mission;
/// after a mission the button goes back to the missions screen.
/// </summary>
public class StoryScreen : BaseHomeScreen
{
	public static StoryScreen Open()
	{
		return NUIWindow.Open<StoryScreen>();
	}

	protected override bool IsWithHomeOverlay() { return false; }

	private UILabel _captionLabel;
	private UILabel _textLabel;
	private UIMainButton _startButton;
	private Transform _bossAnchor;
	private StoryBossPlate _bossPlate;
	private MissionData _mission;
	private bool _beforeMission;

	void Awake()
	{
		GetComponent(ref _captionLabel, "Center/Caption");
		GetComponent(ref _textLabel, "Center/TextLabel");
		GetComponent(ref _startButton, "Center/StartButton");
		GetComponent(ref _bossAnchor, "Center/Boss");

		_startButton.SetStyle(UIMainButton.Style.Positive);
		_startButton.onClick = OnStart;
	}

	public void Init(MissionData mission, bool beforeMission)
	{
		_mission = mission;
		_beforeMission = beforeMission;

		_captionLabel.text = Strings.GetStringFormat("TIER {0}: {1}", mission.tier, Strings.GetString(mission.name));
		_textLabel.text = Strings.GetString(mission.description);
		_startButton.SetText(beforeMission ? Strings.GetString("START") : Strings.GetString("CONTINUE"));
		_startButton.PlayAppearAnimation(0.2f);

		if (!string.IsNullOrEmpty(mission.storyBoss))
		{
			_bossPlate = StoryBossPlate.Create();
			Util.SetParentAndReset(_bossPlate.cachedTransform, _bossAnchor);
			_bossPlate.Init(Singleton.data.bosses[mission.storyBoss], !beforeMission && !Mission.IsFailure(Singleton.game.lastMissionResult));
		}
	}

	protected override void OnDeactivate()
	{
		if (_bossPlate != null)
		{
			_bossPlate.Remove();
			_bossPlate = null;
		}
		base.OnDeactivate();
	}

	private void OnStart()
	{
		if (_beforeMission)
		{
			Singleton.game.GoToGameLevel(_mission);
		}
		else
		{
			Singleton.nui.OpenMissionsScreen();
		}
	}
}
