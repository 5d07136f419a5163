using System;
using UnityEngine;

/// <summary>
/// Plate of one shop item in a shop list (prefabs under "Plates/"). Init fills the parts every
/// plate has (name, picture; for a store item its price), then lets the item fill the rest. A tap
/// reports the item through onClick.
/// </summary>
public class BaseShopItemPlate : NUIElement
{
	public Action<BaseShopItem> onClick;

	protected BaseShopItem _item;
	protected UISprite _back;
	protected UILabel _nameLabel;
	protected UITexture _image;
	protected UILabel _numberLabel;
	protected UILabel _priceLabel;

	protected virtual void Awake()
	{
		GetComponent(ref _back, "Back");
		GetComponent(ref _nameLabel, "Name");
		GetComponent(ref _image, "Image");
		GetComponent(ref _numberLabel, "Number");
		GetComponent(ref _priceLabel, "Price");

		GetComponent<UIBaseButton>().onClick += () =>
		{
			if (onClick != null)
			{
				onClick(_item);
			}
		};
	}

	public virtual void Init(BaseShopItem item)
	{
		_item = item;
		if (_nameLabel != null)
		{
			_nameLabel.text = item.name;
		}
		if (_image != null)
		{
			UIUtil.SetTexture(_image, item.imageTexture);
		}
		var iapItem = item as IAPShopItem;
		if (_priceLabel != null && iapItem != null)
		{
			_priceLabel.text = iapItem.GetPriceAsString();
		}
		item.SetupShopPlate(this);
	}

	/// <summary>
	/// The plate's place in the list, counted from 1.
	/// </summary>
	public void SetNumber(int number)
	{
		if (_numberLabel != null)
		{
			_numberLabel.text = number.ToString();
		}
	}

	public virtual float GetWidth()
	{
		return UIUtil.GetWidth(_back) * cachedTransform.localScale.x;
	}

	public virtual float GetHeight()
	{
		return UIUtil.GetHeight(_back) * cachedTransform.localScale.y;
	}

	public int GetSelectionPriority()
	{
		return _item.selectionPriority;
	}

	public virtual void PlayAppearAnimation(float delay)
	{
		gameObject.AddComponent<UIAnimationAlpha>().Setup(0.01f, 1f, delay, 0.3f, Interpolators.EasingType.Linear).Play();
	}
}
