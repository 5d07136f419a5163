/*
 * Shows one rotating home-screen promotion, drawn from on-sale shop items, selected in-app
 * purchases and a fixed free-credits ad entry. Init builds the candidate list from the shop
 * config, keeps only the priciest pack, steps to the next candidate and fills one of two layouts:
 * the shop button for CommonShopItem entries, or the purchase button for IAPShopItem entries.
 * Update keeps the countdown label ticking and, after more than 5 seconds of game time or once the
 * item stops being ready to show, calls Refresh. Refresh stops running animations, re-runs Init
 * and replays the appear animation.
 */
using UnityEngine;
using System;
using System.Linq;
using Zenmetor.Plugins.AAds;
using Zenmetor.Localization;

public class HomeSaleItemPlate : MonoBehaviour
{
    public UIBaseButton button;
    public UILabel nameLabel;
    public UILabel saleLabel;
    public UILabel timerLabel;

    public UIBaseButton buttonIAP;
    public UILabel getIAPLabel;
    public UILabel priceIAPLabel;
    public UILabel timerLabelIAP;
    public UITexture iapTexture;

    private BaseShopItem _currentSaleItem;
    /// <summary>
    /// Update compares this game-time stopwatch against 5 seconds to decide when to rotate; Init
    /// starts it at the end of every run.
    /// </summary>
    private StopwatchTimer _timeSinceLastInit = new StopwatchTimer(StopwatchTimer.TimeType.GameTime);
    /// <summary>
    /// Starts at 0 and is advanced before use, so the first Init shows entry 1 when there are at
    /// least two candidates.
    /// </summary>
    private int _currentRotationIndex;

    /// <summary>
    /// PlayAppearAnimation adds exactly 16 animations, matching the number passed here.
    /// </summary>
    private UIAnimationList _anims = new UIAnimationList(16);

    public void Init()
    {
        var choices = new System.Collections.Generic.List<BaseShopItem>();

        // The ad entry is added first on every run, so the candidate list is never empty.
        var adItem = new IAPShopItem();
        adItem.prefab = "IAPShopItemPlate";
        adItem.nameId = "GetMoreZenmetorCredits_Android";
        adItem.image = "IAPs/gold_01";
        var discount = adItem.discountPercent;
        choices.Add(adItem);

        // Groups other than "iaps" contribute ready, on-sale, not-yet-bought CommonShopItem
        // entries from itemRefs. The "iaps" group instead reads rawItemRefs and keeps only ready,
        // purchasable IAPShopItem entries flagged mostPopular or availableOnlyIfFirst.
        foreach (var group in Singleton.shopData.shopConfig.groups)
        {
            if (group.id != "iaps")
            {
                foreach (var reference in group.itemRefs)
                {
                    if (reference.item == null)
                        continue;
                    var commonItem = reference.item as CommonShopItem;
                    if (reference.item.readyToShow && commonItem != null && commonItem.IsOnSale() && !commonItem.IsBought())
                    {
                        choices.Add(commonItem);
                    }
                }
            }
            else
            {
                foreach (var rawRef in group.rawItemRefs)
                {
                    var iapItem = rawRef.item as IAPShopItem;
                    if (iapItem != null && iapItem.readyToShow && iapItem.state == IAPShopItem.State.AvailableForPurchase)
                    {
                        if (iapItem.mostPopular || iapItem.availableOnlyIfFirst)
                        {
                            choices.Add(iapItem);
                        }
                    }
                }
            }
        }

        // OrderBy sorts ascending, so LastOrDefault picks the highest-priced pack. Because the
        // sort is stable, a tie goes to the one that comes later in the list. Every other pack is
        // then removed, leaving at most one pack in the rotation.
        var bestPack = choices.Where(c => c is PackShopItem).OrderBy(c => (c as PackShopItem).price).LastOrDefault();
        if (bestPack != null)
        {
            choices.RemoveAll(c => c is PackShopItem && c != bestPack);
        }

        _currentSaleItem = null;
        ShopConfigGroup saleGroup = null;
        if (choices.Count > 0)
        {
            // Wraps the index around the current count. With 3 candidates and index 2, the next
            // index is (2+1)%3 = 0. With a single candidate it is always 0.
            _currentRotationIndex = (_currentRotationIndex + 1) % choices.Count;
            _currentSaleItem = choices[_currentRotationIndex];
            saleGroup = Singleton.shopData.FindGroupWithItem(_currentSaleItem);
        }

        // A shop item whose group can't be found is hidden, since the shop button needs the group
        // id. The ad entry is exempt because its IAP branch never uses saleGroup.
        if (_currentSaleItem.nameId != "GetMoreZenmetorCredits_Android" && saleGroup == null)
        {
            _currentSaleItem = null;
        }

        if (_currentSaleItem != null && _currentSaleItem is CommonShopItem)
        {
            CommonShopItem commonShopItem = _currentSaleItem as CommonShopItem;
            // Opens the shop on this item's group and item, and returns to the home screen from
            // there.
            button.onClick = () => { 
                Singleton.nui.OpenShopScreenAndSelectItem(saleGroup.id, _currentSaleItem.id, Singleton.nui.OpenHomeScreen);
            };

            var packShopItem = _currentSaleItem as PackShopItem; ;
            // A pack with an active special shows a fixed headline instead of its own name.
            if (packShopItem != null && packShopItem.IsOnSpecialActive())
            {
                nameLabel.text = Strings.GetString("SPECIAL WEAPONS SALE!");
            }
            else
            {
                nameLabel.text = Strings.GetString(_currentSaleItem.nameId);
            }

            if (commonShopItem != null)
            {
                saleLabel.text = Strings.GetStringFormat("{0}% OFF NOW!", commonShopItem.saleDiscount);

                // When a countdown exists, the sale label sits at local y 0 above the timer.
                // Otherwise it drops to -25 and the timer is cleared.
                var timeLeft = commonShopItem.overrideTimeLeft;
                if (timeLeft.TotalSeconds > 0)
                {
                    timerLabel.text = Util.ToRBCStyleString(timeLeft, true);
                    Util.SetLocalY(saleLabel.cachedTransform, 0);
                }
                else
                {
                    timerLabel.text = string.Empty;
                    Util.SetLocalY(saleLabel.cachedTransform, -25);
                }
            }

            // Only one of the two buttons is visible, matching the branch taken.
            gameObject.SetActive(true);
            button.gameObject.SetActive(true);
            buttonIAP.gameObject.SetActive(false);
        }
        else if (_currentSaleItem != null && _currentSaleItem is IAPShopItem)
        {
            IAPShopItem iapShopItem = _currentSaleItem as IAPShopItem;
            buttonIAP.onClick = () =>
            {
                iapShopItem.Purchase();
            };

            UIUtil.SetTexture(iapTexture, iapShopItem.image);
            // Shows a window 0.8 of the texture wide and 0.52 high, starting 15% up. The width is
            // then set from the height to keep the 160:104 aspect, so a height of 104 gives a
            // width of 160.
            iapTexture.uvRect = new Rect(0f, 0.15f, 160f / 200f, 104f / 200f);
            UIUtil.SetWidth(iapTexture, UIUtil.GetHeight(iapTexture) * (160f / 200f) / (104f / 200f));
           
            if (_currentSaleItem.nameId == "GetMoreZenmetorCredits_Android")
            {
                // Replaces the purchase handler set just above, so tapping the ad entry launches
                // the free-credits flow instead of a purchase.
                buttonIAP.onClick = () =>
                {
                    Advertising.LaunchGetFreeCredits();
                };
                //total hack, to avoid making a separate layout
                if (AJavaTools.DeviceInfo.GetDeviceLocale() == "de" ||
                    AJavaTools.DeviceInfo.GetDeviceLocale() == "ja" ||
                    AJavaTools.DeviceInfo.GetDeviceLocale() == "ru")
                {
                    getIAPLabel.text = Strings.GetString("Free_Android");
                    priceIAPLabel.text = Strings.GetString("Credits_Android");
                }
                else
                {
                    getIAPLabel.text = Strings.GetString("Free_Android") + " " + Strings.GetString("Credits_Android");
                    priceIAPLabel.text = string.Empty;
                }
            }
            else
            {
                // Regular IAP entries show the currency amount granted and the store price.
                getIAPLabel.text = Strings.GetStringFormat("GET {0}", UIUtil.FormatHcCurrencyString(iapShopItem.amount, true));
                priceIAPLabel.text = Strings.GetStringFormat("for only {0}", iapShopItem.GetPriceAsString());
            }

            // The remaining time becomes a DateTime counted from 1 January of year 1, so Day-1 is
            // the whole days. For 1 day 3:05:07, Day is 2 and Hour is 3, giving hours = 24+3 = 27
            // and the text "27 : 05 : 07".
            long longTimeStamp = iapShopItem.overrideTimeLeft.Ticks;
            if (longTimeStamp > 0)
            {
                var lastTime = new DateTime(longTimeStamp);
                int hours = (lastTime.Day > 1 ? (lastTime.Day - 1) * 24 : 0) + lastTime.Hour;
                timerLabelIAP.text = String.Format("{0:00} : {1:00} : {2:00}", 
                    hours, lastTime.Minute, lastTime.Second);
            }
            else
            {
                timerLabelIAP.text = String.Empty;
            }

            gameObject.SetActive(true);
            buttonIAP.gameObject.SetActive(true);
            button.gameObject.SetActive(false);
        }
        else
        {
            // With no valid item, the whole plate is hidden.
            gameObject.SetActive(false);
        }

        _timeSinceLastInit.Start();
    }

    /// <summary>
    /// Because Init advances the rotation index, each refresh moves to the next candidate. The new
    /// content then appears with no delay.
    /// </summary>
    void Refresh()
    {
        StopAllAnimations();
        Init();
        PlayAppearAnimation(0f);
    }

    void Update()
    {
        // Nothing to update when no item was chosen.
        if ((!gameObject.activeInHierarchy && timerLabel == null) || _currentSaleItem == null)
        {
            return;
        }

        long longTimeStamp = _currentSaleItem.overrideTimeLeft.Ticks;
        if (longTimeStamp > 0)
        {
            var lastTime = new DateTime(longTimeStamp);
            int hours = (lastTime.Day > 1 ? (lastTime.Day - 1) * 24 : 0) + lastTime.Hour;

            // Shop items show their countdown on timerLabel, IAP items on timerLabelIAP. With no
            // time left the label keeps its last text.
            var label = _currentSaleItem is CommonShopItem ? timerLabel : timerLabelIAP;
            label.text = String.Format("{0:00} : {1:00} : {2:00}",
                hours, lastTime.Minute, lastTime.Second);
        }

        // Rotates to the next promotion after more than 5 seconds, or at once if the current item
        // is no longer ready to show.
        if (_timeSinceLastInit.time > 5f || !_currentSaleItem.readyToShow)
            Refresh();
    }

    public void StopAllAnimations()
    {
        _anims.StopAndClear();
    }

    /// <summary>
    /// Does nothing unless advanced UI animations are enabled in the quality settings. Animations
    /// for both layouts are created whichever one is visible.
    /// </summary>
    public virtual void PlayAppearAnimation(float delay)
    {
        if (!Singleton.quality.AdvancedUIAnimations)
            return;

        StopAllAnimations();

        // Fades only the three shop-layout labels, since animateChildren is off, from 0.01 to full
        // alpha over 0.2 s, scaled by each widget's own alpha.
        UIAnimationAlpha alpha = gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, delay, 0.2f, Interpolators.EasingType.Linear);
        alpha.animateChildren = false;
        alpha.multiplyOriginal = true;
        alpha.AddWidget(nameLabel);
        alpha.AddWidget(saleLabel);
        alpha.AddWidget(timerLabel);
        _anims.Add(alpha);

        // The buttons and the IAP texture grow from near-zero scale over 0.4 s. Each label types
        // in from delay+0.3 s, followed 0.1 s later by a distortion effect. The timers start
        // later, at +0.5 and +0.7 s.
        _anims.Add(button.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(nameLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(nameLabel.gameObject)).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));

        _anims.Add(saleLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(saleLabel.gameObject)).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));

        _anims.Add(timerLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.5f, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(timerLabel.gameObject)).Setup(delay + 0.7f, 0.4f, Interpolators.EasingType.Linear));

        _anims.Add(buttonIAP.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));

        _anims.Add(iapTexture.gameObject.AddComponent<UIAnimationScaleRelative>().Setup(new Vector2(0.001f, 0.001f), Vector2.one, delay, 0.4f, Interpolators.EasingType.Linear));

        _anims.Add(getIAPLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(getIAPLabel.gameObject)).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));

        _anims.Add(priceIAPLabel.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.3f, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(priceIAPLabel.gameObject)).Setup(delay + 0.4f, 0.4f, Interpolators.EasingType.Linear));

        _anims.Add(timerLabelIAP.gameObject.AddComponent<UIAnimationTypingText>().Setup(delay + 0.5f, 0.4f, Interpolators.EasingType.Linear));
        _anims.Add(AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(timerLabelIAP.gameObject)).Setup(delay + 0.7f, 0.4f, Interpolators.EasingType.Linear));

        _anims.Play();
    }

    /// <summary>
    /// Public entry point to the private Refresh.
    /// </summary>
    public void Refresh_Android()
    {
        Refresh();
    }
}
