/*
 * Runs a popup where the player spends an optional amount of RP on top of an upgrade node's fixed
 * price to raise the odds that the upgrade attempt succeeds. One progress value from 0 to 1 drives
 * the whole popup. The slider, the plus and minus clicks and held-button acceleration all write
 * the slider, and the slider's change handler calls SetProgress, which clamps the value and
 * derives the RP cost, the success chance, the description text and the colours. Init must receive
 * a plate before any progress is set, because progressStep, optionalPrice and SetProgress all read
 * _plate.node. OnAttempt checks both costs, rolls the chance, spends, records the attempt and then
 * completes or fails the plate before closing.
 */
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Попап, который отображает успех апгрейда при прокачке через удачу.
/// </summary>
public class ChanceUpgradePopup : NUIPopup
{
    public static ChanceUpgradePopup Open()
    {
        return NUIWindow.Open<ChanceUpgradePopup>();
    }

    private UIPopupTitle _title;
    private UISimpleButton _minusButton;
    private UISimpleButton _plusButton;
    private UILabel _rpLabel;
    private UILabel _leftBarLabel;
    private UILabel _descrLabel;
    private UIAnimationTypingText _animDescrLabel;
    private UILabel _formulaLabel;
    private UIMainButton _attemptButton;
    private UISimpleSlider _slider;
    private UIBaseButton _closeButton;
    private UpgradeTreeNodePlate _plate;
    /// <summary>
    /// Fraction from 0 to 1 of the node's maximum optional RP that the player has chosen, kept
    /// clamped by SetProgress.
    /// </summary>
    private float _progress;
    /// <summary>
    /// Signed rate, in progress per second, that builds up while the plus or minus button is held.
    /// </summary>
    private float _changeSpeed;
    /// <summary>
    /// Bounds of the chance band whose description is currently shown; starting at -1 makes the
    /// first SetProgressTextDescription call with a non-negative chance look up its text.
    /// </summary>
    private float _minValue = -1;
    private float _maxValue = -1;

    private void Awake()
    {
        GetComponent(ref _title, "PopupTitle");
        GetComponent(ref _minusButton, "CenterBlock/MinusButton");
        GetComponent(ref _plusButton, "CenterBlock/PlusButton");
        GetComponent(ref _rpLabel, "CenterBlock/RpLabel");
        GetComponent(ref _descrLabel, "CenterBlock/DescLabel");
        GetComponent(ref _slider, "BarBlock/Slider");
        GetComponent(ref _leftBarLabel, "BarBlock/LeftLabel");
        GetComponent(ref _formulaLabel, "CostBlock/FormulaLabel");
        GetComponent(ref _attemptButton, "AttemptButton");
        GetComponent(ref _closeButton, "CloseButton");

        _plusButton.SetText("+");
        _minusButton.SetText("-");

        _attemptButton.onClick += OnAttempt;
        _closeButton.onClick += Close;
        _descrLabel.text = Strings.GetString("Chance of success");
        // The typing animation is kept rather than destroyed on finish, so it can be stopped and
        // replayed each time the band text changes.
        _animDescrLabel = Util.GetOrAddComponent<UIAnimationTypingText>(_descrLabel.gameObject);
        _animDescrLabel.destroyOnFinish = false;
        _animDescrLabel.Setup(0f, 0.4f, Interpolators.EasingType.Linear);
    }

    private void Start()
    {
        _title.SetText(
            Strings.GetStringFormat(
                "SPEND {0} TO INCREASE CHANCE OF SUCCESS",
                UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + UIUtil.ToNGUIString(Color.white)),
            35);

        _minusButton.background.color = Singleton.nui.colors.mainButtonNegative;
        _plusButton.background.color = Singleton.nui.colors.mainButtonPositive;
        _attemptButton.SetWidth(440f);
        _attemptButton.SetStyle(UIMainButton.Style.Positive);
        _attemptButton.SetText(Strings.GetString("ATTEMPT"));
        _slider.onValueChanged += (v) => { SetProgress(v); };
        // Each click moves the slider by one progressStep from the current progress, and clamping
        // happens later in SetProgress.
        _plusButton.onClick += () => { _slider.progressValue = _progress + progressStep; };
        _minusButton.onClick += () => { _slider.progressValue = _progress - progressStep; };
    }

    private void Update()
    {
        // Holding plus takes precedence over minus, and releasing both resets the speed to zero at
        // once.
        if (_plusButton.isPressed)
        {
            _changeSpeed += Time.deltaTime * 0.1f;
        }
        else if (_minusButton.isPressed)
        {
            _changeSpeed -= Time.deltaTime * 0.1f;
        }
        else
        {
            _changeSpeed = 0f;
        }
        // Speed grows by 0.1 per second, so the slider only starts moving after a button has been
        // held for about 0.3 seconds; a single short click leaves the speed below the threshold.
        if (Mathf.Abs(_changeSpeed) > 0.03f)
        {
            _slider.progressValue = _progress + _changeSpeed * Time.deltaTime;
        }
    }

    public void Init(UpgradeTreeNodePlate plate)
    {
        _plate = plate;
        // Starts with no optional RP spent, so the cost is zero and the chance is the node's
        // minimum.
        SetProgressForce(0f);
        isRPAffectSuccessChance = true;
        Singleton.events.onGameFeatureAppeared.Invoke(Events.GameFeature.BreakthroughPopup);

        var _textChangeState = "LOW";
        // The loop picks the entry with the smallest chance strictly above the node's minimum
        // success chance, with 200 acting as the starting upper bound. For example, with entries
        // at 30, 60 and 90 and a minimum of 45, the label uses the stateTextId of the 60 entry; if
        // no entry qualifies, it keeps "LOW".
        float delta = 200;
        foreach (var obj in Singleton.data.breakthroughText)
        {
            BreakthroughChancesText breakthroughData = obj.Value;
            if (_plate.node.successChanceMin < breakthroughData.chance && delta > breakthroughData.chance)
            {
                _textChangeState = breakthroughData.stateTextId;
                delta = breakthroughData.chance;
            }
        }

        _leftBarLabel.text = Strings.GetString(_textChangeState);
    }

    /// <summary>
    /// Если данная опция будет включена, то более дорогие улучшения будут давать больший шанс на успех.
    /// </summary>
    public bool isRPAffectSuccessChance { get; set; }

    public int maxOptionalPrice { get { return _plate.node.optionalPrice; } }

    /// <summary>
    /// Slightly more than one RP's worth of progress, so that a click changes the rounded cost by
    /// at least 1. For example, with a price of 50 the step is 0.0202, and Lerp(0, 50, 0.0202) is
    /// 1.01, which rounds to 1.
    /// </summary>
    public float progressStep { get { return 1.01f / _plate.node.optionalPrice; } }

    /// <summary>
    /// Rounds the interpolated cost; for example, with a price of 200 and progress 0.37, the cost
    /// is 74.
    /// </summary>
    public int optionalPrice { get { return Mathf.RoundToInt(Mathf.Lerp(0, _plate.node.optionalPrice, _progress)); } }

    public void SetProgressForce(float progress)
    {
        _slider.progressValue = progress;
        SetProgress(progress);
    }

    public void SetProgress(float progress)
    {
        _progress = Mathf.Clamp01(progress);
        _rpLabel.text = UIUtil.ToNGUIString(UIUtil.RpColor) + UIUtil.RpSymbol + "\n" + optionalPrice;
        // The chance is interpolated between the node's minimum and maximum success chances, while
        // the colour follows the raw slider fraction.
        SetProgressTextDescription(Mathf.Lerp(_plate.node.successChanceMin, _plate.node.successChanceMax, _progress), _progress);
        _formulaLabel.text = string.Format("{0} + {1}", UIUtil.FormatCurrencyString(_plate.node.price1, _plate.node.currency1, useSignAbove1000: true), UIUtil.FormatRpCurrencyString(optionalPrice, useSignAbove1000: true));
    }

    void OnAttempt()
    {
        StatsSave.Controller stats = Singleton.playerInfo.stats;

        // RP is checked before the main currency, and either shortage shows a message and returns
        // before anything is spent.
        if (! stats.IsEnoughRP(optionalPrice))
        {
            Singleton.nui.ShowNotEnoughMoney("rp", optionalPrice);
            return;
        }

        if (! stats.IsEnoughMoney(_plate.node.currency1, _plate.node.price1))
        {
            Singleton.nui.ShowNotEnoughMoney(_plate.node.currency1, _plate.node.price1);
            return;
        }

        if (Singleton.playerInfo.weapons.HasWeapon(_plate.entityId))
        {
            GQuestWrapper.Instance.WeaponUpgrade = true;
            Debug.Log("LORROVIA --> swapping weapon flag --> true");
        }
        else
        {
            GQuestWrapper.Instance.WeaponUpgrade = false;
            Debug.Log("LORROVIA --> swapping weapon flag --> false");
        }
        
        // Same interpolation as in SetProgress, so the rolled chance matches what the popup
        // displayed.
        float realPercentOfSuccess = Mathf.Lerp(_plate.node.successChanceMin, _plate.node.successChanceMax, _progress);
        Debug.Log("Real chance:" + realPercentOfSuccess);
        // When isRPAffectSuccessChance is false, the attempt always succeeds.
        bool success = isRPAffectSuccessChance ? Util.Chance(realPercentOfSuccess) : true;
        GameAnalytics.LogBreakthroughNodeOutcome("BT_" + _plate.entityId + "_" + _plate.node.nodeId, success);

        stats.SpendRP(optionalPrice, _plate.entityId, "BT_" + _plate.entityId + "_" + _plate.node.nodeId);
        
        stats.SpendMoney(_plate.node.currency1, _plate.node.price1, _plate.entityId, "BT_" + _plate.entityId + "_" + _plate.node.nodeId, "DEBIT_IN_APP_PURCHASE");

        UpgradesSave.Controller upgrades = Singleton.playerInfo.upgrades;
        // An upgrade record is created if none exists, and the attempt is recorded whether or not
        // it succeeds.
        UpgradesSave.Upgrade upgrade = upgrades.GetUpgrade(_plate.entityId, _plate.node);
        if (upgrade == null)
        {
            upgrade = upgrades.InitUpgrade(_plate.entityId, _plate.node);
        }
        if (upgrade != null)
        {
            upgrade.Attempt();
        }

        if (success)
        {
            _plate.FreeInstantUpgrade();
        }
        else
        {
            _plate.PlayUpgradeFail();
        }
        Close();
    }

    public void SetProgressTextDescription(float progress, float colorProgress)
    {

        // The text lookup only reruns when the chance leaves the cached band (_minValue,
        // _maxValue]; colours update on every call.
        if (progress <= _minValue || progress > _maxValue)
        {
            string state = string.Empty;
            float progressMin = 0;

            _minValue = 0;
            _maxValue = 200;

            // Picks the entry with the smallest chance above progress, and takes the lower bound
            // from the entry visited just before it. The bands line up only when entries come in
            // ascending chance order. For example, with entries at 30, 60 and 90 and progress 45,
            // the band becomes 30 to 60 and uses the 60 entry's textId.
            foreach (var pair in Singleton.data.breakthroughText)
            {
                BreakthroughChancesText breakthroughText = pair.Value;
                if (progress < breakthroughText.chance && _maxValue > breakthroughText.chance) 
                {
                    _maxValue = breakthroughText.chance;
                    _minValue = progressMin;
                    state =  breakthroughText.textId;
                }
                progressMin = breakthroughText.chance;
            }

            _animDescrLabel.Stop();
            // If no entry lies above the chance, the default text is shown and the band stays 0 to
            // 200.
            _descrLabel.text = !string.IsNullOrEmpty(state) ? Strings.GetString(state) : Strings.GetString("Chance of success");
            _animDescrLabel.Play();
        }

        _descrLabel.color = Color.Lerp(Color.red, Color.green, colorProgress);
        _slider.SetColor(Color.Lerp(Color.red, Color.green, colorProgress));
    }
}
