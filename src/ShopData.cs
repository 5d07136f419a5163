using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using System.Xml.Serialization;
using Zenmetor.Plugins.AInAppPurchase;

/// <summary>
/// The shop config, read from Resources/Data/shop.xml: an items element whose children are items,
/// each element named by its class's XmlType and its attributes named by the XmlAttribute of a
/// field or property, and a groups element of group elements listing item elements by id (with
/// an optional visible attribute).
/// </summary>
public class ShopData : MonoBehaviour
{
    public class Config
    {
        public List<ShopConfigItem> items = new List<ShopConfigItem>();
        public List<ShopConfigGroup> groups = new List<ShopConfigGroup>();

        public ShopConfigGroup FindGroup(string id)
        {
            return groups.Find(g => g.id == id);
        }
    }

    public class WeaponShopStats
    {
        public float damage;
        public float accuracy;
        public float rateOfFire;
        public float overheatTime;
    }

    public Config shopConfig { get; private set; }

    /// <summary>
    /// Set when new content has arrived; the next home screen reads the config again.
    /// </summary>
    public bool reloadRecommended { get; set; }

    /// <summary>
    /// The store's descriptions of the IAP products, keyed by lower-case product id; null until
    /// the store has answered.
    /// </summary>
    public IDictionary<string, ItemDescription> ItemsRecieved { get; private set; }

    public event Action onIAPsValidationUpdated;

    List<CommonShopItem> _dlcDownloading = new List<CommonShopItem>();

    void Awake()
    {
        ReloadConfig();
    }

    /// <summary>
    /// Items whose download was started are refreshed once their content is there.
    /// </summary>
    void Update()
    {
        foreach (CommonShopItem item in _dlcDownloading.Where(i => !i.IsLockedByDLC()).ToList())
        {
            _dlcDownloading.Remove(item);
            item.RefreshState();
        }
    }

    public void TryReload()
    {
        if (reloadRecommended)
        {
            reloadRecommended = false;
            ReloadConfig();
        }
    }

    public void ReloadConfig()
    {
        var config = new Config();
        var types = typeof(ShopConfigItem).Assembly.GetTypes()
            .Where(t => typeof(ShopConfigItem).IsAssignableFrom(t) && !t.IsAbstract && t.GetCustomAttribute<XmlTypeAttribute>(false) != null)
            .ToDictionary(t => t.GetCustomAttribute<XmlTypeAttribute>(false).TypeName);

        XElement root = XDocument.Parse(Resources.Load<TextAsset>("Data/shop").text).Root;
        foreach (XElement element in root.Element("items").Elements())
        {
            var item = (ShopConfigItem)Activator.CreateInstance(types[element.Name.LocalName]);
            foreach (XAttribute attribute in element.Attributes())
            {
                SetAttribute(item, attribute.Name.LocalName, attribute.Value);
            }
            config.items.Add(item);
        }
        foreach (XElement element in root.Element("groups").Elements())
        {
            var group = new ShopConfigGroup() { id = (string)element.Attribute("id") };
            foreach (XElement reference in element.Elements())
            {
                string id = (string)reference.Attribute("id");
                XAttribute visible = reference.Attribute("visible");
                group.rawItemRefs.Add(new ShopConfigGroup.Reference()
                {
                    id = id,
                    item = config.items.Find(i => i.id == id),
                    visible = visible == null ? (bool?)null : (bool)Data.ParseValue(visible.Value, typeof(bool))
                });
            }
            config.groups.Add(group);
        }
        shopConfig = config;
    }

    static void SetAttribute(ShopConfigItem item, string name, string value)
    {
        foreach (MemberInfo member in item.GetType().GetMembers(BindingFlags.Public | BindingFlags.Instance))
        {
            var attribute = member.GetCustomAttribute<XmlAttributeAttribute>();
            if (attribute == null || attribute.AttributeName != name)
                continue;
            if (member is FieldInfo)
                (member as FieldInfo).SetValue(item, Data.ParseValue(value, (member as FieldInfo).FieldType));
            else
                (member as PropertyInfo).SetValue(item, Data.ParseValue(value, (member as PropertyInfo).PropertyType));
            return;
        }
        Debug.LogError("Shop item " + item.id + ": unknown attribute " + name);
    }

    public ShopConfigItem GetShopItem(string id)
    {
        return shopConfig.items.Find(i => i.id == id);
    }

    public ShopConfigGroup FindGroupWithItem(BaseShopItem item)
    {
        return shopConfig.groups.Find(g => g.rawItemRefs.Any(r => r.item == item));
    }

    public ShopConfigGroup FindGroupWithItem(string itemId)
    {
        return shopConfig.groups.Find(g => g.rawItemRefs.Any(r => r.id == itemId));
    }

    public WeaponShopItem GetWeaponShopItemByWeapon(string weapon)
    {
        return shopConfig.items.OfType<WeaponShopItem>().FirstOrDefault(i => i.weapon == weapon);
    }

    public CostumeShopItem GetCostumeShopItemByCostume(string costume)
    {
        return shopConfig.items.OfType<CostumeShopItem>().FirstOrDefault(i => i.costume == costume);
    }

    /// <summary>
    /// The suit that comes with the given suit level of the stats tree.
    /// </summary>
    public CostumeShopItem GetCostumeShopItemBySuitUnlockLevel(int suitLevel)
    {
        return shopConfig.items.OfType<CostumeShopItem>().FirstOrDefault(i => i.GetCostumeData() != null && i.GetCostumeData().statsSuitLevelToUnlock == suitLevel);
    }

    public IAPShopItem GetIAPShopItemByProductId(string productId)
    {
        return shopConfig.items.OfType<IAPShopItem>().FirstOrDefault(i => i.productId == productId);
    }

    public ShopConfigGroup GetShopGroupOfWeaponsWithTheSameType(WeaponData.Type type)
    {
        return shopConfig.FindGroup(type.ToShopGroupName());
    }

    /// <summary>
    /// The first weapon marked to be announced that is shown, can be bought and that the player
    /// has the money for; null if there is none.
    /// </summary>
    public WeaponShopItem GetNewAvailableWeaponToNotify()
    {
        return shopConfig.items.OfType<WeaponShopItem>().FirstOrDefault(i => i.notifyWhenAvailable && i.readyToShow && i.CanBeBought()
            && Singleton.playerInfo.stats.IsEnoughMoney(i.currency, i.price));
    }

    public void RegisterDLCDownloadingStart(CommonShopItem item)
    {
        if (!_dlcDownloading.Contains(item))
            _dlcDownloading.Add(item);
    }

    /// <summary>
    /// The best value of each stat among the weapons of a type that the shop sells, as the upper
    /// end of the shop's stat bars.
    /// </summary>
    public Dictionary<WeaponData.Type, WeaponShopStats> maxShopWeaponStatsByType
    {
        get
        {
            return shopConfig.items.OfType<WeaponShopItem>().GroupBy(i => i.GetWeaponData().type).ToDictionary(g => g.Key, g => new WeaponShopStats()
            {
                damage = g.Max(i => i.damage),
                accuracy = g.Max(i => i.accuracy),
                rateOfFire = g.Max(i => i.rateOfFire),
                overheatTime = g.Max(i => i.overheatTime)
            });
        }
    }
}
