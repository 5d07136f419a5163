/*
 * Awake finds each child part by its path before base Awake runs, then records the picture's
 * prefab scale and position so the resize methods work from those values. Init relays the item's
 * state changes through the plate's own event and clears the selection before base Init. Each
 * setter shows or hides one part and fills it. TimerShop redraws its label from the item's sale
 * time left.
 */
using System;
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Plate of a common shop item (weapon, costume, consumable, pack): status, prices, sale and timer
/// blocks, tier, power and description lines, all filled by the item's SetupShopPlate. Passes the
/// item's state changes on through onStateChange.
/// </summary>
public class CommonShopItemPlate : BaseShopItemPlate
{
	public enum SpecialBlockState
	{
		NONE,
		EVENT
	}

	/// <summary>
	/// Countdown of a timed sale, ticking once a second.
	/// </summary>
	public class TimerShop : MonoBehaviour
	{
		/// <summary>
		/// Refresh runs only once an item is set, and the label is looked up on the first refresh.
		/// </summary>
		private CommonShopItem _item;
		private UILabel _label;

		public void SetTime(CommonShopItem item)
		{
			_item = item;
			Refresh();
		}

		void Update()
		{
			if (_item != null && Util.DoRarely(this, "timer", 1f))
			{
				Refresh();
			}
		}

		private void Refresh()
		{
			if (_label == null)
			{
				_label = GetComponentInChildren<UILabel>();
			}
			// The item's value is read as ticks, so 600,000,000 shows one minute; a negative value
			// shows as zero.
			_label.text = Util.ToRBCStyleString(new TimeSpan(Math.Max(0L, _item.GetSaleTimeLeft())), true);
		}
	}

	public event Action onStateChange;

	public Color statusBackColor = Color.white;
	public Color statusBackBlueColor = new Color(0.4f, 0.7f, 1f, 1f);
	public Color statusBackRedColor = new Color(1f, 0.3f, 0.3f, 1f);

	public GameObject saleBlock;
	public GameObject timerBlock;
	public UILabel saleLabel;
	public UILabel priceHardPrevLabel;
	public UILabel priceHardLabel;
	public UILabel priceSoftLabel;
	public UILabel alternativeLabel;
	public UILabel statusLabel;
	public Transform pricesBlock;
	public UISprite priceHardBack;
	public TimerShop timerShop;

	private UISprite _statusBack;
	private UISprite _hexagon;
	private UITexture _miniIcon;
	private GameObject _specialBlock;
	private UILabel _powerLabel;
	private UILabel _tierLabel;
	private UILabel _description1;
	private UILabel _description2;
	private GameObject _selection;
	private Vector3 _imageScale;
	private Vector3 _imagePos;

	public CommonShopItem item { get; private set; }

	/// <summary>
	/// This property can only be set, and it does nothing if the plate has no Selection child.
	/// </summary>
	public bool selected
	{
		set
		{
			if (_selection != null)
			{
				_selection.SetActive(value);
			}
		}
	}

	protected override void Awake()
	{
		saleBlock = Util.FindChild(this, "Sale");
		timerBlock = Util.FindChild(this, "Timer");
		GetComponent(ref saleLabel, "Sale/Label");
		GetComponent(ref timerShop, "Timer");
		GetComponent(ref pricesBlock, "Prices");
		GetComponent(ref priceHardBack, "Prices/HardBack");
		GetComponent(ref priceHardPrevLabel, "Prices/HardPrevLabel");
		GetComponent(ref priceHardLabel, "Prices/HardLabel");
		GetComponent(ref priceSoftLabel, "Prices/SoftLabel");
		GetComponent(ref alternativeLabel, "Prices/AlternativeLabel");
		GetComponent(ref statusLabel, "Status/Label");
		GetComponent(ref _statusBack, "Status/Back");
		GetComponent(ref _hexagon, "Hexagon");
		GetComponent(ref _miniIcon, "MiniIcon");
		_specialBlock = Util.FindChild(this, "Special");
		GetComponent(ref _powerLabel, "Power");
		GetComponent(ref _tierLabel, "Tier");
		GetComponent(ref _description1, "Description1");
		GetComponent(ref _description2, "Description2");
		_selection = Util.FindChild(this, "Selection");
		// _image is read only after base.Awake has run.
		base.Awake();
		// These prefab values are saved once, so the scale is never compounded: calling
		// ChangeTextureSize with a scale of 2 twice leaves the picture at 2x, not 4x.
		_imageScale = _image.cachedTransform.localScale;
		_imagePos = _image.cachedTransform.localPosition;
	}

	public override void Init(BaseShopItem item_)
	{
		item = item_ as CommonShopItem;
		item.onStateChange += () =>
		{
			// The relayed event fires only when something has subscribed to the plate.
			if (onStateChange != null)
			{
				onStateChange();
			}
		};
		selected = false;
		base.Init(item_);
	}

	public void SetStatusBackBlue(bool on)
	{
		// Blue and red share one back, so the last call wins; turning either one off restores
		// statusBackColor, even if the other was the one showing.
		_statusBack.color = on ? statusBackBlueColor : statusBackColor;
	}

	public void SetStatusBackRed(bool on)
	{
		_statusBack.color = on ? statusBackRedColor : statusBackColor;
	}

	public void SetHexagonEnabled(bool on)
	{
		SetHexagonEnabled(on, 1f);
	}

	public void SetHexagonEnabled(bool on, float alpha)
	{
		// The alpha is set even while the hexagon is hidden, so it still applies when the hexagon
		// is shown again.
		_hexagon.gameObject.SetActive(on);
		_hexagon.alpha = alpha;
	}

	public void SetMiniIcon(Texture texture)
	{
		// A null texture hides the mini icon.
		_miniIcon.gameObject.SetActive(texture != null);
		UIUtil.SetTexture(_miniIcon, texture);
	}

	public void SetSpecialBlock(SpecialBlockState state)
	{
		// Any state other than NONE shows the block; EVENT is the only such state.
		_specialBlock.SetActive(state != SpecialBlockState.NONE);
	}

	public void SetPower(bool show, int power, int powerMax)
	{
		_powerLabel.gameObject.SetActive(show);
		// The text is filled even when hidden; a power of 40 out of 100 gives the FP symbol
		// followed by "40/100".
		_powerLabel.text = UIUtil.FpSymbol + power + "/" + powerMax;
	}

	/// <summary>
	/// A tier below 1 hides the tier mark.
	/// </summary>
	public void SetTier(int tier)
	{
		_tierLabel.gameObject.SetActive(tier > 0);
		// The label is still formatted when the tier mark is hidden.
		_tierLabel.text = Strings.GetStringFormat("TIER {0}", tier);
	}

	/// <summary>
	/// Scales the picture from its prefab size and moves it to (x, y).
	/// </summary>
	public void ChangeTextureSize(float scaleX, float scaleY, float x, float y)
	{
		_image.cachedTransform.localScale = new Vector3(_imageScale.x * scaleX, _imageScale.y * scaleY, _imageScale.z);
		// The new position keeps the prefab's z.
		_image.cachedTransform.localPosition = new Vector3(x, y, _imagePos.z);
	}

	/// <summary>
	/// With isScale the two values scale the picture, otherwise they are its position.
	/// </summary>
	public void ChangeTextureSize(float a, float b, bool isScale)
	{
		// Only one pair changes: scaling leaves the position as it is, and moving leaves the scale
		// as it is.
		if (isScale)
		{
			_image.cachedTransform.localScale = new Vector3(_imageScale.x * a, _imageScale.y * b, _imageScale.z);
		}
		else
		{
			_image.cachedTransform.localPosition = new Vector3(a, b, _imagePos.z);
		}
	}

	public void ChangeTextureColor(Color color)
	{
		_image.color = color;
	}

	public void SetDescriptions(string text1, string text2)
	{
		_description1.text = text1;
		_description2.text = text2;
	}
}
