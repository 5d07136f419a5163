/*
 * Shows the end-of-mission score screen. Init lays out one row of labels per statistic, adds up
 * the weighted scores, and queues typing, distortion and count-up animations that start 0.3
 * seconds apart per row, each with a matching delayed sound. A coroutine then reveals the rewards
 * block once the stats are done. The OK button first skips straight to the rewards; once they have
 * started, it plays a slide-off sound, invokes onClose and closes. Delayed sounds carry a
 * real-time deadline and are fired by Update, so time scale does not stretch them. Init relies on
 * Awake having resolved the child widgets and the column positions.
 */
using UnityEngine;
using Zenmetor;

public class MissionFinalPopup : NUIPopup
{
	/// <summary>
	/// Vertical distance between stat rows; row n sits at y = -n * statsSpacingY inside the stats
	/// block.
	/// </summary>
	public int statsSpacingY = 42;
	/// <summary>
	/// Fraction of the way from the name column to the score column where the centred multiplier
	/// column is placed; it is read once in Awake.
	/// </summary>
	public float statsCenterPosPercent = 0.6f;
	public Color statColor = Color.grey;

	private const int statTextSize = 29;

	public System.Action onClose;
	
	private UIPopupTitle _title;
	private UILabel _rewardsLabel;
	private UILabel _reward1Label;
	private UILabel _reward2Label;
	private UITexture _rewardIcon;
	private UIMainButton _okButton;
	private MapIcon _mapIcon;
	private UISprite _back;
	private Transform _statsBlock;

	/// <summary>
	/// Running sum of every row's weighted score, added to by AddStat, so the total row is only
	/// correct after all scored rows have been added.
	/// </summary>
	private int _totalScore;
	private float _leftX;
	private float _centerX;
	private float _rightX;
	private bool _isOkPressed;
	private bool _isRewardAnimStarted;
	/// <summary>
	/// Number of rows laid out so far; it sets each row's y offset, its animation delay and the
	/// reward reveal delay in Init.
	/// </summary>
	private int _stats = 0;

	/// <summary>
	/// Pending sounds as pairs of real-time deadline and effect name, played and removed by Update.
	/// </summary>
	private System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<float, string>> _delayedSounds = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<float, string>>();
	private UIAnimationList _rewardAnimations = new UIAnimationList(16);
	private UIAnimationList _statsAnimations = new UIAnimationList(64);

	public static MissionFinalPopup Open()
	{
		return NUIWindow.Open<MissionFinalPopup>();
	}

	public override bool IsCached()
	{
		return false;
	}

	public override float GetFadeAlpha()
	{
		return Scene.Player.missionFinalFade;
	}

	void Awake()
	{
		_isOkPressed = false; 
		_isRewardAnimStarted = false;

		GetComponent(out _back, "All/Back");
		GetComponent(out _title, "All/PopupTitle");
		GetComponent(out _rewardsLabel, "All/RewardsBlock/Rewards");
		GetComponent(out _reward1Label, "All/RewardsBlock/Reward1Label");
		GetComponent(out _reward2Label, "All/RewardsBlock/Reward2Label");
		GetComponent(out _okButton, "All/OkButton");
		GetComponent(out _statsBlock, "All/StatsBlock");
		GetComponent(out _mapIcon, "All/MapIcon");
		GetComponent(out _rewardIcon, "All/Icon");

		// While the stats are still animating, the first press stops them and starts the rewards
		// at once, and _isOkPressed keeps a second press from queuing another coroutine. After the
		// rewards have started, a press closes the popup.
		_okButton.onClick = delegate
		{
			if(!_isRewardAnimStarted)
			{
				if(!_isOkPressed)
				{
					_isOkPressed = true;
					_statsAnimations.Stop();
					StartCoroutine(WaitAndStartRewardAnimation(0f));
				}
			}
			else
			{
				using (Zenmetor.SoundManager.ISoundEffect soundEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("mission_complete_slideoff"))
				{
					if (soundEffect != null) soundEffect.Play();
				}
				if (onClose != null) onClose();
				Close();
			}
		};

		// The stat columns reuse the reward labels' x positions: names line up with the rewards
		// heading and scores with the first reward label. Example: left 100, right 500 and percent
		// 0.6 put the centre column at 340.
		_leftX = _rewardsLabel.cachedTransform.localPosition.x;
		_rightX = _reward1Label.cachedTransform.localPosition.x;
		_centerX = _leftX + (_rightX - _leftX) * statsCenterPosPercent;
	}

	private System.Collections.IEnumerator WaitAndStartRewardAnimation(float delay)
	{
		// WaitForSeconds counts scaled time, so multiplying by timeScale makes the wait last delay
		// real seconds. Example: at timeScale 0.5, a delay of 3 waits 1.5 game seconds, which is 3
		// real seconds.
		yield return new WaitForSeconds(delay * Time.timeScale);
		// Both the coroutine scheduled by Init and an OK press can reach this point; the flag lets
		// only the first one build the reward animations.
		if(!_isRewardAnimStarted)
		{
			_isRewardAnimStarted = true;
			// Dropping the queued sounds means text-loop sounds for skipped stat rows do not play
			// over the rewards.
			_delayedSounds.Clear();
			AddRewardAnimations(0.0f);
		}
	}

	void Start()
	{
		_okButton.SetText(Localization.Strings.GetString("CONTINUE"));
	}

	/// <summary>
	/// The deadline uses unscaled real time, matching the check in Update.
	/// </summary>
	private void PlaySoundWithDelay(float delay, string soundName)
	{
		_delayedSounds.Add(
			new System.Collections.Generic.KeyValuePair<float, string>(
				Time.realtimeSinceStartup + delay,
				soundName
			)
		);
	}
	
	void Update()
	{
		// Walks backwards so that RemoveAt does not shift entries that have not been checked yet.
		for (int i = _delayedSounds.Count-1; i >= 0; --i)
		{
			if (_delayedSounds[i].Key <= Time.realtimeSinceStartup)
			{
				using (Zenmetor.SoundManager.ISoundEffect soundEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect(_delayedSounds[i].Value))
				{
					if (soundEffect != null) soundEffect.Play();
				}

				_delayedSounds.RemoveAt(i);
			}
		}
	}

	/// <summary>
	/// Reads the last mission, its reward and the mission statistics, builds the stat rows, then
	/// starts the appear animations and schedules the reward reveal.
	/// </summary>
	public void Init(bool fail)
	{
		SnapshotWrapper.Instance.CanSave = true;
		_rewardAnimations.Clear();
		_statsAnimations.Clear();

		MissionData mission = Singleton.game.lastMission;

		_title.SetText(Localization.Strings.GetString(MissionData.GetPureMissionClass(mission.missionClass)));

		MissionReward reward = Singleton.game.lastMissionReward;

		_rewardsLabel.text = string.Empty;
		_reward1Label.text = string.Empty;
		_reward2Label.text = string.Empty;

		_mapIcon.Init(mission.missionClass, mission.tier);

		bool isNormalMission = !Scene.Mission.IsRobotMission();
		MissionStatistics missionStatistics = Singleton.statistics.missionStatistics;
		// Each row multiplies a count by a per-unit point value. Robot missions use a different
		// first label and higher weights for kills and weakspot hits. Example: 4 kills on a normal
		// mission give 4 * 50 = 200 points.
		AddStat(isNormalMission ? Localization.Strings.GetString("Target Neutralized") : Localization.Strings.GetString("Robot Destroyed"), missionStatistics.totalEnemyKills, isNormalMission ? 50 : 100);
		AddStat(Localization.Strings.GetString("Informant Captured"), missionStatistics.informantKills, 75);
		AddStat(Localization.Strings.GetString("Focus Mode Kill"), missionStatistics.pointShootingKills, 55);
		AddStat(Localization.Strings.GetString("Drone Strike Kill"), missionStatistics.killsByDrone, 100);
		AddStat(Localization.Strings.GetString("Cover Destroyed"), Scene.Score.coversDestoyed, 75);
		AddStat(Localization.Strings.GetString("Weakspot Hit"), missionStatistics.weakSpotHits, isNormalMission ? 65 : 75);
		// The accumulated total is saved to player statistics here, after every weighted row and
		// before the total row is added.
		Singleton.playerInfo.statistics.AddTotalScore(_totalScore);
		// A null multiplier gives a row with no multiplier column that shows the value once, in
		// white.
		AddStat(Localization.Strings.GetString("TOTAL SCORE"), null, _totalScore, Color.white);
		AddStat(Localization.Strings.GetString("XP GAINED"), null, reward.xp, Color.white);
		_okButton.PlayAppearAnimation(1.5f);

		_back.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(0.01f, 1f, 0.2f, 0.3f, Interpolators.EasingType.ExponentialOut).Play();
		gameObject.AddComponent<UIAnimationAlphaPanel>().Setup(0.01f, 1f, 0f, 0.3f, Interpolators.EasingType.Linear).Play();

		_statsAnimations.Play();

		// The reward reveal starts one step after the last stat row. On a new popup with eight
		// rows (six stats plus total and XP), the delay is 9 * 0.3 + 0.5 = 3.2 seconds.
		float rewardsDelay = (_stats + 1) * 0.3f + 0.5f;
		StartCoroutine(WaitAndStartRewardAnimation(rewardsDelay));
		using (Zenmetor.SoundManager.ISoundEffect soundEffect = Zenmetor.SoundManager.SoundManager.Instance.GetEffect("mission_complete_zoomin"))
		{
			if (soundEffect != null) soundEffect.Play();
		}
	}

	/// <summary>
	/// Fills at most two reward labels in the order sc, hc, rp. The first positive amount goes to
	/// the first label and each later one to the second, so a third overwrites the second. Example:
	/// sc and rp positive with hc zero puts sc in label 1 and rp in label 2.
	/// </summary>
	private void AddRewardAnimations(float rewardsDelay)
	{
		MissionReward reward = Singleton.game.lastMissionReward;

		_rewardsLabel.text = Localization.Strings.GetString("REWARDS");

		UILabel currentReward = _reward1Label;
		if (reward.sc > 0)
		{
			currentReward.text = UIUtil.FormatScCurrencyString(reward.sc, true);
			currentReward = _reward2Label;
		}
		if (reward.hc > 0)
		{
			currentReward.text = UIUtil.FormatHcCurrencyString(reward.hc, true);
			currentReward = _reward2Label;
		}
		if (reward.rp > 0)
		{
			currentReward.text = UIUtil.FormatRpCurrencyString(reward.rp, true);
			currentReward = _reward2Label;
		}
		if (reward.item != null)
		{
			UIUtil.SetActive(_rewardIcon, true);
			UIUtil.SetTextureAndResize(_rewardIcon, reward.item.imageTexture, 0.33f);
			UIUtil.SetCrop(_rewardIcon, 1f, reward.item is CostumeShopItem ? 0.7f : 1f);
			UIUtil.SetGlowOutline(_rewardIcon, true, Util.ColorFromBytes(101, 179, 255, 255), 3.5f);
		}
		else
		{
			UIUtil.SetActive(_rewardIcon, false);
		}

		_rewardAnimations.Clear();

		_rewardAnimations.Add(_rewardsLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(rewardsDelay, 0.3f, Interpolators.EasingType.Linear));
		_rewardAnimations.Add(AnimationPresets.SetupPresetForText(_rewardsLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(rewardsDelay + 0.1f, 0.3f, Interpolators.EasingType.Linear));
		PlaySoundWithDelay(rewardsDelay, "mission_complete_reward_reveal");

		// Reward items follow the heading by half a second. With rewardsDelay 0, as the coroutine
		// passes, the heading starts at 0, the first glow and sound at 0.5, the icon fade at 0.8,
		// the first label fade at 0.9, and the second label's glow at 1.0 with its fade at 1.4.
		float currentRewardDelay = rewardsDelay + 0.5f;

		if (UIUtil.IsActive(_rewardIcon))
		{
			_rewardAnimations.Add(_rewardIcon.gameObject.GetOrAddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, currentRewardDelay + 0.3f, 0.3f, Interpolators.EasingType.Linear));
		}
		// A label that is still empty received no reward, so it gets no animations.
		if (_reward1Label.text.Length > 0)
		{
			_rewardAnimations.Add(_reward1Label.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, currentRewardDelay + 0.4f, 0.3f, Interpolators.EasingType.Linear));
			_rewardAnimations.Add(AnimationPresets.SetupPresetForText(_reward1Label.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(), 3f).Setup(currentRewardDelay + 0.4f, 0.6f, Interpolators.EasingType.Linear));
			UIAnimationRewardFx rewardFx1 = _reward1Label.gameObject.AddComponent<UIAnimationRewardFx>();
			// Shifts the glow effect left by half the label's rendered text width.
			rewardFx1.shift = new Vector3(-UIUtil.GetTextSize(_reward1Label).x / 2f, 0f, 0f);
			rewardFx1.scale.x = 0.66f;
			rewardFx1.delayBeforeStart = currentRewardDelay;
			rewardFx1.destroyOnFinish = false;
			_rewardAnimations.Add(rewardFx1);
			PlaySoundWithDelay(currentRewardDelay, "mission_complete_hotglow");
		}
		if (_reward2Label.text.Length > 0)
		{
			float currentReward2Delay = currentRewardDelay + 0.5f;
			_rewardAnimations.Add(_reward2Label.gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, currentReward2Delay + 0.4f, 0.3f, Interpolators.EasingType.Linear));
			_rewardAnimations.Add(AnimationPresets.SetupPresetForText(_reward2Label.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(), 3f).Setup(currentReward2Delay + 0.4f, 0.6f, Interpolators.EasingType.Linear));
			UIAnimationRewardFx rewardFx2 = _reward2Label.gameObject.AddComponent<UIAnimationRewardFx>();
			rewardFx2.shift = new Vector3(-UIUtil.GetTextSize(_reward2Label).x / 2f, 0f, 0f);
			rewardFx2.scale.x = 0.66f;
			rewardFx2.delayBeforeStart = currentReward2Delay;
			rewardFx2.destroyOnFinish = false;
			_rewardAnimations.Add(rewardFx2);
			PlaySoundWithDelay(currentReward2Delay, "mission_complete_hotglow");
		}

		_rewardAnimations.Play();
	}

	private void AddStat(string name, int mult, int score)
	{
		AddStat(name, mult, score, statColor);
	}

	/// <summary>
	/// Lays out one row: the name on the left, an optional multiplier in the centre and the score
	/// on the right. The score is multiplied by mult before it joins the total. Row n (counting
	/// from 0) starts at 0.3 + 0.3n seconds; for example, the third row starts typing and its sound
	/// at 0.9, distortion at 1.0 and the count-ups at 1.2.
	/// </summary>
	private void AddStat(string name, int? mult, int score, Color c)
	{
		score *= mult == null ? 1 : mult.Value;
		_totalScore += score;

		float y = -_stats * statsSpacingY;

		float delay = 0.3f + _stats * 0.3f;
		PlaySoundWithDelay(delay, "mission_complete_textloop");

		UILabel nameLabel = AttachLabel(statTextSize, 0, _statsBlock);
		nameLabel.pivot = UIWidget.Pivot.Left;
		nameLabel.cachedTransform.localPosition = new Vector3(_leftX, y, 0f);
		nameLabel.text = name;
		nameLabel.color = c;

		UILabel multLabel = null;
		if (mult != null)
		{
			multLabel = AttachLabel(statTextSize, 0, _statsBlock);
			multLabel.pivot = UIWidget.Pivot.Center;
			multLabel.cachedTransform.localPosition = new Vector3(_centerX, y, 0f);
			// The multiplier and score labels start empty; their count-up animations fill in the
			// text from 0 up to the final value.
			multLabel.text = string.Empty;
			multLabel.color = c;
		}

		UILabel scoreLabel = AttachLabel(statTextSize, 0, _statsBlock);
		scoreLabel.pivot = UIWidget.Pivot.Right;
		scoreLabel.cachedTransform.localPosition = new Vector3(_rightX, y, 0f);
		scoreLabel.text = string.Empty;
		scoreLabel.color = c;

		// Incremented after y and delay are computed, so the first row sits at y 0 with a 0.3
		// second delay.
		_stats++;

		_statsAnimations.Add(nameLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay, 0.3f, Interpolators.EasingType.Linear));
		_statsAnimations.Add(AnimationPresets.SetupPresetForText(nameLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.1f, 0.3f, Interpolators.EasingType.Linear));

		if (multLabel != null)
		{
			_statsAnimations.Add(AnimationPresets.SetupPresetForText(multLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.2f, 0.3f, Interpolators.EasingType.Linear));
			_statsAnimations.Add(
				multLabel.gameObject.AddComponent<UIAnimationCountText>().Setup(0f, mult.Value, delay + 0.3f, 0.3f, Interpolators.EasingType.Linear, n => "x" + Mathf.RoundToInt(n))
			);
		}
		
		_statsAnimations.Add(AnimationPresets.SetupPresetForText(scoreLabel.gameObject.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(delay + 0.2f, 0.3f, Interpolators.EasingType.Linear));
		_statsAnimations.Add(
			scoreLabel.gameObject.AddComponent<UIAnimationCountText>().Setup(0f, score, delay + 0.3f, 0.3f, Interpolators.EasingType.Linear, n => Mathf.RoundToInt(n).ToString())
		);
	}

	/// <summary>
	/// Runs the same handler as pressing the OK button, so it follows the same two steps: skip to
	/// the rewards, then close.
	/// </summary>
	public void ClickOk()
	{
		_okButton.onClick.Invoke();
	}
}
