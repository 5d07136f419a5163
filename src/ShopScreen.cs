/*
 * Builds the home shop screen: a horizontally dragged grid of item plates, and a right-hand panel
 * with a 3D model, a description, stats and up to three action buttons for the selected plate.
 * Awake caches child widgets and creates the buttons once. OnActivate attaches the logo and the
 * bottom menu and subscribes to window events. Populate or PopulateWithWeaponTypes then rebuild
 * the grid, and selecting a plate routes its item to a type-specific SelectItem overload that
 * fills the panel. Update scrolls the selected plate toward the screen centre and refreshes the
 * event-lock countdown.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.Localization;

public sealed class ShopScreen : BaseHomeScreen
{
	public static ShopScreen Open()
	{
		return NUIWindow.Open<ShopScreen>();
	}

	/// <summary>
	/// X position of the second button when both main buttons are shown; SelectPlate moves it back
	/// here whenever the first button is active.
	/// </summary>
	private const float _baseButton2XPos = -292f;
	private const float ItemsMargin = 8f;
	private const float BottomAppearDuration = 0.4f;
	private const int WeaponTypesCount = 5;

	/// <summary>
	/// Every object placed in the grid (separators, plates and extenders), in insertion order, so
	/// that Clear can remove all of them.
	/// </summary>
	private List<NUIElement> _shopElements = new List<NUIElement>();
	/// <summary>
	/// Only the item plates built by Populate; UpdatePlatesWithType scans this list, and Clear does
	/// not empty it.
	/// </summary>
	private List<BaseShopItemPlate> _shopPlates = new List<BaseShopItemPlate>();

	private Transform _shopGrid;
	private UIDraggablePanel _dragPanel;
	private UIPanel _itemsClipPanel;
	private UIPanelOffscreenDisabler _panelOffscreenDisabler;
	private UILabel _titleLabel;
	private UILabel _nameLabel;
	private UILabel _descriptionLabel;
	private UILabel _descriptionBigLabel1;
	private UILabel _descriptionBigLabel2;
	private UILabel _descriptionBigTitleLabel;
	private UITexture _descriptionBigIcon;
	private UISprite _descriptionBigBack1;
	private UISprite _descriptionBigBack2;
	private UISprite _descriptionBigLine;
	private GameObject _mysteryBoxContent;
	private UITexture _mysteryBoxWeaponTexture;
	private UITexture _mysteryBoxHCIcon;
	private UITexture _mysteryBoxSCIcon;
	private UITexture _mysteryBoxRPIcon;
	private UITexture _mysteryBoxItemIcon1;
	private UITexture _mysteryBoxItemIcon2;
	private ShopScreenPackPlates _packPlates;
	private UILabel _powerLabel;
	private UILabel _orLabel;
	private UIMainButton _button1;
	private UIMainButton _button2;
	private UIBigButton _button3;
	private HomeBottomMenu _bottomMenu;
	private ShopModelCamera _modelCamera;
	private Transform _welcomeBlock;

	/// <summary>
	/// Running x position for the next grid element; each Add method places its element here and
	/// then advances it.
	/// </summary>
	private float _gridX = 0;
	private Transform _rightAnchor;
	private CommonShopItemPlate _selectedPlate;
	private StatsGrid _statsGrid;

	/// <summary>
	/// Group shown by the last Populate call; Refresh and the weapon comparison in SelectItem look
	/// the group up again by this name.
	/// </summary>
	public static string lastGroupName { get; private set; }

	public float logoRotateSpeed = 1.5f;
	public int logoRotatesCount = 3;

	private LogoOCP _logoOCP;
	private DLCLoadingInfo _dlcLoadingInfo;

	/// <summary>
	/// Resolves child widgets by path. Every GetComponent path below must exist in the prefab,
	/// because later code uses these fields without null checks.
	/// </summary>
	void Awake()
	{
		// Headline
		GetComponent(ref _rightAnchor, "Right");
		GetComponent(ref _shopGrid, "Items/List/Grid");
		GetComponent(ref _dragPanel, "Items/List");

		// Custom headline
		GetComponent(ref _titleLabel, "TitleLabel");

		// Desctiption animations
		GetComponent(ref _descriptionLabel, "Right/Description/Label");
		GetComponent(ref _descriptionBigLabel1, "Right/DescriptionBig/Label1");
		GetComponent(ref _descriptionBigLabel2, "Right/DescriptionBig/Label2");
		GetComponent(ref _descriptionBigTitleLabel, "Right/DescriptionBig/TitleLabel");
		GetComponent(ref _descriptionBigIcon, "Right/DescriptionBig/Icon");
		GetComponent(ref _descriptionBigBack1, "Right/DescriptionBig/Back1");
		GetComponent(ref _descriptionBigBack2, "Right/DescriptionBig/Back2");
		GetComponent(ref _descriptionBigLine, "Right/DescriptionBig/Line");

		// Mystery box content
		_mysteryBoxContent = Util.FindChild(this, "Right/MysteryBoxContent");
		GetComponent(ref _mysteryBoxWeaponTexture, "Right/MysteryBoxContent/MysteryWeaponTexture");
		GetComponent(ref _mysteryBoxHCIcon, "Right/MysteryBoxContent/HCCurrencyIcon");
		GetComponent(ref _mysteryBoxSCIcon, "Right/MysteryBoxContent/SCCurrencyIcon");
		GetComponent(ref _mysteryBoxRPIcon, "Right/MysteryBoxContent/RPCurrencyIcon");
		GetComponent(ref _mysteryBoxItemIcon1, "Right/MysteryBoxContent/ItemIcon1");
		GetComponent(ref _mysteryBoxItemIcon2, "Right/MysteryBoxContent/ItemIcon2");
		// The mystery-box icons get fixed textures once here; SetMysteryBoxContent only toggles
		// their visibility and sets the weapon texture.
		Texture cashSmallG = Resources.Load("IAPs/cash_mistery_box") as Texture;
		_mysteryBoxSCIcon.mainTexture = cashSmallG;
		Texture rpSmallG = Resources.Load("IAPs/rp_mistery_box") as Texture;
		_mysteryBoxRPIcon.mainTexture = rpSmallG;
		Texture hcSmallG = Resources.Load("IAPs/gold_01") as Texture;
		_mysteryBoxHCIcon.mainTexture = hcSmallG;
		Texture itemDroneG = Resources.Load("Consumables/Drone") as Texture;
		_mysteryBoxItemIcon1.mainTexture = itemDroneG;
		Texture itemMedkitG = Resources.Load("Consumables/Medkit") as Texture;
		_mysteryBoxItemIcon2.mainTexture = itemMedkitG;

		// Pack content
		GetComponent(ref _packPlates, "Right/Pack");

		// Right Panel
		GetComponent(ref _nameLabel, "NameLabel");
		GetComponent(ref _powerLabel, "Right/PowerLabel");
		GetComponent(ref _orLabel, "Right/OrLabel");
		GetComponent(ref _statsGrid, "Right/StatsGrid");

		// Model
		GetComponent(ref _modelCamera, "Left/ModelCamera");

		// Welcome panel
		GetComponent(ref _welcomeBlock, "WelcomeBlock");

		// Widens the list's clip region to the full screen width and keeps the existing height
		// (the w component), so plates stay visible across the whole width.
		_itemsClipPanel = _dragPanel.GetComponent<UIPanel>();
		Vector4 currentClipRange = _itemsClipPanel.clipRange;
		_itemsClipPanel.clipRange = new Vector4(0f, 0f, UIUtil.ScreenWidth(), currentClipRange.w);

		// Create and init buttons
		{
			// Each main button is parented to the right anchor, and its label is capped at one
			// line at 90% of the button width, so long texts shrink instead of wrapping.
			// SelectPlate later resizes and repositions these buttons.
			_button1 = Util.CreateGameObject("MainButton").GetComponent<UIMainButton>();
			Util.SetParentAndReset(_button1.cachedTransform, _rightAnchor);
			Util.SetLocal(_button1.cachedTransform, -671f, -116f, -5f);
			_button1.SetWidth(291.6f);
			_button1.label1.shrinkToFit = true;
			_button1.label1.maxLineCount = 1;
			_button1.label1.lineWidth = Mathf.FloorToInt(_button1.width * 0.9f);
		}
		{
			_button2 = Util.CreateGameObject("MainButton").GetComponent<UIMainButton>();
			Util.SetParentAndReset(_button2.cachedTransform, _rightAnchor);
			Util.SetLocal(_button2.cachedTransform, _baseButton2XPos, -116f, -5f);
			_button2.SetWidth(291.6f);
			_button2.label1.shrinkToFit = true;
			_button2.label1.maxLineCount = 1;
			_button2.label1.lineWidth = Mathf.FloorToInt(_button2.width * 0.9f);
		}
		{
			_button3 = Util.CreateGameObject("BigButton").GetComponent<UIBigButton>();
			Util.SetParentAndReset(_button3.cachedTransform, _rightAnchor);
			Util.SetLocal(_button3.cachedTransform, -455f, -116f, -5f);
		}

		_orLabel.text = Strings.GetString("or");

		_panelOffscreenDisabler = _dragPanel.gameObject.AddComponent<UIPanelOffscreenDisabler>();

		// Four stat rows are reserved, which matches the four AddStat calls in the weapon
		// SelectItem.
		_statsGrid.Init(4);

		var collider = _modelCamera.collider as BoxCollider;
		if (collider != null)
		{
			// Sizes the model camera's input collider to the screen area left of the right panel.
			// For a 1920-wide screen that area is 1070 by 770 UI units. Dividing by the camera's
			// local scale converts UI units into the collider's local space.
			float widthUndone = UIUtil.ScreenWidth() - 850;
			float heightUndone = 770;
			Vector3 uiCameraWorld = -transform.InverseTransformPoint(_modelCamera.transform.position);

			collider.size = new Vector3(widthUndone/_modelCamera.transform.localScale.x, heightUndone/_modelCamera.transform.localScale.y, 0);
			collider.center = new Vector3((uiCameraWorld.x - 850/2)/_modelCamera.transform.localScale.x,
				(uiCameraWorld.y + 150f) /_modelCamera.transform.localScale.y, -0.05f);
		}
		// Marks the tutorial boxes as opened, which deactivates the "Hidden" child at startup.
		areTutorialBlindBoxesOpened = true;
	}

	/// <summary>
	/// Keeps exactly one plate marked as selected and subscribed to onStateChange. The old plate is
	/// unsubscribed before the new one is subscribed, and nothing happens when the same plate is
	/// assigned again, so handlers never stack.
	/// </summary>
	private CommonShopItemPlate selectedPlate
	{
		get
		{
			return _selectedPlate;
		}
		set
		{
			if(_selectedPlate != value)
			{
				if (_selectedPlate != null)
				{
					_selectedPlate.selected = false;
					_selectedPlate.onStateChange -= OnItemStateChange;
				}
				_selectedPlate = value;
				if (_selectedPlate != null)
				{
					_selectedPlate.selected = true;
					_selectedPlate.onStateChange += OnItemStateChange;
					// Asks Update to scroll the new plate to the centre. The panel's spring is
					// stopped first so it does not pull against that scrolling.
					_scrollToSelectedPlate = true;
					_dragPanel.DisableSpring();
				}
			}
		}
	}

	private void Start()
	{
	}

	protected override void OnActivate()
	{
		base.OnActivate();

		// The logo is attached to the welcome block, which PopulateWithWeaponTypes shows and
		// Populate hides.
		_logoOCP = AttachElement<LogoOCP>(_welcomeBlock);
		_logoOCP.SetLogoPos(0f, 0.057f, 0.45f);
		_logoOCP.rotateAnimSpeed = logoRotateSpeed;
		_logoOCP.rotatesCount = logoRotatesCount;
		_logoOCP.ToggleSmoke(true);
		_logoOCP.rotaionLoop = true;

		_bottomMenu = AttachElement<HomeBottomMenu>(cachedTransform);
		// Puts the bottom menu at the bottom edge (half the screen height below the centre) before
		// it plays its appear animation.
		Util.SetLocal(_bottomMenu.cachedTransform, 0f, -UIUtil.ScreenHeight() / 2f, 0f);
		_bottomMenu.PlayAppear(true, BottomAppearDuration);
		
		// These handlers hide the model and logo cameras while popups are open; OnDeactivate
		// removes them.
		Singleton.nui.windowManager.onWindowOpen += OnWindowOpen;
		Singleton.nui.windowManager.onWindowClose += OnWindowClose;

		Home.instance.SwitchView(Home.Views.OnlyBack);

		if(Singleton.quality.canSetMaxAntiAliasingOnMenu)
		{
			QualitySettings.antiAliasing = 8;
		}
	}

	protected override void OnDeactivate()
	{
		base.OnDeactivate();
		// Unsubscribing is skipped when the singleton no longer exists, because the window manager
		// can no longer be reached through it.
		if(Singleton.Exists())
		{
			Singleton.nui.windowManager.onWindowOpen -= OnWindowOpen;
			Singleton.nui.windowManager.onWindowClose -= OnWindowClose;
		}
		// Passing null through the setter detaches the state-change handler from the last selected
		// plate and clears the panel.
		SelectPlate((CommonShopItemPlate)null);
		_shopElements.Clear();
		_panelOffscreenDisabler.Clear();
	}

	/// <summary>
	/// Fires when the selected plate's item changes state, for example after a purchase. Plates of
	/// the same item type are refreshed first, then the same plate is selected again. Because it is
	/// the same plate, the setter does nothing, and SelectPlate skips the button appear animation
	/// for consumables.
	/// </summary>
	void OnItemStateChange()
	{
		UpdatePlatesWithType(selectedPlate.item);
		SelectPlate(selectedPlate);
	}

	/// <summary>
	/// Compares runtime types exactly, so subclasses of the item's type are not refreshed. Each
	/// matching plate is set up again by its own item.
	/// </summary>
	public void UpdatePlatesWithType(CommonShopItem item)
	{
		if (item == null || _shopPlates == null)
			return;

		for (int i = 0; i < _shopPlates.Count; i++)
		{
			CommonShopItemPlate p = _shopPlates[i] as CommonShopItemPlate;
			if (p != null && p.item.GetType() == item.GetType())
			{
				p.item.SetupShopPlate(p);
			}
		}
	}

	public void Populate(string groupName)
	{
		Populate(groupName, string.Empty);
	}

	/// <summary>
	/// Rebuilds the grid from the named shop group and picks which plate to select. If itemId is
	/// non-empty, the last plate whose item id matches wins. Otherwise the plate with the strictly
	/// highest selection priority wins, so among equal priorities the earliest plate is kept. If
	/// nothing better is found, the first visible plate stays selected.
	/// </summary>
	public void Populate(string groupName, string itemId)
	{
		// The PR buttons are shown only for the consumables and costumes groups.
		_homeOverlay.SetPRButtonsVisible(groupName == "consumables" || groupName == "costumes");

		lastGroupName = groupName;
		_welcomeBlock.gameObject.SetActive(false);

		Clear();
		BaseShopItemPlate platesToSelect = null;
		_shopPlates.Clear();
		foreach (ShopConfigGroup.Reference itemRef in Singleton.shopData.shopConfig.FindGroup(groupName).rawItemRefs)
		{
			// Skips references that are hidden, have no item, or whose item is not ready to show.
			if (itemRef.visible != false && itemRef.item != null && itemRef.item.readyToShow)
			{
				BaseShopItem baseItem = itemRef.item as BaseShopItem;
				BaseShopItemPlate plate = AddItem(baseItem);
				_shopPlates.Add(plate);

				if (platesToSelect == null)
				{
					platesToSelect = plate;
				}
				int highestPriorityTillNow = platesToSelect == null ? -1 : platesToSelect.GetSelectionPriority();

				if (itemId != string.Empty)
				{
					if (itemRef.item.id == itemId)
					{
						platesToSelect = plate;
					}
				}
				else if (plate.GetSelectionPriority() > highestPriorityTillNow)
				{
					platesToSelect = plate;
				}
			}
		}

		// Adds empty widgets half a screen width beyond the last and the first element. This
		// extends the scrollable content so the plates at either end can still be moved to the
		// centre.
		if(_shopElements.Count > 0)
		{
			Vector3 wSize = new Vector3(UIUtil.ScreenWidth() * 0.5f, 0f, 0f);
			AddExtender(_shopElements[_shopElements.Count - 1].cachedTransform.localPosition + wSize);
			AddExtender(_shopElements[0].cachedTransform.localPosition - wSize);
		}

		// Soft clip edges are used for item lists; the weapon-type view sets them back to zero.
		_itemsClipPanel.clipSoftness = new Vector2(40, 40);
		_itemsClipPanel.Refresh();
		_dragPanel.ResetPosition();
		// The offscreen disabler is initialised only after all elements exist and the panel has
		// been reset.
		_panelOffscreenDisabler.Init();

		SelectPlate(platesToSelect);

		_statsGrid.PlayAppearAnimation();

		// The store_launch placement is shown only when ads are enabled, allowed, no load is in
		// progress and no video is already playing.
		if(QualitySetter.PlayHavenEnabled)
		{
			if (App.Instance.CanShowPlayHaven() && !Singleton.loader.IsLoading() && !Home.adColonyVideoIsPlaying)
			{
				AAds.PlayHaven.Show("store_launch");
			}
		}

	}

	/// <summary>
	/// Shows the five weapon categories as plates with the welcome logo instead of shop items.
	/// Clicking a category populates its shop group and registers this method as the back action,
	/// so going back returns to this view.
	/// </summary>
	public void PopulateWithWeaponTypes()
	{
		_homeOverlay.SetPRButtonsVisible(true);

		_welcomeBlock.gameObject.SetActive(true);
		_logoOCP.PlayRotation();

		Clear();

		SelectPlate((CommonShopItemPlate)null);

		// The first category has no separator in front of it; the others get a faint one (alpha
		// 0.23).
		AddWeaponTypeItem(WeaponData.Type.Smg, false);
		AddWeaponTypeItem(WeaponData.Type.Shotgun, true);
		AddWeaponTypeItem(WeaponData.Type.Railgun, true);
		AddWeaponTypeItem(WeaponData.Type.Plasma, true);
		AddWeaponTypeItem(WeaponData.Type.Machinegun, true);

		// Clip softness is zero here, unlike the soft edges used by Populate.
		_itemsClipPanel.clipSoftness = new Vector2(0, 0);
		_itemsClipPanel.Refresh();
		_dragPanel.ResetPosition();

		// After ResetPosition the panel is moved half a screen width to the left, because the row
		// is laid out rightward from x = 0.
		Util.SetLocalX(_dragPanel.transform, -UIUtil.ScreenWidth() / 2f);
	}

	public void Refresh()
	{
		Populate(ShopScreen.lastGroupName);
	}

	private void Clear()
	{
		_panelOffscreenDisabler.Clear();

		// Removes every grid child and resets the layout cursor. The offscreen disabler is cleared
		// first so it holds no removed elements.
		_shopElements.ForEach(e => e.Remove());
		_shopElements.Clear();
		_gridX = 0;
	}

	/// <summary>
	/// An extender is an empty widget on the GUI layer with a UITexture attached. It only enlarges
	/// the grid's extent and gets no click handler.
	/// </summary>
	private void AddExtender(Vector3 pos)
	{
		NUIElement element = AttachElement<NUIElement>(null, _shopGrid);
		element.name = "Extender";
		element.cachedTransform.localPosition = pos;
		element.gameObject.layer = Const.LayerGui;
		element.gameObject.AddComponent<UITexture>();
		_shopElements.Add(element);
	}

	private void AddVerticalSeparator(float height, float alpha)
	{
		// Places the separator at the cursor and advances the cursor before scaling the separator
		// to 5 by height. It then fades it in to the given alpha with the same delay as the bottom
		// menu.
		NUIElement element = AttachElement<NUIElement>("VerticalSeparator", _shopGrid);
		Util.SetLocal(element.cachedTransform, _gridX, 0, 0);
		_gridX += ItemsMargin + element.cachedTransform.localScale.x;
		Util.SetScale(element.cachedTransform, 5f, height, 1f);
		Util.GetOrAddComponent<UIAnimationAlpha>(element.gameObject).Setup(0f, alpha, 0.3f, BottomAppearDuration).Play();
		_shopElements.Add(element);
	}

	private BaseShopItemPlate AddItem(BaseShopItem item)
	{
		// The plate prefab comes from the item's own prefab path under Plates/. Clicking only
		// reselects when a different plate is clicked.
		BaseShopItemPlate plate = AttachElement<BaseShopItemPlate>("Plates/" + item.GetShopPrefabPath(), _shopGrid);
		plate.Init(item);
		plate.onClick = item_ => {
			if(selectedPlate != plate)
			{
				SelectPlate(plate);
			}
		};
		// Each item adds two elements (separator and plate), so half the current count gives its
		// index. Example: the third plate is numbered 4 / 2 + 1 = 3.
		plate.SetNumber(_shopElements.Count / 2 + 1);
   		float width = plate.GetWidth();
   		float height = plate.GetHeight();
		AddVerticalSeparator(height, 1.0f);
		Util.SetLocal(plate.cachedTransform, _gridX + width / 2, 0, -10);
		_gridX += width + ItemsMargin;
		// The separator has already been added at this point, so the count is 1 for the first
		// plate (delay 0.55 s) and 3 for the second. As a result only the first plate of a group
		// plays the appear animation.
		if(_shopElements.Count < 3)
		{
			plate.PlayAppearAnimation(0.2f + _shopElements.Count * 0.35f);
		}
		_shopElements.Add(plate);
		return plate;
	}

	private void AddWeaponTypeItem(WeaponData.Type type, bool addLine)
	{
		WeaponTypePlate plate = AttachElement<WeaponTypePlate>("Plates/WeaponTypePlate", _shopGrid);
		plate.Init(null);
		plate.onClick = item => 
		{
			Populate(type.ToShopGroupName());
			AddBackButtonAction(PopulateWithWeaponTypes);
		};
		// Five equal columns across the screen, minus a margin on both sides. Example: 1920 / 5 -
		// 16 = 368.
		plate.SetWidth(UIUtil.ScreenWidth() / WeaponTypesCount - ItemsMargin * 2);
		plate.SetType(type);
		plate.SetSaleBadge(type.ToShopGroupName());
		float width = plate.GetWidth();
		float height = plate.GetHeight();
		if(addLine)
		{
			AddVerticalSeparator(plate.GetHeight(), 0.23f);
		}
		Util.SetLocal(plate.cachedTransform, _gridX + width / 2, 0, -10);
		_gridX += width + ItemsMargin;
		// Every category plate animates, staggered by 0.35 s per element already in the grid.
		plate.PlayAppearAnimation(0.2f + _shopElements.Count * 0.35f);
		_shopElements.Add(plate);
	}

	/// <summary>
	/// Resets every part of the right panel and hides all three buttons; used when there is no item
	/// or its DLC is missing.
	/// </summary>
	private void ClearUI()
	{
		SetModel((WeaponData)null);
		SetNameText(null);
		SetTitleText(null);
		SetDescription(null);
		SetMysteryBoxContent(false, null);
		SetPackContent(false, null);
		SetPower(null);
		_button1.gameObject.SetActive(false);
		_button2.gameObject.SetActive(false);
		_button3.gameObject.SetActive(false);
	}

	private void SelectPlate(BaseShopItemPlate plate)
	{
		SelectPlate(plate as CommonShopItemPlate);
	}

	/// <summary>
	/// Refreshes the right panel for a plate. Any DLC progress display is always hidden first. An
	/// item locked by DLC starts its download and shows progress instead of details. Otherwise the
	/// overload matching the item's type fills the panel, and afterwards the buttons are laid out
	/// to match which of them are active.
	/// </summary>
	private void SelectPlate(CommonShopItemPlate plate)
	{
		ShowDLCDownloading(false);

		CommonShopItem item = (plate != null) ? plate.item : null;

		// Compared before assignment, so this is true when the same plate is selected again, as
		// OnItemStateChange does.
		bool sameWeaponSelected = selectedPlate == plate;
		selectedPlate = plate;

		_statsGrid.ClearStats();

		if (item == null)
		{
			ClearUI();
		}
		else if (item.IsLockedByDLC())
		{
			ClearUI();

			item.DownloadDLC();
			ShowDLCDownloading(true, item);
		}
		else if (item is WeaponShopItem)
		{
			SelectItem(item as WeaponShopItem);
		}
		else if (item is CostumeShopItem)
		{
			SelectItem(item as CostumeShopItem);
		}
		else if (item is ConsumableShopItem)
		{
			SelectItem(item as ConsumableShopItem);
		}
		else if (item is PackShopItem)
		{
			SelectItem(item as PackShopItem);
		}

		{
			// Keeps the first button's left edge fixed while resizing it. Its width is 291.6 when
			// the second button is shown, otherwise 670.68 with a larger font. Example: x -671 and
			// width 291.6 give a left edge at -816.8; at full width the centre moves to -816.8 +
			// 335.34 = -481.46.
			float button1X = _button1.cachedTransform.localPosition.x - _button1.width / 2;
			_button1.SetWidth(324f * (_button2.gameObject.activeSelf ? 0.90f : 2.07f));
			Util.SetLocalX(_button1.cachedTransform, button1X + _button1.width / 2);
			_button1.label1.lineWidth = Mathf.FloorToInt(_button1.width * 0.9f);
			UIUtil.SetFontSize(_button1.label1, _button2.gameObject.activeSelf ? 39 : 64);
		}
		{
			// The second button gets its half width next to an active first button at the base x.
			// Alone, it is widened and left-aligned to the first button's left edge.
			_button2.SetWidth(324f * (_button1.gameObject.activeSelf ? 0.90f : 2.07f));
			Util.SetLocalX(_button2.cachedTransform, _button1.gameObject.activeSelf ? _baseButton2XPos : _button1.cachedTransform.localPosition.x - _button1.width / 2 + _button2.width / 2);
			_button2.label1.lineWidth = Mathf.FloorToInt(_button2.width * 0.9f);
			UIUtil.SetFontSize(_button2.label1, 39f);
		}
		// The "or" label appears only between two visible buttons.
		_orLabel.gameObject.SetActive(_button1.gameObject.activeSelf && _button2.gameObject.activeSelf);
		if (!(sameWeaponSelected && item is ConsumableShopItem))
		{
			_button1.PlayAppearAnimation(0f);
			_button2.PlayAppearAnimation(0.2f);
			_button3.PlayAppearAnimation(0f);
		}

		RefreshPanel();
	}

	private void ShowDLCDownloading(bool show)
	{
		ShowDLCDownloading(show, null);
	}

	/// <summary>
	/// The loading info is created on first use and reused for later items. Hiding it removes the
	/// instance, so the next show creates a new one.
	/// </summary>
	private void ShowDLCDownloading(bool show, CommonShopItem item)
	{
		if (show)
		{
			if (_dlcLoadingInfo == null)
				_dlcLoadingInfo = DLCLoadingInfo.Create();

			_dlcLoadingInfo.Init(item);
		}
		else if (_dlcLoadingInfo != null)
		{
			_dlcLoadingInfo.Remove();
			_dlcLoadingInfo = null;
		}
	}

	private void SelectItem(WeaponShopItem item)
	{
		SetModel(item.GetWeaponData());
		SetTitleText(null);
		SetNameText(item.tier > 0 ? Strings.GetStringFormat("TIER {0}: {1}", item.tier, item.name) : item.name);
		SetDescription(null);
		SetMysteryBoxContent(false, null);
		SetPackContent(false, null);

		// Buyable weapons offer the second price on the first button and the default price on the
		// second. Each button is shown only if that price is available.
		if (item.CanBeBought())
		{
			_button1.gameObject.SetActive(item.IsSecondPriceAvailable());
			_button1.SetStyle(UIMainButton.Style.Normal);
			_button1.SetText(Strings.GetString("BUY"), item.formattedPrice2);
			_button1.pressSound = "menu_upgrade_purchased";
			_button1.onClick = () => { item.PurchaseForSecondPrice(); };

			_button2.gameObject.SetActive(item.IsDefaultPriceAvailable());
			_button2.SetStyle(UIMainButton.Style.Positive);
			_button2.SetText(Strings.GetString("BUY"), item.formattedPrice);
			_button2.pressSound = "menu_upgrade_purchased";
			_button2.onClick = () => { item.Purchase(); };
		}
		else if (item.IsBought())
		{
			_button1.gameObject.SetActive(item.CanBeUpgraded());
			_button1.SetStyle(UIMainButton.Style.Positive);
			_button1.SetText(Strings.GetString("UPGRADE"));
			_button1.pressSound = "menu_upgrade_item";
			_button1.onClick = () => { Singleton.nui.OpenUpgradeScreen(item, Singleton.nui.OpenShopScreenLastGroup); };

			_button2.gameObject.SetActive(item.CanBeEquipped());
			_button2.SetStyle(UIMainButton.Style.Positive);
			_button2.SetText(Strings.GetString("EQUIP"));
			_button2.pressSound = "menu_item_equipped";
			_button2.onClick = () => { item.Equip(); };
		}
		else
		{
			_button1.gameObject.SetActive(true);
			_button1.SetStyle(UIMainButton.Style.Disabled);
			_button1.SetText(Strings.GetString("LOCKED"));
			_button1.pressSound = "menu_upgrade_item";
			_button1.onClick = null;

			_button2.gameObject.SetActive(false);
		}

		_button3.gameObject.SetActive(false);

		// Comparison cache
		ShopConfigGroup.Reference equippedGroupRef = Singleton.shopData.shopConfig.FindGroup(lastGroupName).rawItemRefs.Find(r => r.item is WeaponShopItem && (r.item as WeaponShopItem).IsEquipped());
		WeaponShopItem cmpEquippedItem = equippedGroupRef == null ? null : equippedGroupRef.item as WeaponShopItem;
		IEnumerable<WeaponShopItem> boughtWeaponItems = Singleton.shopData.shopConfig.FindGroup(lastGroupName).rawItemRefs.Where(r => r.item is WeaponShopItem && (r.item as WeaponShopItem).IsBought()).Select(i => i.item as WeaponShopItem);
		bool cmpAnyBoughtItems = boughtWeaponItems.Count() > 0;
		WeaponShopItem cmpBoughtAverageItem = null;
		if (cmpAnyBoughtItems)
		{
			foreach (WeaponShopItem npcItem in boughtWeaponItems)
			{
				if (cmpBoughtAverageItem == null || npcItem.powerBase > cmpBoughtAverageItem.powerBase)
				{
					cmpBoughtAverageItem = npcItem;
				}
			}
		}

		{
			int curPower = cmpEquippedItem != null ? cmpEquippedItem.power : (cmpAnyBoughtItems ? cmpBoughtAverageItem.power : item.power);
			float curDamage = cmpEquippedItem != null ? cmpEquippedItem.damage : (cmpAnyBoughtItems ? cmpBoughtAverageItem.damage : item.damage);
			float curAccuracy = cmpEquippedItem != null ? cmpEquippedItem.accuracy : (cmpAnyBoughtItems ? cmpBoughtAverageItem.accuracy : item.accuracy);
			float curRateOfFire = cmpEquippedItem != null ? cmpEquippedItem.rateOfFire : (cmpAnyBoughtItems ? cmpBoughtAverageItem.rateOfFire : item.rateOfFire);
			float curOverheatTime = cmpEquippedItem != null ? cmpEquippedItem.overheatTime : (cmpAnyBoughtItems ? cmpBoughtAverageItem.overheatTime : item.overheatTime);

			// True only if the selected weapon's powerBase is strictly above the baseline. It
			// marks the accuracy, rate and overheat rows, while the damage row always passes
			// false.
			bool betterItem = item.powerBase > (cmpEquippedItem != null ? cmpEquippedItem.powerBase : (cmpAnyBoughtItems ? cmpBoughtAverageItem.powerBase : item.powerBase));

			// Bars are scaled against the maximum stats for this weapon's type.
			ShopData.WeaponShopStats maxGunStats = Singleton.shopData.maxShopWeaponStatsByType[item.GetWeaponData().type];
			_statsGrid.AddStat(Strings.GetString("Damage"), curDamage, item.damage, maxGunStats.damage, StatsInfoElement.Mode.Override, false);
			_statsGrid.AddStat(Strings.GetString("Accuracy"), curAccuracy, item.accuracy, maxGunStats.accuracy, StatsInfoElement.Mode.Override, betterItem);
			_statsGrid.AddStat(Strings.GetString("Rate Of Fire"), curRateOfFire, item.rateOfFire, maxGunStats.rateOfFire, StatsInfoElement.Mode.Override, betterItem);
			_statsGrid.AddStat(Strings.GetString("Overheat Time"), curOverheatTime, item.overheatTime, maxGunStats.overheatTime, StatsInfoElement.Mode.Override, betterItem);
			SetPower(item.power, item.powerMax, curPower);
		}
	}

	private void SelectItem(ConsumableShopItem item)
	{
		string modelFullPath = item.model;
		SetModelFromResource(modelFullPath, Util.StringToVector(item.modelPos), Util.StringToVector(item.modelRot), Util.RGBAFromString(item.modelColor));
		SetPower(null);
		SetTitleText(item.name);
		SetNameText(null);
		SetDescription(item.GetShopDescription());
		// Only box items show the mystery-box contents; for them the second button is turned into
		// EXAMINE below.
		SetMysteryBoxContent(item is BoxShopItem, item as BoxShopItem);
		SetPackContent(false, null);

		_button2.gameObject.SetActive(item.CanBeBought());
		_button2.SetStyle(UIMainButton.Style.Positive);
		_button2.SetText(Strings.GetString("BUY"), item.formattedPrice);
		_button2.onClick = () => { item.Purchase(); };

		_button1.gameObject.SetActive(false);
		_button3.gameObject.SetActive(false);

		_button1.SetStyle(UIMainButton.Style.Normal);
		if (item is BoxShopItem)
		{
			BoxShopItem boxShopItem = item as BoxShopItem;
			_button2.SetText(Strings.GetString("EXAMINE"), string.Empty);
			// The box price is formatted as hard currency for "hard" and as RP for any other
			// currency value.
			string boxPriceString = boxShopItem.currency == "hard" ? UIUtil.FormatHcCurrencyString(boxShopItem.price) :  UIUtil.FormatRpCurrencyString(boxShopItem.price);
			_button1.gameObject.SetActive(true);
			_button1.SetText(Strings.GetString("BUY"), boxPriceString);
			_button1.onClick = () =>
			{
				// Need to check before actual purchase to avoid Shop update and plate state changes
				if(boxShopItem.currency == "hard" && Singleton.playerInfo.stats.hardCurrency >= boxShopItem.price)
				{
					Singleton.playerInfo.stats.SpendMoney("hard", boxShopItem.price, "OneSpin", "MysteryBox", "DEBIT_IN_APP_PURCHASE");
					Singleton.playerInfo.stats.AddMysteryBoxSpinCount(boxShopItem.id, 1);
					item.Purchase();
				}
				else if(boxShopItem.currency == "rp" && Singleton.playerInfo.stats.rp >= boxShopItem.price)
				{
					Singleton.playerInfo.stats.SpendRP(boxShopItem.price, "OneSpin", "MysteryBox");
					Singleton.playerInfo.stats.AddMysteryBoxSpinCount(boxShopItem.id, 1);
					item.Purchase();
				}
				else
				{
					Singleton.nui.ShowNotEnoughMoney(boxShopItem.currency, boxShopItem.price);
				}
			};
		}
	}

	/// <summary>
	/// Fills the panel for a costume. An upgrade counter is shown as the description title only
	/// when the costume can be upgraded.
	/// </summary>
	private void SelectItem(CostumeShopItem item)
	{
		var costumeData = item.GetCostumeData();
		var upgradeSumNodeData = costumeData.upgradeSumNode;

		SetModel(costumeData);
		SetPower(null);
		SetTitleText(null);
		SetNameText(item.name);
		string upgradesString = string.Empty;
		if (item.CanBeUpgraded())
		{
			upgradesString += Strings.GetStringFormat("UPGRADES: {0}/{1}", upgradeSumNodeData.summedNodes, upgradeSumNodeData.summedNodesMax);
		}
		SetDescription(costumeData.localizedDescription1, costumeData.localizedDescription2, upgradesString, item.miniIcon);
		SetMysteryBoxContent(false, null);
		SetPackContent(false, null);

		if (item.CanBeBought())
		{
			_button1.gameObject.SetActive(item.IsSecondPriceAvailable());
			_button1.SetStyle(UIMainButton.Style.Normal);
			_button1.SetText(Strings.GetString("BUY"), item.formattedPrice2);
			_button1.pressSound = "menu_upgrade_purchased";
			_button1.onClick = () => { item.PurchaseForSecondPrice(); };

			_button2.gameObject.SetActive(item.IsDefaultPriceAvailable());
			_button2.SetStyle(UIMainButton.Style.Positive);
			_button2.SetText(Strings.GetString("BUY"), item.formattedPrice);
			_button2.pressSound = "menu_upgrade_purchased";
			_button2.onClick = () => { item.Purchase(); };
		}
		else if (item.IsBought())
		{
			_button1.gameObject.SetActive(true);
			_button1.SetStyle(UIMainButton.Style.Positive);
			_button1.SetText(Strings.GetString("UPGRADE"));
			_button1.pressSound = "menu_upgrade_item";
			if(item.CanBeUpgraded())
			{
				_button1.onClick = () => { Singleton.nui.OpenUpgradeScreen(item, Singleton.nui.OpenShopScreenLastGroup); };
			}
			else
			{
				_button1.onClick = () => { Singleton.nui.OpenStatsUpgradeScreen(Singleton.nui.OpenShopScreenLastGroup); };
			}

			_button2.gameObject.SetActive(item.CanBeEquipped());
			_button2.SetStyle(UIMainButton.Style.Positive);
			_button2.SetText(Strings.GetString("EQUIP"));
			_button2.pressSound = "menu_item_equipped";
			_button2.onClick = () => { item.Equip(); };
		}
		else if (item.IsLocked())
		{
			_button1.gameObject.SetActive(true);
			_button1.SetStyle(UIMainButton.Style.Disabled);
			_button1.SetText(Strings.GetString("LOCKED"));
			_button1.pressSound = "menu_upgrade_item";
			_button1.onClick = null;

			_button2.gameObject.SetActive(false);
		}
		else if(costumeData.IsUnlockedThroughStatsUpgrades()) /* possible to unlock via stats upgrades */
		{
			_button1.gameObject.SetActive(true);
			_button1.SetStyle(UIMainButton.Style.Disabled);
			_button1.SetText(Strings.GetString("LOCKED"));
			_button1.pressSound = "menu_upgrade_item";
			_button1.onClick = () => { Singleton.nui.OpenStatsUpgradeScreen(Singleton.nui.OpenShopScreenCostumes); };

			_button2.gameObject.SetActive(false);
		}

		_button3.gameObject.SetActive(false);
	}

	/// <summary>
	/// Fills the panel for a pack. SetPackContent clears the 3D model and shows the pack plates.
	/// </summary>
	private void SelectItem(PackShopItem item)
	{
		SetPower(null);
		SetTitleText(item.name);
		SetNameText(null);
		SetDescription(item.GetShopDescription());
		SetMysteryBoxContent(false, null);
		SetPackContent(true, item);

		// "hard" uses hard currency formatting, "soft" uses soft currency formatting, and anything
		// else is formatted as RP.
		string priceString = item.currency == "hard" ? UIUtil.FormatHcCurrencyString(item.salePrice) : item.currency == "soft" ? UIUtil.FormatScCurrencyString(item.salePrice) : UIUtil.FormatRpCurrencyString(item.salePrice);
		string basePriceString = item.currency == "hard" ? UIUtil.FormatHcCurrencyString(item.basePrice) : item.currency == "soft" ? UIUtil.FormatScCurrencyString(item.basePrice) : UIUtil.FormatRpCurrencyString(item.basePrice);

		// During an active on-start special, the big button shows the sale price, the discount
		// text and the base price. Otherwise the normal second button shows the regular formatted
		// price.
		if(item.justOnStart && item.IsOnSpecialActive())
		{
			_button2.gameObject.SetActive(false);

			_button3.gameObject.SetActive(item.CanBeBought());
			_button3.SetStyle(UIBigButton.Style.Positive);
			_button3.SetText(Strings.GetString("BUY"), priceString, Strings.GetStringFormat(item.saleDescription, item.saleDiscount), basePriceString);
			_button3.label3.shrinkToFit = true;
			_button3.label3.maxLineCount = 1;
			_button3.label3.lineWidth = 280;
			_button3.onClick = () => { item.Purchase(); };
		}
		else
		{
			_button3.gameObject.SetActive(false);

			_button2.gameObject.SetActive(item.CanBeBought());
			_button2.SetStyle(UIMainButton.Style.Positive);
			_button2.SetText(Strings.GetString("BUY"), item.formattedPrice);
			_button2.onClick = () => { item.Purchase(); };
		}

		_button1.gameObject.SetActive(false);
	}

	private void SetTitleText(string text)
	{
		// A null or empty text hides the title, and the typing animation runs only for non-empty
		// text.
		_titleLabel.gameObject.SetActive(!string.IsNullOrEmpty(text));
		_titleLabel.text = text;
		if(!string.IsNullOrEmpty(text))
		{
			UIAnimation anim = Util.GetOrAddComponent<UIAnimationTypingText>(_titleLabel.gameObject).Setup(text, 0.3f, BottomAppearDuration);
			anim.ForcePlay();
		}
	}

	private void SetNameText(string text)
	{
		_nameLabel.gameObject.SetActive(!string.IsNullOrEmpty(text));
		_nameLabel.text = text;
		if(!string.IsNullOrEmpty(text))
		{
			UIAnimation anim = Util.GetOrAddComponent<UIAnimationTypingText>(_nameLabel.gameObject).Setup(text, 0.3f, BottomAppearDuration);
			anim.ForcePlay();
		}
	}

	private void SetDescription(string text1)
	{
		SetDescription(text1, null, null, null);
	}

	/// <summary>
	/// With only text1, the small description is shown. With text1 and text2, the large block with
	/// title and icon is shown, its parts animated in staggered. If text1 is empty, both are
	/// hidden, even when text2 is set.
	/// </summary>
	private void SetDescription(string text1, string text2, string title, Texture icon)
	{
		bool visible1 = !string.IsNullOrEmpty(text1);
		bool visible2 = visible1 && !string.IsNullOrEmpty(text2);
		bool noTextVisible = visible1 && string.IsNullOrEmpty(text2);
		_descriptionLabel.cachedTransform.parent.gameObject.SetActive(noTextVisible);
		if(noTextVisible)
		{
			_descriptionLabel.text = text1;
			Util.GetOrAddComponent<UIAnimationTypingText>(_descriptionLabel.gameObject).Setup(text1, 0.3f, BottomAppearDuration).ForcePlay();
		}

		_descriptionBigLabel1.cachedTransform.parent.gameObject.SetActive(visible2);
		if(visible2)
		{
			_descriptionBigLabel1.text = text1;
			_descriptionBigLabel2.text = text2;
			_descriptionBigTitleLabel.text = title;
			UIUtil.SetTexture(_descriptionBigIcon, icon);

			Util.GetOrAddComponent<UIAnimationTypingText>(_descriptionBigLabel1.gameObject).Setup(text1, 0.3f, 0.3f).ForcePlay();
			Util.GetOrAddComponent<UIAnimationTypingText>(_descriptionBigLabel2.gameObject).Setup(text2, 0.3f, 0.45f).ForcePlay();
			Util.GetOrAddComponent<UIAnimationTypingText>(_descriptionBigTitleLabel.gameObject).Setup(title, 0.3f, 0.45f).ForcePlay();
			AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_descriptionBigIcon.gameObject)).Setup(0f, 0.6f).Play();
			Util.GetOrAddComponent<UIAnimationAlpha>(_descriptionBigIcon.gameObject).Setup(0f, 1f, 0f, 0.6f).Play();
			AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_descriptionBigLabel1.gameObject)).Setup(0.3f, 0.6f).Play();
			AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_descriptionBigLabel2.gameObject)).Setup(0.3f, 0.75f).Play();
			AnimationPresets.SetupPresetForText(Util.GetOrAddComponent<UIAnimationShaderDistortionTextureLabel>(_descriptionBigTitleLabel.gameObject)).Setup(0.3f, 0.75f).Play();
			Util.GetOrAddComponent<UIAnimationScaleRelative>(_descriptionBigBack1.gameObject).Setup(new Vector2(0.001f, 1f), Vector2.one, 0f, 0.6f).Play();
			Util.GetOrAddComponent<UIAnimationScaleRelative>(_descriptionBigBack2.gameObject).Setup(new Vector2(0.001f, 1f), Vector2.one, 0f, 0.6f).Play();
			Util.GetOrAddComponent<UIAnimationScaleRelative>(_descriptionBigLine.gameObject).Setup(new Vector2(1f, 0.001f), Vector2.one, 0.1f, 0.6f).Play();
		}
	}

	/// <summary>
	/// When visible, the weapon texture comes from the first valuable entry in the box, or is
	/// cleared if there is none. The currency icon depends on the box currency: the HC icon when it
	/// is not "hard", the RP icon when it is "hard". The other icons follow visible alone.
	/// </summary>
	private void SetMysteryBoxContent(bool visible, BoxShopItem boxShopItem)
	{
		_mysteryBoxContent.SetActive(visible);
		if(visible && boxShopItem != null)
		{
			var visibleBox = BoxData.AllInBox(boxShopItem.id).Where(b => b.IsValuable()).FirstOrDefault();
			if (visibleBox != null)
			{
				var item = Singleton.shopData.GetShopItem(visibleBox.GetItem()) as BaseShopItem;
				_mysteryBoxWeaponTexture.mainTexture = item.imageTexture;
			}
			else
			{
				_mysteryBoxWeaponTexture.mainTexture = null;
			}

			_mysteryBoxHCIcon.gameObject.SetActive(boxShopItem.currency != "hard");
			_mysteryBoxRPIcon.gameObject.SetActive(boxShopItem.currency == "hard");
		}
		_mysteryBoxSCIcon.gameObject.SetActive(visible);
		_mysteryBoxItemIcon1.gameObject.SetActive(visible);
		_mysteryBoxItemIcon2.gameObject.SetActive(visible);
	}

	private void SetPackContent(bool visible, PackShopItem packShopItem)
	{
		if(visible)
		{
			// An empty resource path is passed here so the pack plates are shown without a 3D
			// model.
			SetModelFromResource(string.Empty, Vector3.zero, Vector3.zero, Color.white);
		}
		_packPlates.SetPackContent(visible, packShopItem);
	}

	private void SetPower(int? power)
	{
		SetPower(power, 0, 0);
	}

	/// <summary>
	/// A null power hides the label. Otherwise the value is coloured against comparePower: positive
	/// above, negative below, white when equal. Example: 120 against 100 is shown in the positive
	/// colour as 120 out of maxPower.
	/// </summary>
	private void SetPower(int? power, int maxPower, int comparePower)
	{
	    _powerLabel.gameObject.SetActive(power != null);
		int val = power != null ? power.Value : 0;
		UIColors colors = Singleton.nui.colors;
		var powerColor = val > comparePower ? colors.statsPositive : val < comparePower ? colors.statsNegative : Color.white;
		_powerLabel.text = Strings.GetStringFormat("POWER: {0}", UIUtil.ToNGUIString(powerColor) + UIUtil.FpSymbol + val + "[-]/" + maxPower);
	}

	private void SetModelFromResource(string resourcePath, Vector3 pos, Vector3 rot, Color color)
	{
		_modelCamera.SetModelFromResource(resourcePath, pos, rot, color);
	}

	private void SetModel(WeaponData data)
	{
		_modelCamera.SetModel(data);
	}

	private void SetModel(CostumeData data)
	{
		_modelCamera.SetModel(data);
	}

	private void OnWindowOpen(NUIWindow w)
	{
		UpdateModelVisibility();
	}

	private void OnWindowClose(NUIWindow w)
	{
		UpdateModelVisibility();
	}

	/// <summary>
	/// The model and logo cameras render, and the model collider takes input, only while no popup
	/// is open.
	/// </summary>
	private void UpdateModelVisibility()
	{
		bool isSet = Singleton.nui.GetActivePopupsCount() == 0;
		_modelCamera.camera.enabled = isSet;
		_modelCamera.EnableCollider(isSet);

		if(_logoOCP != null)
		{
			_logoOCP.logoCamera.enabled = isSet;
		}
	}

	/// <summary>
	/// Set by the selectedPlate setter; cleared once the plate is centred or the user drags the
	/// panel.
	/// </summary>
	private bool _scrollToSelectedPlate = false;
	
	void Update()
	{
		if(_selectedPlate != null && _scrollToSelectedPlate)
		{
			// Any drag momentum means the user is scrolling, so automatic centring stops.
			if(Mathf.Abs(_dragPanel.currentMomentum.x) > 0.005f)
			{
				_scrollToSelectedPlate = false;
			}
			else
			{
				//This move child to center with acceleration at the start
				//move of 0.01 coordinate
				Vector3 platePos = Singleton.nui.uiCamera.cachedCamera.WorldToViewportPoint(_selectedPlate.transform.position);
				// The offset is the plate's viewport x minus 0.5; its sign gives the direction.
				// The step is capped at the offset in pixels so it cannot overshoot, and deltaTime
				// is capped at 0.1 s so a long frame cannot jump far. The speed comes from
				// cubicOut applied to the clamped offset scaled by 1.3.
				float x_coord = (platePos.x - 0.5f);
				float abs_pixel_len = Mathf.Abs(x_coord * UIUtil.ScreenWidth());
				float speed = Interpolators.cubicOut(Mathf.Clamp01(Mathf.Abs(x_coord) * 1.3f), 40, 4960f, 1);
				_dragPanel.MoveRelative(new Vector3(Mathf.Clamp(- Mathf.Sign(x_coord) * Mathf.Min(Time.deltaTime, 0.1f) * speed, -abs_pixel_len, abs_pixel_len), 0, 0));
				if(Mathf.Abs(x_coord) < 0.01f) //everything is ok
				{
					_scrollToSelectedPlate = false;
				}
			}
		}

		// While the selected item is locked by an event, the first button shows the time until the
		// event starts, refreshed through Util.DoRarely with a 0.5 s interval.
		if (_selectedPlate != null && Util.DoRarely(this, "timer_check", 0.5f))
		{
			if (_selectedPlate.item.IsLockedByEvent())
			{
				_button1.SetText(Strings.GetString("LOCKED"), Util.ToRBCStyleString(Singleton.data.missionEvent.timeTillStart, true));
			}
		}
	}

	/// <summary>
	/// Looks up the "Hidden" child on every access; the boxes count as opened while that child is
	/// inactive.
	/// </summary>
	private GameObject tutorialBlindBoxes
	{
		get
		{
			Transform hidden = transform.Find("Hidden");
			return hidden.gameObject;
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
	/// <summary>
	/// Sets the second light colour on the model camera's shop shader helper, which must be
	/// attached to the camera.
	/// </summary>
	public void SetLight2Color(Color color)
	{
		ShaderHelperShopScreen helper = _modelCamera.GetComponent<ShaderHelperShopScreen>();
		helper.light02.color = color;
	}
}
