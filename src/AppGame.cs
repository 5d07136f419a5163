/*
 * Tracks the mission being played and moves the app between the Home scene and mission scenes.
 * TryGoToGameLevel decides whether a mission may start (DLC lock, energy, a start-of-mission CVA),
 * spends the energy and then opens an event screen, a story screen or GoToGameLevel. GoToGameLevel
 * resets the per-mission flags, records the mission through SetCurrentMission and loads one of its
 * scenes. Init must subscribe OnMissionFinished, which grants the reward for the recorded mission.
 */
using System;

public class AppGame : MonoBehaviourExt
{
    public MissionData lastMission { get; private set; }
    public Mission.Difficulty lastDifficulty { get; private set; }
    public MissionReward lastMissionReward { get; private set; }
    public bool playerWasInGame;
    public bool missionFailPopupWasShown;
    public bool missionEndCVAChecked;
    public bool missionStartCVAShown;
    public bool playHavenMissionEnd;
    public Mission.ExitReason lastMissionResult { get; private set; }
    public DateTime lastMissionStartTime { get; private set; }
    public bool isGameScene { get; set; }
    public int countMissionsPLayed { get; private set; }

    /// <summary>
    /// Set when a start is accepted and cleared only inside the deferred action, so repeated taps
    /// during the energy animation are ignored.
    /// </summary>
    private bool _runningGameLevel;

    private void Awake()
    {
        LogTo("AppGame.AppGame");

        isGameScene = false;
        lastDifficulty = Mission.Difficulty.Normal;
        countMissionsPLayed = 0;
    }

    public void Init(Events events)
    {
        events.onMissionFinished += OnMissionFinished;
    }

    public void TryGoToGameLevel(MissionData mission, Mission.Difficulty difficulty)
    {
        if (_runningGameLevel)
        {
            return;
        }

        if (mission.IsLockedByDLC())
        {
            Singleton.nui.OpenDLCDownloadScreen(mission);
        }
        else if (Singleton.playerInfo.stats.energy < mission.energy)
        {
            NotEnoughEnergyPopup.Open();
        }
        else if (!missionStartCVAShown && Singleton.cva.TryShowCVA(CVAPlacementData.Trigger.MissionStart, mission))
        {
            missionStartCVAShown = true;
        }
        else
        {
            // Touch is disabled here and re-enabled only when the action runs.
            _runningGameLevel = true;

            Singleton.nui.uiCamera.useTouch = false;
            // Energy is spent and saved before any screen opens, so event and story missions also
            // cost energy.
            Singleton.playerInfo.stats.energy -= mission.energy;
            Singleton.playerInfo.Save();

            var action = new System.Action(() =>
                {
                    if (mission.IsEvent())
                    {
                        Singleton.nui.OpenEventScreen(mission, true);
                    }
                    else if (mission.IsStory())
                    {
                        Singleton.nui.OpenStoryScreen(mission, true);
                    }
                    else
                    {
                        Singleton.game.GoToGameLevel(mission, true, difficulty);
                    }

                    _runningGameLevel = false;
                    Singleton.nui.uiCamera.useTouch = true;
                }
            );

            // With a Home overlay open, the action runs after its energy animation; otherwise it
            // runs at once.
            var homeOverlay = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
            if (homeOverlay != null)
            {
                homeOverlay.PlayEnergySpend(action);
            }
            else
            {
                action();
            }
        }
    }

    public void GoToGameLevel(MissionData mission)
    {
        GoToGameLevel(mission, true, Mission.Difficulty.Normal);
    }


    public void GoToGameLevel(MissionData mission, bool withFade, Mission.Difficulty difficulty)
    {
        isGameScene = true;
        playerWasInGame = true;
        // These per-mission flags are reset so the next mission start and end can show their
        // popups again.
        playHavenMissionEnd = true;
        missionFailPopupWasShown = false;
        missionEndCVAChecked = false;
        missionStartCVAShown = false;

        SetCurrentMission(mission, difficulty);
        countMissionsPLayed++;
        // mission.scene is parsed as a list and one entry is picked at random; the loader also
        // runs the shader warm-up.
        Singleton.loader.LoadLevel(Util.RandomFrom(Util.HumanListToList(mission.scene)), new[] { new System.Action(() => { ShaderWarmUp.DoTheJob(true, true); }) }, withFade);
    }

    public void GoToHome()
    {
        GoToHome(true);
    }

    public void GoToHome(bool withFade)
    {
        isGameScene = false;
        Singleton.playerInfo.Save();
        Singleton.loader.LoadLevel("Home", new[] { new System.Action(() => { ShaderWarmUp.DoTheJob(true, true); }) }, withFade);
    }

    public void SetCurrentMission(MissionData mission, Mission.Difficulty difficulty)
    {
        lastMission = mission;
        lastDifficulty = difficulty;
        lastMissionReward = null;

        // DateTime.MinValue marks the start time as unknown when server time is unavailable.
        lastMissionStartTime = Util.IsServerTimeAvailable() ? Util.ReliableUtcNow : DateTime.MinValue;
    }

    public void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        if (Mission.IsSuccess(reason) || Mission.IsFailure(reason))
        {
            // The reward uses the mission and difficulty stored by SetCurrentMission, not this
            // method's parameters.
            lastMissionReward = new MissionReward(reason, lastMission, lastDifficulty);
            lastMissionReward.GiveRewards();
        }
        else
        {
            // Exit reasons that are neither success nor failure give no reward.
            lastMissionReward = null;
        }

        lastMissionResult = reason;
        
        if (Mission.IsSuccess(reason)) lastMission.Complete();
    }
}
