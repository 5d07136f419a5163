using System;
using System.Xml.Serialization;

/// <summary>
/// An entry of the shop config. overrideEnd is the end of a temporary offer on the item, such as a
/// timed sale; overrideTimeLeft is what remains of it, 0 or less when there is none.
/// </summary>
public abstract class ShopConfigItem
{
    [XmlAttribute("id")]
    public string id;

    [XmlAttribute("nameId")]
    public string nameId;

    [XmlAttribute("prefab")]
    public string prefab;

    [XmlIgnore]
    public DateTime overrideEnd = DateTime.MinValue;

    public TimeSpan overrideTimeLeft
    {
        get { return overrideEnd - DateTime.Now; }
    }

    public virtual bool readyToShow
    {
        get { return true; }
    }

    /// <summary>
    /// Copies the fields this item has set onto other; fields left null here keep other's value.
    /// </summary>
    public virtual void Override(ShopConfigItem other)
    {
        if (id != null) other.id = id;
        if (nameId != null) other.nameId = nameId;
        if (prefab != null) other.prefab = prefab;
        if (overrideEnd != DateTime.MinValue) other.overrideEnd = overrideEnd;
    }

    public abstract ShopConfigItem Clone();
}
