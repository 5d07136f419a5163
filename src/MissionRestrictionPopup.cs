/*
 * Warns before a mission starts and shows a single recommendation (weapon, suit or power) copied
 * from a MissionRecommendations object, with edit loadout, cancel and play buttons. Init wires the
 * play and store buttons around the widgets that Awake resolved. Once play has launched the
 * mission, cancel, close and further play presses are ignored. The popup then closes itself only
 * after the home overlay's energy-spend animation has stopped playing.
 */
using UnityEngine;
using Zenmetor;

public class MissionRestrictionPopup : NUIPopup
{
	public System.Action onClose;
	
	private UILabel _recommendedLabel;
	private Transform _powerButton;
	private Transform _suitButton;
	
	private UISprite _powerIcon;
	private UITexture _suitIcon;
	
	private UIMainButton _cancelButton;
	private UISimpleButton _closeButton;
	private UIMainButton _storeButton;
	private UIMainButton _playButton;
	
	private UILabel _titleLabel;
	private UILabel _textLabel;

	private HomeOverlay _homeOverlay;
	/// <summary>
	/// Set when the play button launches the mission, and reset in Init.
	/// </summary>
	private bool _isStartedMission;

	public static MissionRestrictionPopup Open()
	{
		return NUIWindow.Open<MissionRestrictionPopup>();
	}

	void Awake()
	{
		// Looked up once when the popup is created; WaitAndClose polls its energy-spend animation.
		_homeOverlay = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();

		GetComponent(out _titleLabel,            "Title/Label");
		GetComponent(out _textLabel,             "TextLabel");
		GetComponent(out _recommendedLabel,      "Recommendations/Label");
		GetComponent(out _powerButton,           "Recommendations/Power");
		GetComponent(out _suitButton,            "Recommendations/Suit");
		GetComponent(out _powerIcon,             "Recommendations/Power/PowerIcon");
		GetComponent(out _suitIcon,              "Recommendations/Suit/SuitIcon");
		GetComponent(out _closeButton,           "CloseButton");
		GetComponent(out _cancelButton,          "Buttons/CancelButton");
		GetComponent(out _storeButton,           "Buttons/StoreButton");
		GetComponent(out _playButton,            "Buttons/PlayButton");

		_cancelButton.onClick = delegate
		{
			if(!_isStartedMission)
				Close();
		};

		_closeButton.onClick = delegate
		{
			if (!_isStartedMission)
				Close();
		};
	}

	void Start()
	{
		_cancelButton.SetStyle(UIMainButton.Style.Normal);
		_storeButton .SetStyle(UIMainButton.Style.Positive);

		_cancelButton.PlayAppearAnimation(0f);
		_storeButton .PlayAppearAnimation(0f);
		_playButton  .PlayAppearAnimation(0f);
	}

	public void Init(MissionData mission, Mission.Difficulty difficulty, MissionRecommendations recommendations)
	{
		// If no weapon or suit item is recommended, the popup shows a general challenge warning
		// with the body text and a red play button.
		bool showRecommendationButton = recommendations.isWeaponRecommended || recommendations.isSuitRecommended;

		_titleLabel.text = showRecommendationButton ? Localization.Strings.GetString("ITEM RECOMMENDED") : Localization.Strings.GetString("THIS MISSION WILL BE CHALLENGING!");
		_textLabel.gameObject.SetActive(!showRecommendationButton);

		_cancelButton.SetText(Localization.Strings.GetString("CANCEL"));
		_storeButton .SetText(Localization.Strings.GetString("EDIT LOADOUT"));
		_playButton  .SetText(showRecommendationButton ? Localization.Strings.GetString("PROCEED") : Localization.Strings.GetString("ACCEPT THE CHALLENGE"));

		_playButton.SetStyle(showRecommendationButton ? UIMainButton.Style.Blue : UIMainButton.Style.Red);

		_isStartedMission = false;
		_playButton.onClick = delegate
		{
			if(_isStartedMission)
				return;

			// A mission with an empty scene name does nothing when play is pressed.
			if(mission.scene != string.Empty)
			{
				_isStartedMission = true;
				Singleton.game.TryGoToGameLevel(mission, difficulty);

				StartCoroutine(WaitAndClose());
				// Once the mission is starting, clearing the store handler turns off edit loadout,
				// including the Close added below.
				_storeButton.onClick = null;
			}
		};

		// Chooses one recommendation to show. A restricted weapon comes first; next is the suit,
		// if it is restricted or its difficulty is at least the power difficulty; otherwise power
		// is shown. Each branch copies the icon's look, invokes the matching button on the
		// recommendations object and has it set up the store button's resolver.
		if (recommendations.difficultyWeapon == MissionRecommendations.Difficulty.Restricted)
		{
			_powerButton            .gameObject.SetActive(true);
			_suitButton             .gameObject.SetActive(false);

			_powerIcon .color = recommendations.weaponIcon.color;
			_powerIcon .spriteName = recommendations.weaponIcon.spriteName;
			_powerIcon .cachedTransform.localScale = recommendations.weaponIcon.cachedTransform.localScale;

			recommendations.weaponButton.onClick();
			recommendations.SetupWeaponRecommendationResolver(_storeButton);
		}
		else if (recommendations.difficultySuit == MissionRecommendations.Difficulty.Restricted || recommendations.difficultySuit >= recommendations.difficultyPower)
		{
			_powerButton.gameObject.SetActive(false);
			_suitButton.gameObject.SetActive(true);

			_suitIcon.color       = recommendations.suitIcon.color;
			_suitIcon.mainTexture = recommendations.suitIcon.mainTexture;
			_suitIcon.cachedTransform.localScale = recommendations.suitIcon.cachedTransform.localScale;

			recommendations.suitButton.onClick();
			recommendations.SetupSuitRecommendationResolver(_storeButton);
		}
		else
		{
			_powerButton.gameObject.SetActive(true);
			_suitButton.gameObject.SetActive(false);

			_powerIcon.color = recommendations.powerIcon.color;
			_powerIcon.spriteName = recommendations.powerIcon.spriteName;
			_powerIcon.cachedTransform.localScale = recommendations.powerIcon.cachedTransform.localScale;

			recommendations.powerButton.onClick();
			recommendations.SetupPowerRecommendationResolver(_storeButton);
		}

		// Stops the tip label's animations before its colour and text are copied into this popup.
		UIAnimationUtil.StopAllUIAnimations(recommendations.tipLabel);
		_recommendedLabel.color = recommendations.tipLabel.color;
		_recommendedLabel.text = recommendations.tipLabel.text;

		// Added with +=, so any handler set up on the store button above runs first and the popup
		// closes after it.
		_storeButton.onClick += () => Close();
		_storeButton.SetStyle(UIMainButton.Style.Positive);

		_cancelButton.PlayAppearAnimation(0f);
		_storeButton .PlayAppearAnimation(0f);
		_playButton  .PlayAppearAnimation(0f);
	}

	/// <summary>
	/// Checks once per frame.
	/// </summary>
	private System.Collections.IEnumerator WaitAndClose()
	{
		while (_homeOverlay.energySpendAnim.isPlaying)
		{
			yield return null;
		}

		Close();
	}
}
