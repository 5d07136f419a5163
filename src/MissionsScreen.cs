using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public sealed class MissionsScreen : BaseHomeScreen {
    static int _currentTier = -1;
    static Dictionary<int, string> _lastSelectedMissionClass = new Dictionary<int, string>();
    static Dictionary<int, Mission.Difficulty> _lastSelectedDifficulty = new Dictionary<int, Mission.Difficulty>();
    List<NUIElement> _mapElements = new List<NUIElement>();
    Dictionary<string, MapIcon> _mapIcons = new Dictionary<string, MapIcon>();
    Transform _infoPanel;
    UILabel _missionInfoLabel;
    UILabel _missionTitleLabel;
    UILabel _rewardsLabel;
    UILabel _energyLabel;
    UITexture _rewardsIcon;
    MissionRecommendations _recommendations;
    UILabel _missionLockedLabel;
    MissionStartButton _startButton;
    Transform _tierSwitcher;
    UIDotsIndicator _tierDots;
    UILabel _tierLabel;
    UIBaseButton _tierNextButton;
    UIAnimationAlpha _tierNextButtonAnimation;
    UIBaseButton _tierPrevButton;
    Transform _lockedTier;
    UILabel _lockedTierLabel;
    StoryBossPlate _lockedTierBossPlate;
    MapIcon _infoMapIcon;
    GameObject _currentTierContainer;
    MissionDifficultySelector _difficultySelector;
    Dictionary<int, Dictionary<string, List<MissionData>>> _pool;
    string _selectedMissionClass;
    MissionData _selectedMission;
    Mission.Difficulty _selectedDifficulty;
    MapIcon _selectedMapIcon;
    bool _serverTimeWasAvailableLastFrame;

    static int _countMissionsCompleted = 0;
    static bool countInit = false;

    public static MissionsScreen Open()
    {
        return NUIWindow.Open<MissionsScreen>();
    }

    public override bool IsBlockingInput()
    {
        return false;
    }

    MapIcon selectedMapIcon {
        get {
            return _selectedMapIcon;
        }

        set {
            if (_selectedMapIcon != value) {
                if (_selectedMapIcon != null) {
                    _selectedMapIcon.selected = false;
                }
                _selectedMapIcon = value;
                if (_selectedMapIcon != null) {
                    _selectedMapIcon.selected = true;
                }
            }
        }
    }

    void Awake() 
	{
        GetComponent(ref _infoPanel, "Right/InfoPanel");
        Util.GetComponent(_infoPanel, ref _rewardsLabel, "Rewards/Label");
        Util.GetComponent(_infoPanel, ref _rewardsIcon, "Rewards/Icon");
        Util.GetComponent(_infoPanel, ref _missionInfoLabel, "MissionInfoLabel");
        Util.GetComponent(_infoPanel, ref _missionTitleLabel, "MissionTitleLabel");
        Util.GetComponent(_infoPanel, ref _recommendations, "Recommendations");
        Util.GetComponent(_infoPanel, ref _energyLabel, "EnergyLabel");
        Util.GetComponent(_infoPanel, ref _missionLockedLabel, "MissionLockedLabel");
        Util.GetComponent(_infoPanel, ref _startButton, "StartButton");
        Util.GetComponent(_infoPanel, ref _difficultySelector, "MissionDifficultySelector");
        Util.GetComponent(_infoPanel, ref _infoMapIcon, "MapIcon");

        GetComponent(ref _tierSwitcher, "Center/Tier");
        Util.GetComponent(_tierSwitcher, ref _tierDots, "Dots");
        Util.GetComponent(_tierSwitcher, ref _tierLabel, "Label");
        Util.GetComponent(_tierSwitcher, ref _tierNextButton, "NextButton");
        Util.GetComponent(_tierSwitcher, ref _tierPrevButton, "PrevButton");

        GetComponent(ref _lockedTier, "Center/LockedTier");
        Util.GetComponent(_lockedTier, ref _lockedTierLabel, "Label");
        _lockedTierLabel.text = Zenmetor.Localization.Strings.GetString("Complete more storyline missions to unlock this tier.");
        _lockedTierBossPlate = StoryBossPlate.Create();
        Util.SetParentAndReset(_lockedTierBossPlate.cachedTransform, _lockedTier);

        _tierNextButtonAnimation = _tierNextButton.GetComponentInChildren<UIAnimationAlpha>();

        _difficultySelector.onDifficultySelected += d => SelectMission(_selectedMission, d);
        _tierNextButton.onClick += () => OnChangeTier(1);
        _tierPrevButton.onClick += () => OnChangeTier(-1);
        _energyLabel.color = Singleton.nui.colors.energyColor;
        areTutorialBlindBoxesOpened = true;

        if (!countInit) {
            _countMissionsCompleted = 
                Singleton.playerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.EasyChallengeMission) 
                ? 0 
                : GetTotalMissionsCompleted();
            countInit = true;
        }
    }

    protected override bool ArePRButtonsVisible()
    {
        return false;
    }

    void Start()
    {
    }

    void OnChangeTier(int change)
    {
        if (_tierNextButton.isDisabled || _tierPrevButton.isDisabled)
        {
            return;
        }
        if (Tutorial.IsRunning())
        {
            return;
        }
        SetTier(_currentTier + change, false);
        SetTierBlink();
    }

    void SetTierBlink()
    {
        if (_tierNextButtonAnimation != null)
        {
            int missionCompleted;
            int missionCount;
            float progress = Singleton.playerInfo.missions.ProgressOf("story", _currentTier, out missionCompleted, out missionCount);
            if (progress >= 1f)
            {
                _tierNextButtonAnimation.Play();
            }
            else {
                _tierNextButtonAnimation.Stop();
            }
        }
    }

    void Update() 
	{
	    bool serverMidnightChange = Util.DoRarely(this, "check_daily_timeout", 1f) && Singleton.playerInfo.missions.DailyTimer() == 0;
	    bool serverTimeHasChanged = _serverTimeWasAvailableLastFrame != Util.IsServerTimeAvailable();
        _serverTimeWasAvailableLastFrame = Util.IsServerTimeAvailable();
        if (serverMidnightChange || serverTimeHasChanged)
        {
            Refresh();
        }
	}

    void SetTier(int tier, bool force)
    {
        tier = Mathf.Clamp(tier, Singleton.data.tierMin, Singleton.data.tierMax);

        if (_currentTier == tier && !force)
        {
	        return;
        }

        _currentTier = tier;

        _tierDots.dotsCount = Singleton.data.tierMax - Singleton.data.tierMin + 1;
        _tierDots.currentDot = tier - 1;
        _tierLabel.text = Zenmetor.Localization.Strings.GetStringFormat("TIER {0}", tier);
        _tierPrevButton.gameObject.SetActive(tier > 1);
        _tierNextButton.gameObject.SetActive(tier < Singleton.data.tierMax);

        Home.instance.mapView.SwitchTier(tier, ref _currentTierContainer);
        Populate(tier);

        string lastSelected;
        _lastSelectedMissionClass.TryGetValue(tier, out lastSelected);

        if (lastSelected != null && _pool[tier].ContainsKey(lastSelected))
        {
            SelectMissionClass(lastSelected);
        }
        else {
            SelectMissionClass(!_pool[tier].Any() ? null : _pool[tier].ContainsKey("story") ? "story" : _pool[tier].First().Key);
        }
    }

    void OnStartButtonClick() 
	{
	    if (_startButton.IsPlaying())
	    {
	        return;
	    }

	    if (_recommendations.difficultyPower == MissionRecommendations.Difficulty.Hard ||
	        _recommendations.difficultyPower == MissionRecommendations.Difficulty.Extreme ||
	        _recommendations.difficultyPower == MissionRecommendations.Difficulty.Restricted ||
	        _recommendations.difficultySuit == MissionRecommendations.Difficulty.Hard ||
	        _recommendations.difficultySuit == MissionRecommendations.Difficulty.Extreme ||
	        _recommendations.difficultySuit == MissionRecommendations.Difficulty.Restricted ||
            _recommendations.difficultyWeapon == MissionRecommendations.Difficulty.Restricted)
            {
                var window = MissionRestrictionPopup.Open();
                window.Init(_selectedMission, _selectedDifficulty, _recommendations);
            }
            else
            {
                var mission = _selectedMission;
                if (mission.scene != string.Empty)
                {
                    Singleton.game.TryGoToGameLevel(mission, _selectedDifficulty);
            }
        }
    }
	
	protected override void OnActivate()
	{
        base.OnActivate();

        SetBackButtonAction(Singleton.nui.OpenHomeScreen);

        Home.instance.mapView.mapCamera.onChangeTier += OnChangeTier;
        Home.instance.SwitchView(Home.Views.Map);

        if (_currentTier == -1)
        {
            _currentTier = Singleton.playerInfo.missions.storyTier;
        }

        Refresh();
        SetTierBlink();
    }

    protected override void OnDeactivate()
    {
        Home.instance.mapView.mapCamera.onChangeTier -= OnChangeTier;
        ClearAll();
        base.OnDeactivate();
    }

    public void SelectMissionClass(string missionClass)
    {
        if (missionClass != null && !_pool[_currentTier].ContainsKey(missionClass))
            return; 
        
        _lastSelectedMissionClass[_currentTier] = missionClass;

        _infoMapIcon.Init(missionClass, _currentTier);
        _selectedMissionClass = missionClass;
        Mission.Difficulty difficulty = Mission.Difficulty.Easy;
        _lastSelectedDifficulty.TryGetValue(_currentTier, out difficulty);
        difficulty = _difficultySelector.GetMissionDifficultyButton(difficulty).isDisabled ? Mission.Difficulty.Easy : difficulty;
        SelectMission(missionClass != null ? _pool[_currentTier][_selectedMissionClass].Last() : null, difficulty);

        selectedMapIcon = missionClass != null && _mapIcons.ContainsKey(missionClass) ? _mapIcons[missionClass] : null;
    }

    public Vector4 GetMapIconWindowForClass(string missionClass)
    {
        var icon = missionClass != null && _mapIcons.ContainsKey(missionClass) ? _mapIcons[missionClass].selectionTransfrom : null;

        Vector4 window = new Vector4(0, 0, 0, 0);

        if (icon != null)
        {
            Camera camera = Home.instance.mapView.mapCamera.camera;
            Vector3 p = camera.WorldToViewportPoint(icon.position);
            window.x = p.x - 400f / (2f * UIUtil.ScreenWidth());
            window.y = p.y - 200f / (2f * UIUtil.ScreenHeight());
            window.z = window.x + 400f / UIUtil.ScreenWidth();
            window.w = window.y + 200f / UIUtil.ScreenHeight();
        }

        return window;
    }

    public void SelectMission(string missionId)
    {
        SelectMission(Data.Mission(missionId), Mission.Difficulty.Normal);
    }


    public void SelectMission(MissionData mission, Mission.Difficulty difficulty)
    {
        _selectedMission = mission;
        _infoMapIcon.gameObject.SetActive(mission != null);
        var missionInfo = string.Empty;
        var missionRewards = string.Empty;

	    if (mission != null)
	    {
            missionInfo += Zenmetor.Localization.Strings.GetString(mission.description);
            MissionReward reward = new MissionReward(Mission.ExitReason.Success, mission, difficulty);

	        if (reward.rp > 0)
	            missionRewards += UIUtil.FormatRpCurrencyString(reward.rp, true);
	        if (reward.sc > 0)
	            missionRewards += (missionRewards.Length > 0 ? "\n" : string.Empty) + UIUtil.FormatScCurrencyString(reward.sc, true);
            if (reward.hc > 0)
                missionRewards += (missionRewards.Length > 0 ? "\n" : string.Empty) + UIUtil.FormatHcCurrencyString(reward.hc, true);
	        if (reward.item != null)
	        {
	            UIUtil.SetTextureAndResize(_rewardsIcon, reward.item.imageTexture, 0.33f);
	            UIUtil.SetCrop(_rewardsIcon, 1f, reward.item is CostumeShopItem ? 0.7f : 1f);
	            UIUtil.SetGlowOutline(_rewardsIcon, true, Util.ColorFromBytes((byte)101, (byte)179, (byte)255, (byte)255), 3.5f);
	        }
	    
	        _rewardsIcon.gameObject.SetActive(reward.item != null);
	    }

	    _missionTitleLabel.text = string.IsNullOrEmpty(_selectedMissionClass) ? string.Empty : Zenmetor.Localization.Strings.GetString(MissionData.GetPureMissionClass(_selectedMissionClass));

	    _missionInfoLabel.text = missionInfo;
	    _rewardsLabel.text = missionRewards;
	    _rewardsLabel.cachedTransform.parent.gameObject.SetActive(mission != null);

        _energyLabel.text = mission != null 
            ? string.Format("{0}-{1:0}", UIUtil.EnSymbol, mission.energy)
            : string.Empty;

	    _difficultySelector.gameObject.SetActive(mission != null && mission.IsTraining());
	    _difficultySelector.SelectDifficulty(difficulty);
	    if (mission != null)
	    {
	        _selectedDifficulty = difficulty;
            _lastSelectedDifficulty[_currentTier] = _selectedDifficulty;
        }

        _recommendations.gameObject.SetActive(mission != null && !mission.IsDaily());
        if (mission != null)
        {
            _recommendations.Init(mission, difficulty);
        }

        _startButton.gameObject.SetActive(mission != null);
        _missionLockedLabel.text = null;
        if (_recommendations.isLockedByWeapon)
        {
            _recommendations.gameObject.SetActive(false);

            if (mission != null)
            {
                string weaponType = Zenmetor.Localization.Strings.GetString(mission.needWeaponType);

                if (weaponType == "Machinegun")
                {
                    weaponType = Zenmetor.Localization.Strings.GetString("Minigun");
                }

                _missionLockedLabel.text = mission.IsStory()
                    ? Zenmetor.Localization.Strings.GetStringFormat("TIER {0} WEAPON REQUIRED", mission.tier)
                    : Zenmetor.Localization.Strings.GetStringFormat("{0} REQUIRED", weaponType);

                if (mission.IsStory())
                {
                    _missionLockedLabel.text = Zenmetor.Localization.Strings.GetStringFormat("TIER {0} WEAPON REQUIRED", mission.tier);
                }
                else if (!string.IsNullOrEmpty(mission.needWeaponType))
                {
                    WeaponData.Type weaponTypeEnum = (WeaponData.Type)System.Enum.Parse(typeof (WeaponData.Type), mission.needWeaponType);
                    _missionLockedLabel.text = Zenmetor.Localization.Strings.GetStringFormat("{0} REQUIRED", weaponTypeEnum.ToLocalizedName(false));
                }
                else if (mission.needWeaponsList.Count > 0)
                {
                    var glue = " " + Zenmetor.Localization.Strings.GetString("or") + " ";
                    _missionLockedLabel.text = Zenmetor.Localization.Strings.GetStringFormat("{0} REQUIRED", string.Join(glue, mission.needWeaponsNamesList.ToArray()));
                }
                else
                {
#if !PUBLIC_BUILD
                    Debug.LogError("Incorrectly configured mission. Nothing to compare for required weapon.");
#endif
                }
            }

            _startButton.arrowEnabled = false;
            _startButton.SetSize(_startButton.width, 100f);
            _recommendations.SetupWeaponRecommendationResolver(_startButton);
        }
        else if (_recommendations.isLockedBySuit)
        {
            if (mission != null)
            {
                _missionLockedLabel.text = Zenmetor.Localization.Strings.GetString("RESTRICTED");
            }

            _startButton.arrowEnabled = false;
            _startButton.SetSize(_startButton.width, 100f);
            _recommendations.SetupSuitRecommendationResolver(_startButton);
        }
        else if (_recommendations.isLockedByPower)
        {
            if (mission != null)
            {
                _missionLockedLabel.text = Zenmetor.Localization.Strings.GetString("RESTRICTED");
            }

            _startButton.arrowEnabled = false;
            _startButton.SetSize(_startButton.width, 100f);
            _recommendations.SetupPowerRecommendationResolver(_startButton);
        }
        else
        {
            _startButton.arrowEnabled = true;
            _startButton.SetStyle(UIMainButton.Style.Positive);
            _startButton.SetSize(_startButton.width, 168f);
            _startButton.SetText(Zenmetor.Localization.Strings.GetString("PROCEED"));
            _startButton.onClick = OnStartButtonClick;
        }

        _startButton.cachedTransform.SetLocalY(-UIUtil.ScreenHeight() / 2f + _startButton.height / 2f + 5f);
        if (_startButton.gameObject.activeSelf)
        {
            _startButton.PlayAppearAnimation(0);
        }
	}

    void Refresh()
    {
        Singleton.playerInfo.missions.Refresh();

        _pool = Singleton.data.missions.Values
            .Where(m => m.tier > 0 && m.IsPlayable())
            .GroupBy(m => m.tier)
            .ToDictionary(g => g.Key, g => g
                .GroupBy(m => m.missionClass)
                .ToDictionary(gg => gg.Key, gg => gg.ToList()));
        Enumerable.Range(Singleton.data.tierMin, Singleton.data.tierMax - Singleton.data.tierMin + 1).Where(t => !_pool.ContainsKey(t)).ToList().ForEach(t => _pool[t] = new Dictionary<string, List<MissionData>>());

        var otherMission = Singleton.data.missions.Values.Where(m => m.tier == 0 && m.IsPlayable()).GroupBy(m => m.missionClass).ToDictionary(gg => gg.Key, gg => gg.ToList());
        foreach (var pair in _pool)
        {
            if (pair.Value.Count == 0)
            {
                continue;
            }

            foreach (var other in otherMission)
            {
                pair.Value.Add(other.Key, other.Value);
            }
        }
        SetTier(_currentTier, true);
    }

    void ClearAll()
    {
        while (_mapElements.Count > 0)
        {
            _mapElements[_mapElements.Count - 1].Remove();
            _mapElements.RemoveAt(_mapElements.Count - 1);
        }
        _mapIcons.Clear();
        selectedMapIcon = null;
    }

    int GetTotalMissionsCompleted()
    {
        return Singleton.statistics.globalStatistics.missionsCompleted;
    }

    int GetMissionsCompletedByClass(string missionClass)
    {
        int count = 0;
        Singleton.statistics.globalStatistics.missionsCompletedByClass.TryGetValue(missionClass, out count);

        return count;   
    }

    bool IsMissionClassEnabled(string missionClass)
    {
        if (missionClass == "story")
        {
            return true;
        }
        
        if (missionClass == "escalation")
        {
            return true;
        }
        
        if (missionClass == "daily")
        {
            return !Tutorial.IsRunning() && Util.IsServerTimeAvailable();
        }

        if (MissionData.GetPureMissionClass(missionClass) == "event")
        {
            return !Tutorial.IsRunning() && Util.IsServerTimeAvailable();
        }

        if (missionClass == "training")
        {
            return Singleton.playerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.DailyMission)
                && GetTotalMissionsCompleted() > _countMissionsCompleted;
        }

        if (missionClass == "hostage")
        {
	        return GetMissionsCompletedByClass("story") >= 5;
        }

        if (missionClass == "onslaught")
        {
            return GetMissionsCompletedByClass("story") >= 10;
        }

        if (missionClass == "survival")
        {
            return GetMissionsCompletedByClass("story") >= 15;
        }

        return false;
    }

    void TryRunMissionClassTutorial(string missionClass)
    {
        if (Singleton.loader.IsLoading())
        {
            return;
        }

        TutorialInfoPopup tip = Singleton.nui.windowManager.FindActiveWindowOfType<TutorialInfoPopup>();

        if (tip != null)
        {
            return;
        }

		if (missionClass == "training")
		{
            var missionCompleted = 0;
            var missionCount = 0;
		    var progressEscl = Singleton.playerInfo.missions.ProgressOf("escalation", 1, out missionCompleted, out missionCount);

		    if (Singleton.playerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.DailyMission)
		        && GetTotalMissionsCompleted() > _countMissionsCompleted)
		    {
		        Singleton.events.onGameFeatureAppeared.Invoke(Events.GameFeature.EasyChallengeMission);
		    }

		    if (Singleton.playerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.EasyChallengeMission))
		    {
		        if (progressEscl >= 0.3f || GetMissionsCompletedByClass("story") >= 2)
		        {
		            Singleton.events.onGameFeatureAppeared.Invoke(Events.GameFeature.MediumChallengeMission);
		        }
		    }

		    if (Singleton.playerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.MediumChallengeMission))
		    {
                if (progressEscl >= 0.6f || GetMissionsCompletedByClass("story") >= 4)
                {
                    Singleton.events.onGameFeatureAppeared.Invoke(Events.GameFeature.HardChallengeMission);
                }
            }
        }
        else if (missionClass == "daily")
        {
            if (!Singleton.playerInfo.stats.IsSideTutorialCompleted(Events.GameFeature.DailyMission))
            {
                _countMissionsCompleted = GetTotalMissionsCompleted();
            }
            Singleton.events.onGameFeatureAppeared.Invoke(Events.GameFeature.DailyMission);
        }
        else if (missionClass == "hostage")
        {
            Singleton.events.onGameFeatureAppeared.Invoke(Events.GameFeature.HostageMission);
        }
        else if (missionClass == "onslaught")
        {
            Singleton.events.onGameFeatureAppeared.Invoke(Events.GameFeature.OnslaughtMission);
        }
        else if (missionClass == "survival")
        {
            Singleton.events.onGameFeatureAppeared.Invoke(Events.GameFeature.SurvivalMission);
        }
    }

    public void Populate(int tier)
    {
        ClearAll();

        var present = _pool[tier].Keys.ToHashSet();
        var grayed = Singleton.playerInfo.missions.Grayed(tier);
        var isEmpty = !present.Concat(grayed).Any();

        var infoPaneAnimation = _infoPanel.gameObject.GetOrAddComponent<UIAnimationMoveAbsolute>().Setup(new Vector2(isEmpty ? 300 : -280, 0), 0, 0.3f, Interpolators.EasingType.ExponentialOut);
        infoPaneAnimation.destroyOnFinish = false;
        infoPaneAnimation.ForcePlay();

        UIAnimationMoveAbsolute tierSwitcherAnimation = _tierSwitcher.gameObject.GetOrAddComponent<UIAnimationMoveAbsolute>().Setup(new Vector2(isEmpty ? 0 : -320 + 80, _tierSwitcher.localPosition.y), 0, 0.3f, Interpolators.EasingType.ExponentialOut);
        tierSwitcherAnimation.destroyOnFinish = false;
        tierSwitcherAnimation.ForcePlay();

        _lockedTier.gameObject.SetActive(isEmpty);

        if (isEmpty)
        {
            var boss = 
                Singleton.data.bosses.Values
                .Where(p => p.tier == tier)
                .OrderBy(p => 1000 * p.tier + p.order)
                .Last();

            _lockedTierBossPlate.Init(boss, false);

            _lockedTierLabel.gameObject.GetOrAddComponent<UIAnimationAlpha>().Setup(0, 1, 0, 0.3f, Interpolators.EasingType.Linear).Play();
            _lockedTierLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>().SetupPresetForText().Setup(0, 0.3f, Interpolators.EasingType.Linear).Play();
        }

        if (isEmpty) return;

        var mapView = Home.instance.mapView;

        foreach (var missionClass in present.Concat(grayed))
        {
            if (!IsMissionClassEnabled(missionClass))
            {
                continue;
            }

            var missionClassPure = MissionData.GetPureMissionClass(missionClass);
            var areaContainer = Util.FindCustomChild(_currentTierContainer, n => string.Compare(n.name, missionClassPure, true) == 0);

            if (areaContainer == null) continue;

            var icon = NUIElement.Create<MapIcon>();
            Util.SetParentAndReset(icon.cachedTransform, areaContainer.transform);
            var mapIcon = icon.GetComponent<MapIcon>();
            Util.SetLayer(mapIcon.gameObject, Const.LayerGui3d);
            mapIcon.transform.localScale = new Vector3(0.005f, 0.005f, 0.005f);

            mapIcon.Init(missionClass, tier);
            mapIcon.onClick = mi => { if (present.Contains(mi.missionClass)) SelectMissionClass(mi.missionClass); };

            _mapElements.Add(icon);
            _mapIcons.Add(missionClass, mapIcon);

            if (isActivated && !grayed.Contains(missionClass))
            {
                TryRunMissionClassTutorial(missionClass);
            }
        }
    }

    void AddMapLabel(string text)
    {
        var iconLabel = NUIElement.Create<NUIElement>("MapLabel");
        var areaContainer = Util.FindCustomChild(_currentTierContainer, n => string.Compare(n.name, "Text", true) == 0);

        Util.SetParentAndReset(iconLabel.cachedTransform, areaContainer.transform);
        var mapLabel = iconLabel.GetComponent<MapLabel>();
        Util.SetLayer(mapLabel.gameObject, Const.LayerDefault);
        
        iconLabel.cachedTransform.localScale = new Vector3(0.005f, 0.005f, 0.005f);

        mapLabel.Init(text);

        _mapElements.Add(iconLabel);
    }

    public MissionStartButton startButton
    {
        get { return _startButton; }
    }

    public UIBaseButton tierNextButton
    {
        get { return _tierNextButton; }
    }

    public UIBaseButton tierPrevButton
    {
        get { return _tierPrevButton; }
    }

    public MissionDifficultyButton GetMissionDifficultyButton(Mission.Difficulty difficulty)
    {
        return _difficultySelector.GetMissionDifficultyButton(difficulty);
    }

    GameObject tutorialBlindBoxes
    {
        get
        {
            Transform blindBox = transform.Find("Hidden");
            return blindBox.gameObject;
        }
    }

    public bool areTutorialBlindBoxesOpened
    {
        get
        {
            return !tutorialBlindBoxes.activeSelf;
        }
        set
        {
            tutorialBlindBoxes.SetActive(!value);
        }
    }
}
