using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Plate of a weapon type on the shop's landing list; it stands for no single item, so Init takes
/// null. Shows the type's icon and plural name, and the sale badge of the type's shop group.
/// </summary>
public class WeaponTypePlate : BaseShopItemPlate
{
	private UISprite _icon;
	private SaleBadge _saleBadge;

	protected override void Awake()
	{
		GetComponent(ref _icon, "Icon");
		GetComponent(ref _saleBadge, "Sale");
		base.Awake();
	}

	public override void Init(BaseShopItem item)
	{
		_item = item;
	}

	public void SetWidth(float width)
	{
		UIUtil.SetSize(_back, width / cachedTransform.localScale.x, UIUtil.GetHeight(_back));
		var collider = GetComponent<BoxCollider>();
		if (collider != null)
		{
			collider.size = new Vector3(width / cachedTransform.localScale.x, collider.size.y, collider.size.z);
		}
	}

	public void SetType(WeaponData.Type type)
	{
		_nameLabel.text = type.ToLocalizedName(true);
		_icon.spriteName = type.ToSpriteName();
	}

	public void SetSaleBadge(string groupName)
	{
		_saleBadge.Init(new List<string> { groupName });
	}
}
