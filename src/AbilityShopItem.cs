/*
 * Shop entry for an ability, keyed by id: it counts as bought once the player's ability set
 * contains the id, can be bought only until then, and giving it adds the id to that set. Clone
 * makes a fresh item and copies this one's values into it through Override.
 */
using System.Xml.Serialization;

[XmlType("abilityItem")]
public class AbilityShopItem : CommonShopItem
{
    public override string GetShopPrefabPath()
    {
        return "AbilityShopItemPlate";
    }
    
    public override ShopConfigItem Clone()
    {
        var result = new AbilityShopItem();
        Override(result);
        return result;
    }

    public override void Override(ShopConfigItem other)
    {
        base.Override(other);
        var otherItem = other as AbilityShopItem;
    }

    public override bool CanBeBought()
    {
        return !IsBought();
    }
    
    public override bool IsBought()
    {
        return Singleton.playerInfo.abilities.HasAbility(id);
    }
    
    public override void Give()
    {
        Singleton.playerInfo.abilities.AddAbility(id);
    }
}
