/*
 * Mystery box entry whose Give opens the box popup rather than adding anything to an inventory; it
 * reports an inventory count of zero and counts as purchased once given.
 */
using System.Xml.Serialization;

[XmlType("boxItem")]
public class BoxShopItem : ConsumableShopItem
{
    public override ShopConfigItem Clone()
    {
        var result = new BoxShopItem();
        Override(result);
        return result;
    }
    
    public override void Give()
    {
        // The price goes into the fourth argument for hard currency and the third for rp; any
        // other currency opens nothing.
        if (currency == "hard")
        {
            MysteryBoxPopup.Open().Init(id, Zenmetor.Localization.Strings.GetString(nameId), 0, price); 
        }
        else if (currency == "rp")
        {
            MysteryBoxPopup.Open().Init(id, Zenmetor.Localization.Strings.GetString(nameId), price, 0); 
        }
    }

    public override void Check()
    {
    }
    
    public override int GetCountInPlayersInventory()
    {
        return 0;
    }
    
    public override bool IsPurchasedWhenGiven()
    {
        return true;
    }
}
