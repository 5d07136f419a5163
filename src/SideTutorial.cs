/*
 * Init subscribes the feature event handler, and each feature then gets its popup at most once per
 * profile, as recorded in the player's stats. The handler returns early while the main tutorial
 * runs, so a feature appearing then is not marked and can still show its hint later. Title and
 * Text map the feature to strings that Strings.GetString localizes.
 */
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// One-time hints: the first time a game feature appears, a tutorial popup explains it and the
/// feature is marked as seen in the player's stats. Nothing is shown while the main tutorial runs.
/// </summary>
public class SideTutorial : MonoBehaviour
{
	public void Init()
	{
		Singleton.events.onGameFeatureAppeared += OnGameFeatureAppeared;
	}

	void OnGameFeatureAppeared(Events.GameFeature feature)
	{
		var stats = Singleton.playerInfo.stats;
		if (Tutorial.IsRunning() || stats.IsSideTutorialCompleted(feature))
			return;

		// The feature is marked as seen before the popup opens, so the mark does not depend on how
		// the popup is closed.
		stats.CompleteSideTutorial(feature);
		TutorialInfoPopup.Open().Init(Strings.GetString(Title(feature)), Strings.GetString(Text(feature)),
			Strings.GetString("OK"), Tutorial.Speakers.Kim, null);
	}

	private static string Title(Events.GameFeature feature)
	{
		switch (feature)
		{
			case Events.GameFeature.DailyMission: return "Daily missions";
			// The three challenge levels share one title, while Text gives each level its own
			// message.
			case Events.GameFeature.EasyChallengeMission:
			case Events.GameFeature.MediumChallengeMission:
			case Events.GameFeature.HardChallengeMission: return "Challenge missions";
			case Events.GameFeature.HostageMission: return "Hostage missions";
			case Events.GameFeature.OnslaughtMission: return "Onslaught missions";
			case Events.GameFeature.SurvivalMission: return "Survival missions";
			// Any feature not listed above, in Title and in Text alike, falls back to the
			// breakthrough hint.
			default: return "Breakthrough";
		}
	}

	private static string Text(Events.GameFeature feature)
	{
		switch (feature)
		{
			case Events.GameFeature.DailyMission: return "New daily missions are available every day.";
			case Events.GameFeature.EasyChallengeMission: return "Easy challenge missions are now open.";
			case Events.GameFeature.MediumChallengeMission: return "Medium challenge missions are now open.";
			case Events.GameFeature.HardChallengeMission: return "Hard challenge missions are now open.";
			case Events.GameFeature.HostageMission: return "Rescue the hostages without letting them die.";
			case Events.GameFeature.OnslaughtMission: return "Hold out against wave after wave of enemies.";
			case Events.GameFeature.SurvivalMission: return "Survive until the time runs out.";
			default: return "A breakthrough upgrade may fail. Spend RP to raise its chance of success.";
		}
	}
}
