/*
 * Shows the hard-currency shop as a horizontally scrolling list of purchase plates, plus buttons
 * for free credits and a rewarded video. Open records how much currency the caller is short.
 * OnActivate subscribes to currency and purchase events, builds the plates and picks one to show.
 * Update then pans the list toward that plate each frame until it is centred, hits the scroll
 * bounds or the player drags it. Populate rebuilds the whole list whenever a purchase completes or
 * IAP validation changes, and OnDeactivate detaches the handlers and forgets the plates.
 */
using System.Collections.Generic;
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Bank popup
/// </summary>
public class BankPopup : NUIPopup
{
	// BUTTONS, ETC...
	
	UISprite _back;
	
	private UIMainButton _freeGoldButton = null;
	private UIMainButtonWithBadge _watchVideoButton = null;
	
	UIBaseButton _closeButton = null;
	UIGrid _shopGrid = null;
	UIDraggablePanel _dragPanel = null;
	
	UILabel _hcLabel = null;

	/// <summary>
	/// Plates currently in the grid, in the order Populate added them; Clear removes each one from
	/// the scene before emptying the list.
	/// </summary>
	List<NUIElement> _shopItems = new List<NUIElement>();

	/// <summary>
	/// Set once in OnActivate and cleared by Update when the pan finishes, is pushed back in
	/// bounds, or the player drags.
	/// </summary>
	bool _scrollToSelectedPlate;
	NUIElement _selectedPlate;

	public BankPopup() : base()
	{
	}
	
	/// <summary>
	/// Static so Open can set it before the window instance exists; OnActivate and AddItem read it
	/// afterwards, and it keeps its last value until the next Open.
	/// </summary>
	private static int _needMoneyCount = 0;

	public static BankPopup Open(int count)
	{
		// Shortfall, not the requested amount: asking for 50 with a balance of 20 stores 30, while
		// a balance of 60 stores -10, which turns off the auto-scroll in OnActivate.
		_needMoneyCount = count - Singleton.playerInfo.stats.hardCurrency;
		return NUIWindow.Open<BankPopup>();
	}



	private void Awake()
	{
		GetComponent<UIMainButton>(ref _freeGoldButton, "FreeGoldButton");
		GetComponent<UIMainButtonWithBadge>(ref _watchVideoButton, "WatchVideoButton");

		GetComponent<UIBaseButton>(ref _closeButton, "Right/CloseButton");
		GetComponent<UIDraggablePanel>(ref _dragPanel, "Items/List");
		GetComponent<UIGrid>(ref _shopGrid, "Items/List/Grid");
		GetComponent<UISprite>(ref _back, "Back");

		GetComponent<UILabel>(ref _hcLabel, "HCLabel");
		
		_closeButton.onClick += Close;
		_freeGoldButton.onClick += OnFreeGoldButton;
		_watchVideoButton.onClick += OnAdColonyButtonClick;

		// Makes the backdrop 100 units narrower than the screen, then gives the clip window that
		// same width, keeping its height from the prefab.
		UIUtil.SetWidth(_back, UIUtil.ScreenWidth() - 100f);
		Vector4 clip = _dragPanel.GetComponent<UIPanel>().clipRange;
		_dragPanel.GetComponent<UIPanel>().clipRange = new Vector4(0, 0, UIUtil.GetWidth(_back), clip.w);
	}
	
	private void Start()
	{
		_watchVideoButton.label1.text = Strings.GetString("WATCH A VIDEO");
		_watchVideoButton.label2.text = Strings.GetStringFormat("GET {0} FREE!", UIUtil.FormatHcCurrencyString(1) + UIUtil.ToNGUIString(Color.white));
		
		_freeGoldButton.SetStyle(UIMainButton.Style.Misc);
		_freeGoldButton.label1.text = Strings.GetStringFormat("FREE {0}!",
			string.Format("{0}{1}{2}", UIUtil.ToNGUIString(UIUtil.HcColor), UIUtil.HcSymbol, UIUtil.ToNGUIString(Color.white)));
		_freeGoldButton.label2.text = Strings.GetString("CREDITS");
	}
	
	protected override void OnActivate()
	{
		App.NoNetworkWarningWasShown = false;
	
		Singleton.events.onSoftCurrencyChanged += OnStatsChange;
		Singleton.events.onHardCurrencyChanged += OnStatsChange;
		Singleton.events.onIapPurchased += OnIAPPurchased;
		
		// Must be cleared before Populate, because AddItem only chooses a plate while this is
		// null.
		_selectedPlate = null;

		Singleton.shopData.onIAPsValidationUpdated += Populate;

		// Puts the balance label exactly over the home overlay's balance label, at local z -1 so
		// it draws in front, which assumes a HomeOverlay window is active.
		var hoverLabel = Singleton.nui.windowManager.FindActiveWindowOfType<HomeOverlay>().hcLabel;
		_hcLabel.cachedTransform.position = hoverLabel.cachedTransform.position;
		_hcLabel.cachedTransform.SetLocalZ(-1);

		UpdatePlayerInfo();
		Populate();

		// The launch ad placement is requested only when quality settings enable it, the app
		// allows it, and no video ad is already playing.
		if (QualitySetter.PlayHavenEnabled && App.Instance.CanShowPlayHaven() && !Home.adColonyVideoIsPlaying) {
			AAds.PlayHaven.Show("bank_launch");
		}

		// If no plate's amount exceeds the shortfall, the last plate is used instead, so any
		// positive shortfall with a non-empty list still scrolls somewhere.
		if (_needMoneyCount > 0 && _shopItems != null && _shopItems.Count > 0) {
			if (_selectedPlate == null) {
				_selectedPlate = _shopItems[_shopItems.Count - 1];
			}
			_scrollToSelectedPlate = true;
		}

		RefreshVideoButtonState();
		
		base.OnActivate();
	}
	
	public void RefreshVideoButtonState()
	{
		bool networkAvailable = (App.Instance.GetNetworkReachability() != NetworkReachability.NotReachable);
		// Only network reachability decides whether the button looks active.
		bool enabled = networkAvailable;
		
		_watchVideoButton.SetStyle(enabled ? UIMainButton.Style.Good : UIMainButton.Style.Misc);
		
		int multiplier = Singleton.data.common.GetCurrentVideoRewardMultiplier();
		// The badge appears only when the button is active and the multiplier is above 1; a
		// multiplier of 3 gives "SPECIAL X3", otherwise the badge text is empty.
		_watchVideoButton.SetBadgeText(enabled && multiplier > 1 ? Strings.GetStringFormat("SPECIAL X{0}", multiplier) : "");
	}
	
	protected override void OnDeactivate()
	{
		// Guards the event-hub unsubscriptions for the case where the singleton no longer exists.
		if(Singleton.Exists())
		{
			Singleton.events.onSoftCurrencyChanged -= OnStatsChange;
			Singleton.events.onHardCurrencyChanged -= OnStatsChange;
			Singleton.events.onIapPurchased -= OnIAPPurchased;
		}
		Singleton.shopData.onIAPsValidationUpdated -= Populate;
		
		_shopItems.Clear();
	}
	
	public void OnIAPPurchased(bool isHC, int count, decimal price)
	{
		Populate();
	}
	
	private void Populate()
	{
		// Removes the previous plates first, so repeated calls from the purchase and validation
		// events never duplicate entries.
		Clear();
		ShopConfigGroup iaps = Singleton.shopData.shopConfig.FindGroup("iaps");
		foreach (ShopConfigGroup.Reference reference in iaps.itemRefs)
		{
			if (reference.item.readyToShow)
				AddItem(reference.item as BaseShopItem);
		}
		
		// After adding plates, the panel is refreshed, the grid re-laid out and the scroll
		// position reset, so the list starts at its origin.
		_dragPanel.GetComponent<UIPanel>().Refresh();
		_shopGrid.Reposition();
		
		_dragPanel.ResetPosition();
	}
	
	private void AddItem(BaseShopItem item)
	{
		IAPShopItem iapItem = item as IAPShopItem;
		BaseShopItemPlate element = AttachElement<BaseShopItemPlate>("Plates/" + item.prefab, _shopGrid.transform);
		element.Init(item);
		// Clicks are ignored while the offerwall flag is set; otherwise the item's own Purchase
		// runs and the purchase sound is played and then disposed.
		element.onClick = (BaseShopItem i) => {
			if (global::Zenmetor.Tapjoy.isOfferwallOpen) {
				return;
			}
			
			i.Purchase();
			
			var effect = global::Zenmetor.SoundManager.SoundManager.Instance.GetEffect("menu_upgrade_purchased");
			if (effect != null) 
			{
				effect.Play();
				effect.Dispose();
			}
		};
		
		_shopItems.Add(element);
		
		// Chooses the first plate whose amount is larger than the shortfall: with a shortfall of
		// 30 and plates of 20, 50 and 100, the 50 plate is selected.
		if (iapItem._amount > _needMoneyCount && _selectedPlate == null)
		{
			_selectedPlate = element;
		}
	}
	
	private void Clear()
	{
		_shopItems.ForEach((e) => e.Remove());
		_shopItems.Clear();
	}

	private void UpdatePlayerInfo()
	{
		StatsSave.Controller stats = Singleton.playerInfo.stats;

		_hcLabel.text = UIUtil.FormatHcCurrencyString(stats.hardCurrency);
	}
	
	void OnStatsChange(int before, int now)
	{
		UpdatePlayerInfo();
	}
	
	private void OnFreeGoldButton()
	{
		if (App.Instance)
		{
			App.Instance.GetFreeGold();
		}
	}
	
	private void OnAdColonyButtonClick()
	{
		if (App.Instance)
		{
			App.Instance.WatchVideo(null);
		}
	}
	
	void Update() {
		if (_selectedPlate != null && _scrollToSelectedPlate) {
			// Any real momentum means the player is dragging, so the automatic pan gives up rather
			// than fighting them.
			if (Mathf.Abs(_dragPanel.currentMomentum.x) > 0.005f) { // fight any momentum we have caused
				_scrollToSelectedPlate = false;
			} else {
				Vector3 viewportPoint = Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint(_selectedPlate.transform.position);
				// Viewport x runs from 0 to 1, so this offset is negative when the plate is left
				// of centre and positive when it is right.
				float xOffsetFromCenter = viewportPoint.x - 0.5f;
				// Distance to the centre in screen units; the step below is clamped to it so a
				// single frame cannot overshoot the plate.
				float maxNeededX = Mathf.Abs(xOffsetFromCenter * UIUtil.ScreenWidth());
				
				// smart panning -- the closer we are the slower we pan
				float smartCoef = Interpolators.cubicOut(Mathf.Clamp01(Mathf.Abs(xOffsetFromCenter) * 1.30f), 40, 4960, 1);
				// Moves opposite to the offset's sign; the frame time is capped at 0.1 s so one
				// long frame cannot cause a large jump.
				_dragPanel.MoveRelative(new Vector3(Mathf.Clamp(-Mathf.Sign(xOffsetFromCenter) * Mathf.Min(Time.deltaTime, 0.1f) * smartCoef, -maxNeededX, maxNeededX), 0, 0));
			
				// panning to constrain -- for some reason when we pan because of one of the plates, we move all the way to the left or something like this
				Vector3 cnst = _dragPanel.GetComponent<UIPanel>().CalculateConstrainOffset(_dragPanel.bounds.min, _dragPanel.bounds.max);
				// A non-zero constrain offset means the panel went past its scroll limits; it is
				// snapped back and the pan ends.
				if (cnst.x != 0) {
					_dragPanel.MoveRelative(cnst);
					_scrollToSelectedPlate = false;
				}
				
				// stop at the plate
				if (Mathf.Abs(xOffsetFromCenter) < 0.01f) {
					_scrollToSelectedPlate = false;
				}
			}
		}
	}
}
