/*
 * Names a weapon row by id and reads every stat live from Singleton.data.weapons, so shown values
 * are whatever ApplyUpgrade last set on that row. Ownership and equip state come from
 * Singleton.playerInfo.weapons. Clone builds an empty item and lets Override copy this one into
 * it. SetupShopPlate turns these states into the plate's status, prices, power bar and hexagon.
 */
using UnityEngine;
using System.Xml.Serialization;
using Zenmetor.Localization;

/// <summary>
/// Shop entry of a weapon; its stats are those of the weapon row as the player has upgraded it.
/// </summary>
[XmlType("weaponItem")]
public class WeaponShopItem : CommonShopItem
{
    [XmlAttribute("weapon")]
    public string weapon;

    public WeaponData GetWeaponData()
    {
        // The dictionary indexer throws if the id has no row, so every stat getter below needs a
        // valid weapon id.
        return Singleton.data.weapons[weapon];
    }

    public int tier { get { return GetWeaponData().tier; } }

    public int power { get { return GetWeaponData().power; } }

    /// <summary>
    /// Firepower without any upgrade.
    /// </summary>
    public int powerBase { get { return GetWeaponData().power - GetWeaponData().upgradeSumNode.powerAdd; } }

    /// <summary>
    /// Firepower with every node of the weapon's tree.
    /// </summary>
    public int powerMax
    {
        get
        {
            // Example: power 120 with 20 from completed nodes gives powerBase 100. A full tree
            // adding 50 gives powerMax 150. With no tree row, powerMax equals powerBase.
            UpgradeTreeData tree;
            Singleton.data.upgradeTrees.TryGetValue(GetWeaponData().upgradeTreeId, out tree);
            return powerBase + (tree != null ? tree.GetMaxUpgrade<UpgradeTreeData.WeaponNodeData>().powerAdd : 0);
        }
    }

    public int upgradedFirepower { get { return power; } }

    public int upgradedDPS
    {
        // Damage per pellet times pellets times shots per second. For example, 12.5 × 8 × 2 rounds
        // to 200.
        get { return Mathf.RoundToInt(GetWeaponData().damageToHumans * GetWeaponData().numPellets * GetWeaponData().rateOfFire); }
    }

    public float damage { get { return GetWeaponData().damageToHumans; } }
    public float accuracy { get { return GetWeaponData().accuracy; } }
    public float rateOfFire { get { return GetWeaponData().rateOfFire; } }
    public float overheatTime { get { return GetWeaponData().overheatTime; } }

    public override string GetShopPrefabPath()
    {
        return "WeaponShopItemPlate";
    }

    public override void Override(ShopConfigItem other)
    {
        // Other must be a WeaponShopItem, since the cast result is used without a null check. The
        // weapon id is written into it by reference.
        base.Override(other);
        var o = other as WeaponShopItem;
        OverrideValue(ref o.weapon, weapon);
    }

    public override ShopConfigItem Clone()
    {
        var clone = new WeaponShopItem();
        Override(clone);
        return clone;
    }

    public override bool IsBought()
    {
        return Singleton.playerInfo.weapons.HasWeapon(weapon);
    }

    public override bool IsEquipped()
    {
        return Singleton.playerInfo.weapons.IsEquipped(weapon);
    }

    public override bool CanBeBought()
    {
        // An owned weapon can never be bought again, whatever the base rules allow.
        return !IsBought() && base.CanBeBought();
    }

    public override bool CanBeEquipped()
    {
        return IsBought() && !IsEquipped();
    }

    public override bool CanBeUpgraded()
    {
        // Upgrading needs both ownership and a tree row for the weapon's upgradeTreeId.
        return IsBought() && Singleton.data.upgradeTrees.ContainsKey(GetWeaponData().upgradeTreeId);
    }

    public override void Give()
    {
        Singleton.playerInfo.weapons.AddWeapon(weapon);
    }

    public override void Equip()
    {
        Singleton.playerInfo.weapons.EquipWeapon(weapon);
        // The shop's plates and buttons follow the new equipped state.
        onStateChange();
    }

    public override bool IsLockedByDLC()
    {
        return GetWeaponData().IsLockedByDLC();
    }

    public override void DownloadDLC()
    {
        // The weapon row's packs are requested before the base item's own download step.
        GetWeaponData().DownloadDLC();
        base.DownloadDLC();
    }

    public override DLCHandler.PacksState GetDLCPacksState(out float size, out float loadedSize)
    {
        return GetWeaponData().GetDLCPacksState(out size, out loadedSize);
    }

    public override string GetUpgradeTreeId()
    {
        return GetWeaponData().upgradeTreeId;
    }

    public override string GetUpgradeTreeEntity()
    {
        return weapon;
    }

    public override void SetupShopPlate(BaseShopItemPlate plate_)
    {
        base.SetupShopPlate(plate_);
        var plate = plate_ as CommonShopItemPlate;

        bool isEquipped = IsEquipped();
        bool isBought = IsBought();
        // Priority is equipped, then bought, then locked for a reason other than DLC. An unbought
        // DLC-locked item therefore shows FOR SALE.
        if (isEquipped)
        {
            plate.statusLabel.text = Strings.GetString("Equipped");
            plate.SetStatusBackBlue(true);
        }
        else if (isBought)
        {
            plate.statusLabel.text = Strings.GetString("Bought");
        }
        else if (IsLocked() && !IsLockedByDLC())
        {
            plate.statusLabel.text = Strings.GetString("LOCKED");
        }
        else
        {
            plate.statusLabel.text = Strings.GetString("FOR SALE");
        }

        // Owned items clear all three price labels. Otherwise only the soft label is set here, to
        // the second price unless a sale is on, and the other labels keep what the base set.
        if (isBought)
        {
            plate.priceHardLabel.text = string.Empty;
            plate.priceHardPrevLabel.text = string.Empty;
            plate.priceSoftLabel.text = string.Empty;
        }
        else
        {
            plate.priceSoftLabel.text = IsSecondPriceAvailable() && !IsOnSale() ? UIUtil.FormatCurrencyString(price2, currency2, true) : string.Empty;
        }

        // The event badge hides while the item is on sale.
        plate.SetSpecialBlock(isEventOnly && !IsOnSale() ? CommonShopItemPlate.SpecialBlockState.EVENT : CommonShopItemPlate.SpecialBlockState.NONE);
        plate.SetPower(true, power, powerMax);
        plate.SetTier(tier);
        // Opacity marks state: 1 when equipped, 0.7 when owned, 0.3 otherwise.
        plate.SetHexagonEnabled(true, isEquipped ? 1f : isBought ? 0.7f : 0.3f);
    }
}
