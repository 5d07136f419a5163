/*
 * Breakthrough variant of the node plate that animates a lock icon, outline, back and blob for
 * failure, completion and becoming available. Each sequence stops and clears the shared _anims
 * list, fills it with lock animations and delayed colour tweens, and hooks the finish of its
 * longest entry. Failure and completion also disable the home back button and the app back key
 * until that finish callback enables them again. The same two sequences start a looping sound that
 * a finish callback, OnDeactivate or OnDestroy ends. OnStateChanged picks the sequence from the
 * new State, and on Init completion replays only when the saved record's completePlayed is still
 * unset.
 */
using System.Collections.Generic;
using Zenmetor.Localization;
using Zenmetor.SoundManager;
using UnityEngine;

public class UpgradeTreeNodePlateBreakthrough : UpgradeTreeNodePlate
{
    /// <summary>
    /// Resting lock materials: lockFull once upgraded, lockEmpty otherwise; UpdateVisual sets them
    /// only while no sequence plays.
    /// </summary>
    public Material lockEmpty;
    public Material lockFull;
    private UITexture _lock;
    private UITexture _lockFx;
    private UISprite _blob;
    private UIPanel _flyDeltaPanel;
    private UILabelCustom _flyDeltaLabel;
    /// <summary>
    /// Animations found on the fly-delta label; Init clears and hides that label.
    /// </summary>
    private UIAnimationList _flyDeltaAnimations;
    /// <summary>
    /// Shared by every sequence; each sequence clears it first, so starting a new one cancels the
    /// last.
    /// </summary>
    private UIAnimationList _anims = new UIAnimationList(8);
    private UIAnimationShaderBTFill _lockFailAnim;
    /// <summary>
    /// Looping sound owned by this plate; finish callbacks and OnDeactivate stop and dispose it,
    /// and OnDestroy disposes it.
    /// </summary>
    private ISoundEffectInstance _iLoopSoundInstance;

    public static UpgradeTreeNodePlateBreakthrough Create()
    {
        return NUIElement.Create<UpgradeTreeNodePlateBreakthrough>();
    }

    protected override void Awake()
    {
        this.GetComponent<UITexture>(ref this._lock, "Lock");
        this.GetComponent<UITexture>(ref this._lockFx, "LockFx");
        this.GetComponent<UISprite>(ref this._blob, "Blob");
        this.GetComponent<UILabelCustom>(ref this._flyDeltaLabel, "Label");
        this._flyDeltaAnimations = new UIAnimationList(2);
        this._flyDeltaAnimations.AddRange(this._flyDeltaLabel.GetComponents<UIAnimation>());
        // Cast to the shader fill type so PlayUpgradeFail can set its duration and threshold; the
        // result is null if the fail animation has another type.
        this._lockFailAnim = UIAnimationUtil.GetUIAnimationById(this._lock, "fail") as UIAnimationShaderBTFill;
        base.Awake();
    }

    protected void OnDestroy()
    {
        // Disposes a loop that is still held when the plate is destroyed partway through a
        // sequence.
        if(_iLoopSoundInstance != null)
            _iLoopSoundInstance.Dispose();
    }

    public override void Init(UpgradeTreeData.NodeData node_, string weapon, UpgradeNodesSettings settings)
    {
        base.Init(node_, weapon, settings);
        this._flyDeltaLabel.text = string.Empty;
        this._flyDeltaLabel.gameObject.SetActive(false);
    }

    protected override void UpdateVisual()
    {
        bool upgraded = this.state == UpgradeTreeNodePlate.State.Upgraded;
        bool available = this.state == UpgradeTreeNodePlate.State.Available;
        // Back, outline colour and lock distinguish only Upgraded from everything else.
        this._back.color = upgraded ? this._settings.btUpgradedColor : this._settings.btLockedColor;
        this._outline.color = upgraded ? this._settings.btUpgradedOutlineColor : this._settings.btAvailableOutlineColor;
        // The outline is shown while Available or Upgraded and hidden while Locked or Upgrading.
        this._outline.alpha = upgraded || available ? 1 : 0;
        // While a sequence runs, its animations own the lock's look, so it is left alone here.
        if(!this._anims.IsPlaying())
        {
            this._lock.material = upgraded ? this.lockFull : this.lockEmpty;
            this._lockFx.alpha = upgraded ? 1 : 0;
        }
        base.UpdateVisual();
    }

    public override bool IsBreakthroughNode()
    {
        return true;
    }

    public override string GetDescription()
    {
        return Strings.GetString("Breakthrough Node");
    }

    public override void PlayUpgradeFail()
    {
        this._anims.StopAndClear();
        // Five paired fail variants: one random index picks a fill duration and its matching end
        // threshold.
        float[] durations = new float[5]
        {
            0.565f,
            0.845f,
            1.125f,
            1.405f,
            1.685f
        };
        float[] thresholds = new float[5]
        {
            0.75f,
            0.56f,
            0.35f,
            0.16f,
            0.03f
        };
        // Random.Range with int bounds excludes the maximum, so the index is 0 to 4.
        int index = Random.Range(0, durations.Length);
        this._lockFailAnim.duration = durations[index];
        this._lockFailAnim.thresholdTo = thresholds[index];
        this._anims.Add(_lockFailAnim);
        // The fail colours start three quarters of the way into the fill plus half a second, e.g.
        // index 0 gives 0.565 × 0.75 + 0.5 ≈ 0.924 seconds.
        float failDelay = durations[index] * 0.75f + 0.5f;
        UIAnimationUtil.GetAllUIAnimationsById(this._lock, "blink", a => this._anims.Add(a));
        // These two tweens play at once toward the upgraded colours and are not in _anims, so
        // GetLongest ignores them.
        this._outline.gameObject.AddComponent<UIAnimationColor>().Setup(this._settings.btAvailableOutlineColor, this._settings.btUpgradedOutlineColor, 0f, 0.5f, Interpolators.EasingType.Linear).Play();
        this._back.gameObject.AddComponent<UIAnimationColor>().Setup(this._settings.btLockedColor, this._settings.btUpgradedColor, 0f, 0.5f, Interpolators.EasingType.Linear).Play();
        // Delayed flash to the failed colour; its finish sets justFailed, colours and plays the
        // blob, ends the loop and plays the failure sound if one exists.
        UIAnimationColor onBlobAnim = this._outline.gameObject.AddComponent<UIAnimationColor>().Setup(this._settings.btUpgradedOutlineColor, this._settings.btFailedColor, 0f, 0.1f, Interpolators.EasingType.Linear);
        onBlobAnim.delayBeforeStart = failDelay;
        onBlobAnim.onFinish = () =>
        {
            this.justFailed = true;
            this._blob.color = this._settings.btFailedColor;
            UIAnimationUtil.PlayAllUIAnimations(this._blob);
            if(this._iLoopSoundInstance != null)
            {
                this._iLoopSoundInstance.Stop();
                this._iLoopSoundInstance.Dispose();
                this._iLoopSoundInstance = null;
            }
            using(ISoundEffect effect = SoundManager.Instance.GetEffect("upgrade_break_failure"))
            {
                if(effect == null)
                    return;
                effect.Play();
            }
        };
        UIAnimationColor unlockBackAnim = this._back.gameObject.AddComponent<UIAnimationColor>().Setup(this._settings.btUpgradedColor, this._settings.btFailedColor, 0f, 0.1f, Interpolators.EasingType.Linear);
        unlockBackAnim.delayBeforeStart = failDelay;
        this._anims.Add(onBlobAnim);
        this._anims.Add(unlockBackAnim);
        // When the longest animation ends, the list is cleared, stateChanged is set, the resting
        // visuals return and back navigation comes back.
        this._anims.GetLongest().onFinish = () =>
        {
            this._anims.StopAndClear();
            this.stateChanged = true;
            this.UpdateVisual();
            EnableBackButton();
        };
        this._anims.Play();
        // Back navigation stays blocked until the finish callback above runs.
        DisableBackButton();
        using(ISoundEffect soundEffect = SoundManager.Instance.GetEffect("upgrade_break_loop"))
        {
            this._iLoopSoundInstance = soundEffect.SpawnInstance();
            this._iLoopSoundInstance.Play();
        }
    }

    protected override void OnStateChanged(bool fromInit)
    {
        // Upgrading and Locked trigger no animation here.
        if(this.state == UpgradeTreeNodePlate.State.Available)
            this.PlayBecomeAvailable();
        else if(this.state == UpgradeTreeNodePlate.State.Upgraded)
        {
            // Outside Init every change to Upgraded animates; during Init only a record whose
            // completion has not been played does.
            if(!fromInit || this.ShouldPlayComplete())
                this.PlayUpgradeComplete();
        }
    }

    private void PlayUpgradeComplete()
    {
        this._anims.StopAndClear();
        // The lock glow plays outside _anims, so it does not decide when the sequence ends.
        UIAnimationUtil.PlayAllUIAnimations(this._lockFx);
        UIAnimationUtil.GetAllUIAnimationsById(this._lock, "complete", a => this._anims.Add(a));
        UIAnimationUtil.GetAllUIAnimationsById(this._lock, "blink", a => this._anims.Add(a));
        this._outline.gameObject.AddComponent<UIAnimationColor>().Setup(this._settings.btAvailableOutlineColor, this._settings.btUpgradedOutlineColor, 0, 0.5f, Interpolators.EasingType.Linear).Play();
        this._back.gameObject.AddComponent<UIAnimationColor>().Setup(this._settings.btLockedColor, this._settings.btUpgradedColor, 0, 0.5f, Interpolators.EasingType.Linear).Play();
        // At the end the blob flashes in the upgraded colour, the resting visuals return,
        // justCompleted is set and the loop sound stops.
        this._anims.GetLongest().onFinish = () =>
        {
            this._blob.color = this._settings.btUpgradedColor;
            UIAnimationUtil.PlayAllUIAnimations(this._blob);
            this._anims.StopAndClear();
            this.stateChanged = true;
            this.UpdateVisual();
            this.justCompleted = true;
            if(this._iLoopSoundInstance != null)
            {
                this._iLoopSoundInstance.Stop();
                this._iLoopSoundInstance.Dispose();
                this._iLoopSoundInstance = null;
            }
            // A record flagged with awarded HP opens a popup whose message is formatted with the
            // fixed value 2.
            if(this._upgrade.hasAwardedHP)
            {
                InfoPopup infoPopup = InfoPopup.Open();
                infoPopup.Init(Strings.GetString("Hooray!"), Strings.GetStringFormat("You've been awarded +{0} HP.", 2f));
                infoPopup.closeButtonEnabled = true;
                infoPopup.AddButton(Strings.GetString("OK"), UIMainButton.Style.Positive, null);
            }
            using(ISoundEffect soundEffect = SoundManager.Instance.GetEffect("upgrade_break_success"))
            {
                if(soundEffect != null)
                    soundEffect.Play();
            }
            this.EnableBackButton();
        };
        this._anims.Play();
        DisableBackButton();
        // Marked as played as soon as the sequence starts, so a later Init will not replay it even
        // if the plate is removed midway.
        if(this._upgrade != null)
            this._upgrade.completePlayed = true;
        using(ISoundEffect soundEffect = SoundManager.Instance.GetEffect("upgrade_break_loop"))
        {
            this._iLoopSoundInstance = soundEffect.SpawnInstance();
            this._iLoopSoundInstance.Play();
        }
    }

    private void DisableBackButton()
    {
        // Toggles both the back button of an active HomeOverlay, when there is one, and the app
        // back key; EnableBackButton undoes both.
        HomeOverlay homeOverlay = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
        if(homeOverlay != null)
            homeOverlay.BackButtonDisabled(true);
        App.DisableBackKey(true);
    }

    private void EnableBackButton()
    {
        HomeOverlay homeOverlay = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>();
        if(homeOverlay != null)
            homeOverlay.BackButtonDisabled(false);
        App.DisableBackKey(false);
    }

    public void PlayBecomeAvailable()
    {
        this._anims.StopAndClear();
        // A single outline animation; its finish reapplies the resting visuals.
        this._anims.Add(UIAnimationUtil.GetUIAnimationById(this._outline, "available"));
        this._anims.GetLongest().onFinish = () => this.UpdateVisual();
        this._anims.Play();
    }

    protected override void OnDeactivate()
    {
        base.OnDeactivate();
        // Deactivating ends the loop even while a sequence is still running; later finish
        // callbacks then find it null and skip it.
        if(this._iLoopSoundInstance != null)
        {
            this._iLoopSoundInstance.Stop();
            this._iLoopSoundInstance.Dispose();
            this._iLoopSoundInstance = null;
        }
    }

    /// <summary>
    /// Stops all running sequences and colour tweens before the plate is removed; a sequence cut
    /// short gives back the back button, since its finish callback will not.
    /// </summary>
    public override void Remove()
    {
        if(this._anims.IsPlaying())
            this.EnableBackButton();
        this._anims.StopAndClear();
        UIAnimationUtil.StopAllUIAnimations(this._lockFx);
        // GetComponent returns only the first UIAnimationColor found on each sprite.
        UIAnimationColor backColorAnim = this._back.gameObject.GetComponent<UIAnimationColor>();
        if(backColorAnim)
            backColorAnim.Stop();
        UIAnimationColor outlineColorAnim = this._outline.gameObject.GetComponent<UIAnimationColor>();
        if(outlineColorAnim)
            outlineColorAnim.Stop();
        base.Remove();
    }
}
