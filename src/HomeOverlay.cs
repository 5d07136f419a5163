/*
 * Runs the home screen's overlay: a top bar showing energy, XP, level and three currency labels,
 * plus back, plus and two side promo buttons. Awake looks up every child reference and wires the
 * click handlers, and Start, OnLayout and the per-frame code rely on those references being
 * filled. A stack of back actions decides whether the back button is visible and whether the
 * sign-in control shows, since the two are opposites. While active, the overlay listens for
 * currency and RP events to refresh its labels, and each frame Update eases the shown energy
 * toward the stored value.
 */
using UnityEngine;
using System;
using Zenmetor.Localization;
using Zenmetor.Plugins.AAds;
using System.Collections.Generic;


public class HomeOverlay : NUIWindow {
	
	/// <summary>
	/// The newest action runs first on back. A non-empty stack is what makes the back button
	/// visible. The 4 is only the starting capacity.
	/// </summary>
	private Stack<Action> _onBackButtonStack = new Stack<Action>(4);
	public Material distortionMaterial;
	
	// menu
	
    UISimpleButton _backButton;


	// energy bar
	
	Transform _energyBlock;
	DiscreteProgressBar _energyBar;
	UILabel _energyLabel;
	UISprite _energyLine;
	UISimpleButton _plusButton;


	// xp bar
	
	XPProgressBar _xpBar;
	UISprite _xpLine;
	UISprite _topMenuBackLeft;
	UISprite _topMenuBackRight;

	
	// collective metrics
	
	UILabel _levelLabel;
	UILabel _rpLabel;
	UILabel _scLabel;
	UILabel _hcLabel;
	
	UISimpleButton _getMoreGoldButton;
	UISimpleButton _getMoreGamesButton;

    UILabelCustom _moreGamesBadgeLabel;
    GameObject _moreGamesBadge;

	/// <summary>
	/// Layout distances used by OnLayout, measured against the screen width from
	/// UIUtil.ScreenWidth.
	/// </summary>
	const float sideMargin = 128;
	const float xpBarRightMargin = 49.2f;
	const float xpBarLeftMargin = 131.7f;
	const float levelLabelMargin = 65;
	const float energyBlockLeftMargin = 130;
	const float energyBlockRightMargin = 832;
	const float energyBlockMarginLeft = 36;
	const float energyBlockMarginRight = 56;
	const float energyLabelSpace = 228;
	const float hcLabelOffset = 300;
	const float scLabelOffset = 550;
	const float rpLabelOffset = 830;
	const float plusButtonOffset = 78;
	const float energyButtonOffset = 58;
	
	public static HomeOverlay Open() {
		return Open<HomeOverlay>();
	}
	
	Transform _timeErrorBlock;
	
	/// <summary>
	/// Starts at -1 so the first Update normally finds a gap from the stored energy and draws the
	/// energy label and bar.
	/// </summary>
	float _cachedEnergy = -1f;
	
	// The action that was most recently executed when the back button was pressed.
	// NULL if back button was not pressed or stack is empty.
	public Action lastBackButtonAction { get; private set; }
	
	public override bool IsBlockingInput() {
		return false;
	}

	public Transform backButtonTransform {
		get {
			// Unity's bool check makes this return null for a missing or destroyed button.
			return _backButton ? _backButton.transform : null;
		}
	}

	public UILabel hcLabel { 
		get { return _hcLabel; } 
	}

	public void ShowBlackSuitInfo(bool show) {
	}

	/// <summary>
	/// Replaces the whole stack. For example, with three queued actions, passing null empties it,
	/// hides the back button and shows sign-in.
	/// </summary>
	public void SetBackButtonAction(Action action) {
		_onBackButtonStack.Clear();
		if (action != null) {
			_onBackButtonStack.Push(action);
		}
		RefreshBackButton();
	}
	
	/// <summary>
	/// Queued above earlier actions, so it runs before them.
	/// </summary>
	public void AddBackButtonAction(Action action) {
		_onBackButtonStack.Push(action);
		RefreshBackButton();
	}
	
	/// <summary>
	/// The back button and the sign-in control are kept in opposite states, both driven by whether
	/// any action remains.
	/// </summary>
	void RefreshBackButton() {
		_backButton.gameObject.SetActive(_onBackButtonStack.Count > 0);
		HomeScreen.SignInSetActive(_onBackButtonStack.Count == 0);
	}
	
	/// <summary>
	/// Same push as AddBackButtonAction, but leaves the sign-in control as it is.
	/// </summary>
	public void AddBackButtonActionNoSignInUpdate(Action action) {
		_onBackButtonStack.Push(action);
		RefreshBackButtonNoSignInUpdate();
	}
	
	void RefreshBackButtonNoSignInUpdate() {
		_backButton.gameObject.SetActive(_onBackButtonStack.Count > 0);
	}
	
	/// <summary>
	/// With queued actions this invokes every onClick handler, including the one from Awake that
	/// pops an action. With an empty stack it opens the exit prompt, and it does nothing if the
	/// button was never found.
	/// </summary>
	public void ClickBackButton() {
		if (_backButton != null) {
			if (_onBackButtonStack.Count > 0) {
                _backButton.onClick();
			} else {
				App.ShowExitPrompt();
			}
		}
	}
	
	public void BackButtonDisabled(bool OnOff) {
		_backButton.isDisabled = OnOff;
	}
	
	// QUERY CURRENT HC BONUS TO DISPLAY WHEN REWARD ARE FINISHED
	void QueryRewards () {
		SponsorPay.QueryRewards();		
	}
	
	void Awake() {
		// Each lookup fills the field from the child at the given path, so these paths must match
		// the window's hierarchy.
		this.GetComponent<UISimpleButton>(ref _backButton, "TopMenu/BackButton");
		this.GetComponent<Transform>(ref _energyBlock, "TopMenu/Energy");
		this.GetComponent<DiscreteProgressBar>(ref _energyBar, "TopMenu/Energy/ProgressBar");
		this.GetComponent<UILabel>(ref _energyLabel, "TopMenu/Energy/Label");
		this.GetComponent<UISprite>(ref _energyLine, "TopMenu/Energy/Line");
		this.GetComponent<UISimpleButton>(ref _plusButton, "TopMenu/PlusButton");
		this.GetComponent<XPProgressBar>(ref _xpBar, "TopMenu/XP/ProgressBar");
		this.GetComponent<UISprite>(ref _xpLine, "TopMenu/XP/Line");
		
		this.GetComponent<UILabel>(ref _levelLabel, "TopMenu/Stats/LevelLabel");
		this.GetComponent<UILabel>(ref _rpLabel, "TopMenu/Stats/RPLabel");
		this.GetComponent<UILabel>(ref _scLabel, "TopMenu/Stats/SCLabel");
		this.GetComponent<UILabel>(ref _hcLabel, "TopMenu/Stats/HCLabel");
		
		this.GetComponent<UISprite>(ref _topMenuBackLeft, "TopMenu/BackgroundLeft");
		this.GetComponent<UISprite>(ref _topMenuBackRight, "TopMenu/BackgroundRight");
		this.GetComponent<Transform>(ref _topMenu, "TopMenu");
		
		this.GetComponent<Transform>(ref _timeErrorBlock, "TopMenu/TimeErrorBlock");
        // The button on the time error block is optional. When present, it opens the time error
        // popup.
        UISimpleButton errorButton = _timeErrorBlock.GetComponent<UISimpleButton>();
        if (errorButton != null) {
            errorButton.onClick += Singleton.nui.ShowTimeErrorPopup;
        }
		
		// Saved resting position that the appear and close slides start from or return to.
		_topMenuPosition = _topMenu.localPosition;
		
		// COLORS
		_energyLabel.color = Singleton.nui.colors.energyColor;
		
		
		// Pops before invoking, so an action that queues another one leaves it on the stack. The
		// refresh runs after the action and sees that new entry.
		_backButton.onClick += () => {
            if (_onBackButtonStack.Count > 0) {
				lastBackButtonAction = _onBackButtonStack.Pop();
                lastBackButtonAction();
            }
			RefreshBackButton();
		};

		// Opens the bank only when Unity reports some network route. Otherwise it shows an info
		// popup with a single OK button that does nothing.
		_plusButton.onClick += () => {
			if (Application.internetReachability != NetworkReachability.NotReachable) {
                GameAnalytics.LogAddCurrencyClicked("home");
                BankPopup.Open(0);
            } else {
                InfoPopup popup = InfoPopup.Open();
                popup.name = "InternetConnection";
                popup.SetTitle(Strings.GetString("Lost internet connection"));
                popup.SetText(Strings.GetString(Strings.GetString("UNABLE TO CONNECT TO STORE. PLEASE CHECK YOUR CONNECTION AND TRY AGAIN.")));
                popup.AddButton(Strings.GetString("OK"), UIMainButton.Style.Negative, () => { });
            }
		};

		// When the tutorial finishes, the back button and sign-in state are re-synced with the
		// stack.
		Tutorial.OnFinsh = RefreshBackButton;

        this.GetComponent<UISimpleButton>(ref _getMoreGamesButton, "Left/Objects/GetMoreGamesButton");
        this.GetComponent<UILabelCustom>(ref _moreGamesBadgeLabel, "Left/Objects/GetMoreGamesButton/Badge/BadgeLabel");
        // The badge is the label's parent object, and this is null when the label is absent.
        _moreGamesBadge = _moreGamesBadgeLabel != null ? _moreGamesBadgeLabel.transform.parent.gameObject : null;
		
		if (_getMoreGamesButton) {
            _getMoreGamesButton.gameObject.SetActive(QualitySetter.PlayHavenEnabled);

            _getMoreGamesButton.onClick += () => {
                App.Instance.GetMoreGames();
			};

            // The badge shows only when the badge string is non-empty and the badge object exists.
            string badgeNumber = Zenmetor.PlayHavenInterface.GetBadgeNumber();
            if (!string.IsNullOrEmpty(badgeNumber) && _moreGamesBadge != null) {
                _moreGamesBadge.SetActive(true);
                _moreGamesBadgeLabel.text = badgeNumber.ToString();
            }
            else {
                _moreGamesBadge.SetActive(false);
            }
		}

		this.GetComponent<UISimpleButton>(ref _getMoreGoldButton, "Left/Objects/GetMoreGoldButton");
        if (_getMoreGoldButton) {
            // Shown unconditionally here, and SetPRButtonsVisible can hide it later.
            _getMoreGoldButton.gameObject.SetActive(true);

            _getMoreGoldButton.onClick += () => {
                App.Instance.GetFreeGold();
            };
		}
	}

	/// <summary>
	/// Fills the labels once, gives the labels and top backgrounds distortion materials, then
	/// restyles the gold button with the Android atlas icon at 106x73, a localized two-line label
	/// and 85% text scale.
	/// </summary>
	void Start() {
		UpdatePlayerInfo();
		
		UIUtil.SetMaterial(_energyLabel, Singleton.nui.effectsManager.fontDistortion);
		UIUtil.SetMaterial(_levelLabel, Singleton.nui.effectsManager.fontDistortion);
		UIUtil.SetMaterial(_rpLabel, Singleton.nui.effectsManager.fontDistortion);
		UIUtil.SetMaterial(_scLabel, Singleton.nui.effectsManager.fontDistortion);
		UIUtil.SetMaterial(_hcLabel, Singleton.nui.effectsManager.fontDistortion);

        NUIChangeShader.Apply(_topMenuBackLeft, distortionMaterial);
        NUIChangeShader.Apply(_topMenuBackRight, distortionMaterial);

		float buttonTextScale = 0.85f;

		Util.FindChild(_getMoreGoldButton.gameObject, "Icon").GetComponent<UISprite>().atlas = HomeScreen.AndroidAtlas.GetComponent<UIAtlas>();
		Util.SetScale(Util.FindChild(_getMoreGoldButton.gameObject, "Icon").transform, 106, 73, 1);
		Util.FindChild(_getMoreGoldButton.gameObject, "Label").GetComponent<UILabelCustom>().localizedText.Id = "Free_Credits_Android";
		Util.FindChild(_getMoreGoldButton.gameObject, "Label").GetComponent<UILabelCustom>().maxLineCount = 2;
		HomeScreen.ChangeButtonSprite(ref _getMoreGoldButton, 10, "Icon");
		Util.FindChild(_getMoreGoldButton.gameObject, "Label").transform.localScale *= buttonTextScale;

		Util.FindChild(_getMoreGamesButton.gameObject, "Label").transform.localScale *= buttonTextScale;
	}
	
	Transform _topMenu;
	Vector3 _topMenuPosition;
	/// <summary>
	/// Tracks whether the top menu sits at its rest position, so appear and close never stack a
	/// second slide in the same direction.
	/// </summary>
	bool _topMenuOnPlace;
	
	/// <summary>
	/// The top menu drops from 500 units above over 1.2 seconds only if it is off place. The promo
	/// buttons are reset to y 375 and 200 and slide in from x -500 on every call.
	/// </summary>
	public void PlayAppearAnimation() {
		if (!_topMenuOnPlace) {
			_topMenu.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(_topMenuPosition + new Vector3(0, 500, 0), _topMenuPosition, 0f, 1.2f, Interpolators.EasingType.QuinticOut).Play();
			_topMenuOnPlace = true;
		}

		if (_getMoreGamesButton) {
			Util.SetLocalY(_getMoreGamesButton.gameObject.transform, 375);
		}
		Util.GetOrAddComponent<UIAnimationMoveHere>(_getMoreGamesButton.gameObject).Setup(-500, 0, 0, 1.2f, Interpolators.EasingType.QuinticOut).Play();

		if (_getMoreGoldButton) {
			Util.SetLocalY(_getMoreGoldButton.gameObject.transform, 200);
		}
		Util.GetOrAddComponent<UIAnimationMoveHere>(_getMoreGoldButton.gameObject).Setup(-500, 0, 0, 1.2f, Interpolators.EasingType.QuinticOut).Play();
	}
	
	/// <summary>
	/// Mirror of the appear slide, moving the top menu 500 units up.
	/// </summary>
	public void PlayCloseAnimation() {
		if (_topMenuOnPlace) {
			_topMenu.gameObject.AddComponent<UIAnimationMoveAbsolute>().Setup(_topMenuPosition, _topMenuPosition + new Vector3(0, 500, 0), 0f, 1.2f, Interpolators.EasingType.QuinticOut).Play();
			_topMenuOnPlace = false;
		}
	}

	/// <summary>
	/// Worked example at w = 2048: xpBarWidth is 1792 and the XP bar is 1611.1 wide at x -764.3.
	/// The energy line is 830 wide, and the energy bar is min(510, 790) = 510 at x -151. The label
	/// sits at -265, and the energy block at -351.
	/// </summary>
	protected override void OnLayout() {
		float w = UIUtil.ScreenWidth();
		
		float xpBarWidth = w - sideMargin * 2;
		
		float barsWidth = xpBarWidth - xpBarRightMargin - xpBarLeftMargin;
		_xpBar.SetWidth(barsWidth);
		Util.SetLocalX(_xpBar.transform, -0.5f*xpBarWidth + xpBarLeftMargin);

		UIUtil.SetWidth(_xpLine, xpBarWidth);

		
		float energyBarWidth = xpBarWidth - energyBlockLeftMargin - energyBlockRightMargin;
		
		UIUtil.SetWidth(_energyLine, energyBarWidth);
		
		// Capped at 790 so very wide screens don't stretch the bar.
		_energyBar.SetWidth(Mathf.Min(energyBarWidth - energyLabelSpace - energyBlockMarginLeft - energyBlockMarginRight, 790f));
		
		Util.SetLocalX(_energyLabel.cachedTransform, -0.5f*energyBarWidth + 114 + energyBlockMarginLeft);
		Util.SetLocalX(_energyBar.transform, -0.5f*energyBarWidth + energyLabelSpace + energyBlockMarginLeft);
		
		Util.SetLocalX(_energyBlock, -0.5f*xpBarWidth + energyBarWidth * 0.5f + energyBlockLeftMargin);
		
		Util.SetLocalX(_levelLabel.cachedTransform, -0.5f * xpBarWidth + levelLabelMargin);
		
		// The currency labels and plus button are anchored from the right edge, and the back
		// button from the left.
		Util.SetLocalX(_rpLabel.cachedTransform, w/2 - rpLabelOffset);
		Util.SetLocalX(_scLabel.cachedTransform, w/2 - scLabelOffset);
		Util.SetLocalX(_hcLabel.cachedTransform, w/2 - hcLabelOffset);

		Util.SetLocalX(_plusButton.cachedTransform, w/2 - plusButtonOffset);
		Util.SetLocalX(_backButton.cachedTransform, -w/2 + energyButtonOffset);
	}
	
	/// <summary>
	/// These subscriptions are paired with the removals in OnDeactivate.
	/// </summary>
	protected override void OnActivate() {
		PlayAppearAnimation();
		
		Singleton.events.onSoftCurrencyChanged += OnStatsChange;
		Singleton.events.onHardCurrencyChanged += OnStatsChange;
		Singleton.events.onRpChanged += OnStatsChange;
		
		
		UpdatePlayerInfo();
	}
	
	protected override void OnDeactivate() {
		// Skips unsubscribing when the singleton no longer exists.
		if (Singleton.Exists()) {
			Singleton.events.onSoftCurrencyChanged -= OnStatsChange;
			Singleton.events.onHardCurrencyChanged -= OnStatsChange;
			Singleton.events.onRpChanged -= OnStatsChange;
		}
	}
	
	/// <summary>
	/// Two overloads let one method name subscribe to events with int or float arguments. The
	/// values are ignored and everything is re-read from stats.
	/// </summary>
	void OnStatsChange(int before, int now) {
		UpdatePlayerInfo();
	}
	
	void OnStatsChange(float before, float now) {
		UpdatePlayerInfo();
	}
	
	void UpdatePlayerInfo() {
		StatsSave.Controller stats = Singleton.playerInfo.stats;

		float minutesLeft = stats.MinutesLeftTillMaxEnergy();
		string timeString = new DateTime(TimeSpan.FromMinutes(minutesLeft).Ticks).ToString("H:mm:ss");
		
		// Level, currency and XP come straight from the saved stats. Energy is left to Update.
		_levelLabel.text = Strings.GetStringFormat("lvl {0}", stats.level);
		_rpLabel.text = UIUtil.FormatRpCurrencyString(stats.rp, true);
		_scLabel.text = UIUtil.FormatScCurrencyString(stats.softCurrency, true);
		_hcLabel.text = UIUtil.FormatHcCurrencyString(stats.hardCurrency, true);
		_xpBar.progressValue = stats.levelProgress;
		
		// Runs a reward query on every refresh, including each currency or RP change.
		QueryRewards();
	}
	
	void SetEnergy(float energy, float maxEnergy) {
		// Shows the symbol, then floored energy and max. For example, 7.6 of 10 gives the symbol
		// followed by "7/10" and a fill of 0.76. A max of zero gives a float infinity or NaN
		// instead of an exception.
		_energyLabel.text = string.Format("{2}{0:0}/{1}", Mathf.FloorToInt(energy), Mathf.FloorToInt(maxEnergy), UIUtil.EnSymbol);
		_energyBar.progressValue = energy / maxEnergy;
	}

	public UIAnimation energySpendAnim;

	
	/// <summary>
	/// Replaces any earlier finish callback each time it plays.
	/// </summary>
	public void PlayEnergySpend(Action onFinish) {
		energySpendAnim.onFinish = onFinish;
		energySpendAnim.Play();
	}
	
	void Update() {
		StatsSave.Controller stats = Singleton.playerInfo.stats;
		
		// Update gui for real-time regeneration
		if (Mathf.Abs(_cachedEnergy - stats.energy) > float.Epsilon) {
			// At 60 fps t is about 0.17. With cached energy 5 and stored 8, the next value is
			// about 5.5. Mathf.Lerp clamps t to 1, so at 10 fps or slower it snaps straight to the
			// stored value.
			_cachedEnergy = Mathf.Lerp(_cachedEnergy, stats.energy, Time.deltaTime * 10);
			
			SetEnergy(_cachedEnergy, stats.maxEnergy);
		}

		// Checked every frame, so the block appears as soon as server time becomes unavailable.
		_timeErrorBlock.gameObject.SetActive(!Util.IsServerTimeAvailable());
		
		// On Amazon builds the next check runs later in the same frame and overrides this with the
		// signed-in state.
		if (Tutorial.IsRunning()) {
			HomeScreen.SignInSetActive(false);
		}
        if (AJavaTools.Properties.IsBuildAmazon())
        {
            HomeScreen.SignInSetActive(Zenmetor.Plugins.ASocial.Amazon.IsSignedIn());
        }
	}

	/// <summary>
	/// Missing buttons are skipped rather than dereferenced.
	/// </summary>
	public void SetPRButtonsVisible(bool visible) {
		if (_getMoreGoldButton != null) {
			_getMoreGoldButton.gameObject.SetActive(visible);
		}
		if (_getMoreGamesButton != null) {
			_getMoreGamesButton.gameObject.SetActive(visible);
		}
	}
}
