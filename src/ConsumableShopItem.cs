using System.Xml.Serialization;
using Zenmetor.Localization;

/// <summary>
/// Shop entry of a consumable; the item id is the consumable's id in the player's inventory, and
/// each purchase adds one. The model attributes place the shop's 3D preview.
/// </summary>
[XmlType("consumableItem")]
public class ConsumableShopItem : CommonShopItem
{
    [XmlAttribute("model")]
    public string model;

    [XmlAttribute("modelPos")]
    public string modelPos;

    [XmlAttribute("modelRot")]
    public string modelRot;

    [XmlAttribute("modelColor")]
    public string modelColor;

    /// <summary>
    /// A format string; {0} is the number the player owns.
    /// </summary>
    [XmlAttribute("description")]
    public string description;

    public override string GetShopPrefabPath()
    {
        return "CommonShopItemPlate";
    }

    public override void Override(ShopConfigItem other)
    {
        base.Override(other);
        var o = other as ConsumableShopItem;
        OverrideValue(ref o.model, model);
        OverrideValue(ref o.modelPos, modelPos);
        OverrideValue(ref o.modelRot, modelRot);
        OverrideValue(ref o.modelColor, modelColor);
        OverrideValue(ref o.description, description);
    }

    public override ShopConfigItem Clone()
    {
        var clone = new ConsumableShopItem();
        Override(clone);
        return clone;
    }

    public virtual int GetCountInPlayersInventory()
    {
        return Singleton.playerInfo.consumables.GetConsumableCount(id);
    }

    public override string GetShopDescription()
    {
        return string.IsNullOrEmpty(description) ? string.Empty : Strings.GetStringFormat(description, GetCountInPlayersInventory());
    }

    public override void Give()
    {
        Singleton.playerInfo.consumables.AddConsumable(id, 1);
    }
}
