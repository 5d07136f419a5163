/*
 * Base for a clickable plate that shows one upgrade tree node for one entity and drives buying or
 * finishing that node's upgrade. Init stores the node, entity id and per-type settings, then
 * derives the plate's State from the player's saved upgrade record and the node's own lock and
 * completion checks. Subclasses react to each change through OnStateChanged. Buy routes a click by
 * State: an Available node is paid for and started, except that breakthrough nodes at the first
 * price open a chance popup instead, and an Upgrading node is finished for the "hard" currency.
 * Each path that completes an upgrade checks the shared quest flags for a fully upgraded tree,
 * then refreshes State.
 */
using Zenmetor.Localization;
using Zenmetor.SoundManager;
using UnityEngine;

public abstract class UpgradeTreeNodePlate : NUIElement
{
    /// <summary>
    /// UpdateState resolves these in a fixed order: a completed record wins, then a started
    /// continuous record, then the node's lock check, then its completion check.
    /// </summary>
    public enum State
    {
        Locked,
        Available,
        Upgrading,
        Upgraded
    }

    /// <summary>
    /// justCompleted and justFailed are set by breakthrough animation callbacks; selecting the
    /// plate clears all three flags.
    /// </summary>
    public bool justCompleted;
    public bool justFailed;
    public bool justSuccess;
    protected UISprite _back;
    protected UISprite _selection;
    protected UISprite _outline;
    private UIBaseButton _button;
    /// <summary>
    /// Captured once in Awake so the selection scale tween and UpdateVisual can return the
    /// selection sprite to its authored size.
    /// </summary>
    protected Vector3 _selectionOriginalScale;
    private UIAnimationScaleAbsolute _selectionScaleAnim;
    private UIAnimationAlpha _selectionAlphaAnim;
    /// <summary>
    /// Optional alpha animation already present on the selection object; it may be null and is
    /// checked before every use.
    /// </summary>
    private UIAnimation _selectionBreathAnim;
    /// <summary>
    /// Last saved record found by UpdateState; it stays null until a record exists and is not
    /// cleared if a later lookup finds none.
    /// </summary>
    protected UpgradesSave.Upgrade _upgrade;
    protected UpgradeNodesSettings _settings;
    protected UpgradeNodesSettings.UpgradeTypeSetting _setting;
    /// <summary>
    /// Raised with this plate when its button is clicked; the handler wired in Awake skips the call
    /// when nothing is attached.
    /// </summary>
    public System.Action<UpgradeTreeNodePlate> onClick;
    private UIAnimation _selecteedAnim;
    /// <summary>
    /// Starts true so the false assignment in Init gets past the equality guard in the setter and
    /// runs the deselect path.
    /// </summary>
    private bool _selected = true;

    public UpgradeTreeData.NodeData node { get; private set; }
    public string entityId { get; private set; }
    public bool stateChanged { get; set; }
    /// <summary>
    /// Comes from the per-type setting, so it is only valid after Init has looked that setting up.
    /// </summary>
    public float scale { get { return this._setting.scale; } }
    /// <summary>
    /// Back sprite width times the type scale, e.g. a 200-unit back at scale 0.5 gives 100.
    /// </summary>
    public float width { get { return UIUtil.GetWidth(this._back) * this.scale; } }
    /// <summary>
    /// Written only by UpdateState; before its first run it holds the enum default, Locked.
    /// </summary>
    public UpgradeTreeNodePlate.State state { get; private set; }

    protected abstract void OnStateChanged(bool fromInit);
    public abstract bool IsBreakthroughNode();
    public abstract string GetDescription();

    public UpgradesSave.Upgrade GetUpgrade()
    {
        return this._upgrade;
    }

    /// <summary>
    /// True only while a saved record exists whose completion animation has not yet been marked as
    /// played.
    /// </summary>
    public bool ShouldPlayComplete()
    {
        return this._upgrade != null && !this._upgrade.completePlayed;
    }

    protected virtual void Awake()
    {
        // Child sprites are found by name, so the plate object must contain Back, Selection and
        // Outline children.
        this.GetComponent<UISprite>(ref this._back, "Back");
        this.GetComponent<UISprite>(ref this._selection, "Selection");
        this.GetComponent<UISprite>(ref this._outline, "Outline");
        this.stateChanged = false;
        this._selectionOriginalScale = this._selection.cachedTransform.localScale;
        // Read before the two AddComponent calls below, so it finds an alpha animation authored on
        // the object rather than the one added next.
        this._selectionBreathAnim = this._selection.gameObject.GetComponent<UIAnimationAlpha>();
        this._selectionScaleAnim = this._selection.gameObject.AddComponent<UIAnimationScaleAbsolute>();
        this._selectionAlphaAnim = this._selection.gameObject.AddComponent<UIAnimationAlpha>();
        // Both tweens are kept after finishing because the selected setter sets them up again and
        // replays them on every change.
        this._selectionScaleAnim.destroyOnFinish = false;
        this._selectionAlphaAnim.destroyOnFinish = false;
        this._button = this.GetComponent<UIBaseButton>();
        this._button.onClick += () =>
        {
            if(this.onClick != null)
                this.onClick(this);
        };
    }

    /// <summary>
    /// Must run after Awake, since the selected setter and the Stop call below use the tweens
    /// created there.
    /// </summary>
    public virtual void Init(UpgradeTreeData.NodeData node_, string entity, UpgradeNodesSettings settings)
    {
        this.node = node_;
        this.entityId = entity;
        this._settings = settings;
        // The per-type setting must be in place before UpdateVisual and the scale and width
        // properties read it.
        this._setting = this._settings.GetSetting(this.node.GetUpgradeType());
        // With _selected starting true this takes the deselect path: a 1 to 0 fade of the
        // selection and a stop of the outline animation.
        this.selected = false;
        // Stops the fade the deselect just started, so the selection stays at whatever alpha it
        // has when the plate is set up.
        this._selectionAlphaAnim.Stop();
        // fromInit true makes OnStateChanged run even when the computed State equals the previous
        // one.
        UpdateState(true);
        UpdateVisual();
    }

    public virtual bool CanBeSelected()
    {
        return true;
    }

    public bool selected
    {
        get
        {
            return this._selected;
        }

        set
        {
            // Repeated assignments of the same value are ignored, so running tweens are not
            // restarted.
            if(this._selected == value)
                return;

            if(_selectionBreathAnim != null)
                _selectionBreathAnim.Stop();
            _selected = value;

            // Fades the selection sprite from 0 to 1 when selecting and from 1 to 0 when
            // deselecting, over 0.4 seconds.
            this._selectionAlphaAnim.Setup(_selected ? 0 : 1, _selected ? 1 : 0, 0, 0.4f, Interpolators.EasingType.Linear);
            _selectionAlphaAnim.Play();
            if(_selected)
            {
                justCompleted = false;
                justFailed = false;
                justSuccess = false;
                // Inside this branch the selection shrinks from 2.1 times its authored scale back
                // to its authored scale over 0.4 seconds.
                this._selectionScaleAnim.Setup(_selectionOriginalScale * (_selected ? 2.1f : 1f), _selectionOriginalScale * (_selected ? 1f : 2.1f), 0, 0.4f, Interpolators.EasingType.ExponentialOut);
                this._selectionScaleAnim.Play();
                if(_selectionBreathAnim != null)
                {
                    // The breathing animation waits 0.5 seconds, so it starts just after the
                    // 0.4-second intro tweens end.
                    _selectionBreathAnim.delayBeforeStart = 0.5f;
                    _selectionBreathAnim.Play();
                }
            }
            // Selecting plays the outline animation; deselecting stops it and reapplies the
            // resting visuals.
            PlaySelecteed(!_selected);
        }
    }

    public void Buy1()
    {
        Buy(true);
    }

    public void Buy2()
    {
        Buy(false);
    }

    public virtual void Buy(bool firstPrice)
    {
        if(this.state == UpgradeTreeNodePlate.State.Available)
        {
            // Only one node per entity may be in progress at a time; the check uses the entity's
            // count of upgrades in process.
            if(Singleton.playerInfo.upgrades.GetUpgradesInProcessCount(this.entityId) > 0)
            {
                Singleton.nui.ShowInfoPopup(Strings.GetString("You must finish researching other node."));
            }
            else if(IsBreakthroughNode() && firstPrice)
            {
                // A breakthrough node at the first price only checks funds here; the chance popup
                // takes the purchase from there.
                if(CheckEnoughRunUpgradeMoney(firstPrice))
                {
                    ChanceUpgradePopup popup = ChanceUpgradePopup.Open();
                    popup.Init(this);
                }
            }
            else
            {
                // The second price on a breakthrough node, and either price on any other node,
                // pays and starts the upgrade directly.
                TryRunUpgrade(firstPrice);
            }
        }
        else if(this.state == UpgradeTreeNodePlate.State.Upgrading)
        {
            // Tapping a node that is Upgrading finishes it at once for the hard currency, with no
            // confirmation popup.
            InstantUpgrade();
        }
        // State is refreshed after every branch, including the popup branch where nothing has
        // changed yet.
        UpdateState();
    }

    private bool CheckEnoughRunUpgradeMoney(bool firstPrice)
    {
        StatsSave.Controller stats = Singleton.playerInfo.stats;
        // Uses the same currency and price pair that TryRunUpgrade spends, and shows the shortfall
        // popup when funds are short.
        string currencyId = firstPrice ? this.node.currency1 : this.node.currency2;
        int price = firstPrice ? this.node.price1 : this.node.price2;
        bool hasEnough = stats.IsEnoughMoney(currencyId, price);
        if(!hasEnough)
            Singleton.nui.ShowNotEnoughMoney(currencyId, price);
        return hasEnough;
    }

    private bool CheckEnoughInstantUpgradeMoney()
    {
        StatsSave.Controller stats = Singleton.playerInfo.stats;
        bool hasEnough = stats.IsEnoughMoney("hard", this.node.instantHC);
        if(!hasEnough)
            Singleton.nui.ShowNotEnoughMoney("hard", this.node.instantHC);
        return hasEnough;
    }

    private void ShowInstantUpgradePopup()
    {
        // Confirmation dialog whose Yes label shows the instant price and whose Yes action calls
        // InstantUpgrade.
        InfoPopup infoPopup = InfoPopup.Open();
        infoPopup.Init(Strings.GetString("Info"), Strings.GetString("Would like to instant upgrade?"));
        infoPopup.AddButton(string.Format("{0} ({1} {2})", Strings.GetString("Yes"), node.instantHC, Strings.GetString("HC")), UIMainButton.Style.Positive, new System.Action(InstantUpgrade));
        infoPopup.AddButton("No");
    }

    private bool CanRun(bool firstPrice)
    {
        // Timed upgrades bought at the first price need server time; second-price or zero-time
        // upgrades skip that check.
        if(this.node.upgradeTime > 0 && firstPrice &&
                                     !Util.IsServerTimeAvailable())
        {
            Singleton.nui.ShowTimeErrorPopup();
            return false;
        }
        return CheckEnoughRunUpgradeMoney(firstPrice);
    }

    private void TryRunUpgrade(bool firstPrice)
    {
        StatsSave.Controller stats = Singleton.playerInfo.stats;
        if(!this.CanRun(firstPrice))
            return;
        // Money is taken from the chosen pair before the upgrade starts; the node name and label
        // form the spend description.
        stats.SpendMoney(firstPrice ? this.node.currency1 : this.node.currency2, firstPrice ? this.node.price1 : this.node.price2, this.node.name + " " + this.node.label, "Upgrade", "DEBIT_IN_APP_PURCHASE");
        RunUpgrade(firstPrice);
    }

    private void RunUpgrade(bool firstPrice)
    {
        string currencyId = firstPrice ? this.node.currency1 : this.node.currency2;
        // Paying in the hard currency completes the node at once; any other currency starts a
        // timed run.
        if(currencyId == "hard")
            this.node.CompleteUpgrade(this.entityId, true);
        else
            this.node.RunUpgrade(this.entityId);

        // HasBeenUpgraded is a shared quest flag; it is reset at the end of this block, so the
        // full-upgrade check runs once per setting of the flag.
        if(GQuestWrapper.Instance.HasBeenUpgraded)
        {
            // WeaponUpgrade chooses between the suit or costume check and the weapon check, and
            // the weapon check also requires a tier 3 weapon.
            if(!GQuestWrapper.Instance.WeaponUpgrade)
            {
                // The player entity is compared with the maximum of the stats tree; any other
                // non-weapon entity uses its costume's tree.
                if(this.entityId == "player")
                {
                    if(Singleton.playerInfo.upgrades.GetSuitUpgradesLevel() == Singleton.data.upgradeTrees["stats"].GetMaxUpgrade<UpgradeTreeData.StatNodeData>().summedNodes)
                        GQuestWrapper.Instance.QuestEventOccured("suit_full_upgrade", 1);
                }
                else if(Singleton.playerInfo.upgrades.GetSummaryCostumeUpgrade(this.entityId).summedNodes == Singleton.data.upgradeTrees[Singleton.data.costumes[this.entityId].upgradeTreeId].GetMaxUpgrade<UpgradeTreeData.CostumeNodeData>().summedNodes)
                    GQuestWrapper.Instance.QuestEventOccured("suit_full_upgrade", 1);
            }
            else if(GQuestWrapper.Instance.WeaponUpgrade && Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade(this.entityId).summedNodes == Singleton.data.upgradeTrees[Singleton.data.weapons[this.entityId].upgradeTreeId].GetMaxUpgrade<UpgradeTreeData.WeaponNodeData>().summedNodes && Singleton.data.weapons[this.entityId].tier == 3)
                GQuestWrapper.Instance.QuestEventOccured("weapon_full_upgrade", 1);
            GQuestWrapper.Instance.HasBeenUpgraded = false;
        }
        // Refreshes so the plate shows the started or completed run.
        UpdateState();
    }

    public virtual void PlayUpgradeFail()
    {
    }

    private void InstantUpgrade()
    {
        // If hard currency is short, the only effect is the shortfall popup.
        if(!this.CheckEnoughInstantUpgradeMoney())
            return;
        Singleton.playerInfo.stats.SpendMoney("hard", this.node.instantHC, "InstantUpgrade", this.entityId + "_node" + this.node.nodeId, "DEBIT_IN_APP_PURCHASE");
        // Passes true, as the hard-currency run path does; FreeInstantUpgrade passes false.
        this.node.CompleteUpgrade(this.entityId, true);

        // Same full-upgrade quest check as in RunUpgrade.
        if(GQuestWrapper.Instance.HasBeenUpgraded)
        {
            if(!GQuestWrapper.Instance.WeaponUpgrade)
            {
                if(this.entityId == "player") {
                    if(Singleton.playerInfo.upgrades.GetSuitUpgradesLevel() == Singleton.data.upgradeTrees["stats"].GetMaxUpgrade<UpgradeTreeData.StatNodeData>().summedNodes)
                        GQuestWrapper.Instance.QuestEventOccured("suit_full_upgrade", 1);
                }
                else if(Singleton.playerInfo.upgrades.GetSummaryCostumeUpgrade(this.entityId).summedNodes == Singleton.data.upgradeTrees[Singleton.data.costumes[this.entityId].upgradeTreeId].GetMaxUpgrade<UpgradeTreeData.CostumeNodeData>().summedNodes)
                    GQuestWrapper.Instance.QuestEventOccured("suit_full_upgrade", 1);
            }
            else if(GQuestWrapper.Instance.WeaponUpgrade && Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade(this.entityId).summedNodes == Singleton.data.upgradeTrees[Singleton.data.weapons[this.entityId].upgradeTreeId].GetMaxUpgrade<UpgradeTreeData.WeaponNodeData>().summedNodes && Singleton.data.weapons[this.entityId].tier == 3)
                GQuestWrapper.Instance.QuestEventOccured("weapon_full_upgrade", 1);
            GQuestWrapper.Instance.HasBeenUpgraded = false;
        }

        UpdateState();
    }

    public void FreeInstantUpgrade()
    {
        // Completes the node with no spend and no funds check.
        this.node.CompleteUpgrade(this.entityId, false);

        if(GQuestWrapper.Instance.HasBeenUpgraded)
        {
            if(!GQuestWrapper.Instance.WeaponUpgrade)
            {
                if(this.entityId == "player")
                {
                    if(Singleton.playerInfo.upgrades.GetSuitUpgradesLevel() == Singleton.data.upgradeTrees["stats"].GetMaxUpgrade<UpgradeTreeData.StatNodeData>().summedNodes)
                        GQuestWrapper.Instance.QuestEventOccured("suit_full_upgrade", 1);
                }
                else if(Singleton.playerInfo.upgrades.GetSummaryCostumeUpgrade(this.entityId).summedNodes == Singleton.data.upgradeTrees[Singleton.data.costumes[this.entityId].upgradeTreeId].GetMaxUpgrade<UpgradeTreeData.CostumeNodeData>().summedNodes)
                    GQuestWrapper.Instance.QuestEventOccured("suit_full_upgrade", 1);
            }
            else if(GQuestWrapper.Instance.WeaponUpgrade && Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade(this.entityId).summedNodes == Singleton.data.upgradeTrees[Singleton.data.weapons[this.entityId].upgradeTreeId].GetMaxUpgrade<UpgradeTreeData.WeaponNodeData>().summedNodes && Singleton.data.weapons[this.entityId].tier == 3)
                GQuestWrapper.Instance.QuestEventOccured("weapon_full_upgrade", 1);
            GQuestWrapper.Instance.HasBeenUpgraded = false;
        }

        UpdateState();
    }

    public void UpdateState()
    {
        // Public refresh; OnStateChanged fires only when State actually changes.
        UpdateState(false);
    }

    private void UpdateState(bool fromInit)
    {
        // The previous State is kept to detect a change after the new one is computed.
        UpgradeTreeNodePlate.State state = this.state;
        // A saved record takes priority over the node's own lock and completion checks.
        UpgradesSave.Upgrade upgrade = Singleton.playerInfo.upgrades.GetUpgrade(this.entityId, this.node);
        if(upgrade != null)
        {
            this._upgrade = upgrade;
            // For example, a record that is neither completed nor started, on an unlocked node
            // whose IsCompleted is true, resolves to Upgraded.
            if(upgrade.completed)
                this.state = UpgradeTreeNodePlate.State.Upgraded;
            else if(upgrade.hasBeenStartedContinuous)
                this.state = UpgradeTreeNodePlate.State.Upgrading;
            else if(this.node.IsLocked(this.entityId))
                this.state = UpgradeTreeNodePlate.State.Locked;
            else
                this.state = !this.node.IsCompleted(this.entityId) ? UpgradeTreeNodePlate.State.Available : UpgradeTreeNodePlate.State.Upgraded;
        }
        else if(this.node.IsLocked(this.entityId))
            this.state = UpgradeTreeNodePlate.State.Locked;
        else
            this.state = !this.node.IsCompleted(this.entityId) ? UpgradeTreeNodePlate.State.Available : UpgradeTreeNodePlate.State.Upgraded;
        if(state == this.state && !fromInit)
            return;
        OnStateChanged(fromInit);
    }

    protected virtual void UpdateVisual()
    {
        // Applies the uniform type scale and resets the selection to its authored scale.
        this.cachedTransform.localScale = new Vector3(this._setting.scale, this._setting.scale, this._setting.scale);
        this._selection.cachedTransform.localScale = this._selectionOriginalScale * 1f;
        // The collider size is fixed at 210 by 210 whatever the back sprite's size.
        this._button.boxCollider.size = new Vector3(210f, 210f, 0.0f) * 1f;
    }

    public bool IsUpgraded()
    {
        return this.state == UpgradeTreeNodePlate.State.Upgraded;
    }

    public bool IsUpgrading()
    {
        // _upgrade is non-null here because Upgrading is only ever set from a found record.
        if(this.state == UpgradeTreeNodePlate.State.Upgrading)
            return this._upgrade.IsUpgrading();
        return false;
    }

    protected virtual void Update()
    {
    }

    public virtual void PlayCompleteAnimation()
    {
    }

    public void PlaySelecteed(bool stop)
    {
        // The outline animation with id selecteed is looked up on first use and cached.
        if(_selecteedAnim == null)
            _selecteedAnim = UIAnimationUtil.GetUIAnimationById(_outline, "selecteed");
        if(!stop)
        {
            _selecteedAnim.Play();
            return;
        }
        _selecteedAnim.Stop();
        // Stopping also reapplies the resting visuals so the outline returns to its idle look.
        UpdateVisual();
    }
}
