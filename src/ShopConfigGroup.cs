using System.Collections.Generic;
using System.Linq;

/// <summary>
/// A shop tab. rawItemRefs are its entries as the config lists them, with their items resolved;
/// itemRefs are those that have an item and are not marked invisible.
/// </summary>
public class ShopConfigGroup
{
    public class Reference
    {
        public string id;
        public ShopConfigItem item;
        public bool? visible;
    }

    public string id;
    public List<Reference> rawItemRefs = new List<Reference>();

    public List<Reference> itemRefs
    {
        get { return rawItemRefs.Where(r => r.item != null && r.visible != false).ToList(); }
    }
}
