/*
 * Common base for shop entries read from XML: it adds an image name turned into a texture on each
 * read, a localized display name and an obsolete flag that raises an event when set. Override
 * copies this item's non-null values onto another item, so a subclass's Clone builds a fresh
 * instance and pushes its own values into it.
 */
using System.Xml.Serialization;
using UnityEngine;

public abstract class BaseShopItem : ShopConfigItem
{
    public enum CurrencyType { hard, soft, rp }

    public event System.Action onBecomeObsolete;

    [XmlAttribute("image")]
    public string image;

    [XmlIgnore]
    public bool isObsolete;
    
    public abstract string GetShopPrefabPath();

    public Texture imageTexture
    {
        get { return Util.LoadFromResourcesOrBundles<Texture>("Assets/UI/Shop/Textures/Bundles", image); }
    }

    public virtual int selectionPriority
    {
        get { return 1; }
    }

    public override void Override(ShopConfigItem other)
    {
        base.Override(other);
        var item = other as BaseShopItem;
        OverrideValue(ref item.image, image);
    }

    public virtual string name
    {
        get { return Zenmetor.Localization.Strings.GetString(nameId); }
    }

    public ShopConfigGroup GetShopGroup()
    {
		return Singleton.shopData.FindGroupWithItem(this);
    }

    /// <summary>
    /// Copies thisValue into otherValue only when it has a value, so a null on this side leaves the
    /// target's existing value in place.
    /// </summary>
    public static void OverrideValue<T>(ref T? otherValue, T? thisValue) where T : struct
    {
        if (thisValue != null) otherValue = (T?)thisValue;
    }

    public static void OverrideValue<T>(ref T otherValue, T thisValue) where T : class
    {
        if (thisValue != null) otherValue = thisValue;
    }

    public virtual void Purchase()
    {

    }

    public virtual void RefreshState()
    {

    }

    public virtual void Check()
    {
    }
    
    public virtual void SetupShopPlate(BaseShopItemPlate plate)
    {
    }
    
    public void MarkObsolete()
    {
        isObsolete = true;
        if (onBecomeObsolete != null) onBecomeObsolete();
    }
}
