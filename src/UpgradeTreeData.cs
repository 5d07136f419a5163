/*
 * Holds one upgrade tree as nodes keyed by id, with nested weapon, stat and costume node classes
 * that each work out their upgrade category from which of their fields are non-zero. Callers add
 * every node with AddNode, then call Build, which links nodes to their parent ids, finds the root
 * and assigns columns. Nodes do not store completion or lock state; it is read from the player's
 * saved upgrades through Singleton.playerInfo, keyed by an item or entity id. GetMaxUpgrade folds
 * all non-breakthrough nodes into one fresh node to give the fully upgraded totals, and
 * GetNodeDescription turns a category into localized text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Zenmetor.Localization;
using UnityEngine;

/// <summary>
/// One tree, named by id. Its nodes and their parent and child links live in _nodes and in each
/// node's lists, and they only become a usable graph after Build.
/// </summary>
public class UpgradeTreeData {
    /// <summary>
    /// A node's category is never stored. Each node class works it out on every call to its
    /// GetUpgradeType, and the NodeData default is BreakThrough.
    /// </summary>
    public enum UpgradeType {
        WeaponDamage,
        WeaponAccuracy,
        WeaponRateOfFire,
        WeaponOverheatCooldown,
        WeaponDamageVsCovers,
        StatsScan,
        StatsTapToFire,
        StatsHealth,
        BreakThrough,
        StatsSuit,
        WeaponIcon,
        WeaponAmmoAP,
        WeaponAmmoCryo,
        WeaponAmmoElectro,
        WeaponAmmoExplosive,
        WeaponAmmoIncendiary,
        WeaponOverheatReduce,
        CostumeDefenseFieldUnlock,
        CostumeDefenseFieldDuration,
        CostumeDefenseFieldHP,
        CostumeDefenseFieldCooldown,
        CostumeDefenseFieldCapacity,
        CostumeHostileResponseUnlock,
        CostumeHostileResponseDuration,
        CostumeHostileResponseCooldown,
        CostumeHostileResponseDamage,
        CostumeAutoscan,
        CostumeAutoscanWeakPoints,
        CostumeAutoscanSurrenderPoints,
        CostumeAutoscanDestructPoints,
        CostumeChargeElectroShot,
        CostumeChargeCryoShot,
        CostumeChargeShotChainDamage,
        CostumeChargeShotProbability,
        CostumeChargeShotDamage,
        CostumeChargeShotRadius,
        CostumeGoldenDronesUnlock,
        CostumeGoldenDronesDamage,
        CostumeGoldenDronesCooldown,
        CostumeGoldenDronesAmmoType,
        CostumeWeaponPowerupUnlock,
        CostumeWeaponPowerupHeatReduction,
        CostumeWeaponPowerupDamage,
        CostumeWeaponPowerupAccuracy,
        CostumeWeaponPowerupRateOfFire,
        CostumeRegenerationRate,
        CostumeRocketStrikeUnlock,
        CostumeRocketStrikeRocketsCount,
        CostumeRocketStrikeTargetsCount,
        CostumeRocketStrikeDamage,
        CostumeRocketStrikeCooldown,
        CostumePulseWallUnlock,
        CostumePulseWallCooldown,
        CostumePulseWallCoversDamage,
        CostumePulseWallEnemiesDamage,
        CostumePulseWallDestructiblesDamage,
        CostumePulseWallMovingSpeed
    }

    /// <summary>
    /// CompleteUpgrade adds this amount to the player's hpFromBTNodes when a breakthrough node
    /// succeeds on its first attempt or is finished with forHC set.
    /// </summary>
    public const float BreakThroughHPBonus = 2.0f;
    /// <summary>
    /// Keyed by nodeId, with an initial capacity of 32. Dictionary.Add throws ArgumentException on
    /// a repeated id, so each nodeId must be unique within a tree.
    /// </summary>
    Dictionary<string, NodeData> _nodes = new Dictionary<string, NodeData>(32);

    /// <summary>
    /// Only the id is set here. The node set starts empty, and rootNode stays null until Build
    /// runs.
    /// </summary>
    public UpgradeTreeData(string id_) {
        id = id_;
    }

    public string id {
        get;
        private set;
    }

    /// <summary>
    /// Set by Build to a node with no parents. If several nodes have none, the one enumerated last
    /// wins.
    /// </summary>
    public NodeData rootNode {
        get;
        private set;
    }

    /// <summary>
    /// Returns the dictionary's live Values view, not a copy, so calling AddNode while enumerating
    /// it throws InvalidOperationException.
    /// </summary>
    public IEnumerable<NodeData> GetAllNodes() {
        return _nodes.Values;
    }

    public bool HasNode(string nodeId) {
        return _nodes.ContainsKey(nodeId);
    }

    /// <summary>
    /// The dictionary indexer throws KeyNotFoundException for an unknown id, so check with HasNode
    /// when the id may be absent.
    /// </summary>
    public NodeData GetNode(string nodeId) {
        return _nodes[nodeId];
    }

    /// <summary>
    /// Every node's category is worked out afresh on each call, so the cost is one GetUpgradeType
    /// per node. BreakThrough nodes are counted too when that type is asked for.
    /// </summary>
    public int GetNodesCountOfType(UpgradeType type) {
        int count = 0;
        foreach (KeyValuePair<string, NodeData> kvp in _nodes) {
            if (kvp.Value.GetUpgradeType() == type) {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Completion is checked per entity through each node's IsCompleted. Weapon and costume nodes
    /// of type WeaponIcon always count as completed, whatever entityId is given.
    /// </summary>
    public int GetCompletedNodesCountOfType(UpgradeType type, string entityId) {
        int count = 0;
        foreach (KeyValuePair<string, NodeData> kvp in _nodes) {
            if (kvp.Value.GetUpgradeType() == type && kvp.Value.IsCompleted(entityId)) {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Links are made later, by Build, from the parent ids. Nodes added after Build stay
    /// unconnected until Build is called again.
    /// </summary>
    public void AddNode(NodeData node) {
        _nodes.Add(node.nodeId, node);
    }

    /// <summary>
    /// Picks a node the player can buy right now with soft currency. It returns null while any
    /// upgrade for this item is still in progress. Among nodes that are not completed, not locked
    /// and not breakthroughs, it keeps those with the highest soft price still strictly below the
    /// player's balance. Example with a balance of 400 and prices 100, 300, 300 and 500: 100 is
    /// taken, then cleared by the first 300, the second 300 ties and is added, and 500 is skipped.
    /// The result does not depend on enumeration order.
    /// </summary>
    public NodeData GetAvailableForBuyUpgradeNode(string itemId) {
        if (Singleton.playerInfo.upgrades.GetUpgradesInProcessCount(itemId) > 0) {
            return null;
        }
        int moneySpend = 0;
        List<NodeData> availableNodes = new List<NodeData>();
        foreach (KeyValuePair<string, NodeData> kvp in _nodes) {
            var node = kvp.Value;
            if (node.IsCompleted(itemId) || node.IsLocked(itemId)) {
                continue;
            }
            if (node.GetUpgradeType() == UpgradeType.BreakThrough) {
                continue;
            }
            // The soft price is price1 when currency1 is "soft", otherwise price2 when currency2
            // is "soft", otherwise 0. A price of 0 fails the check below, so nodes sold only for
            // other currencies are never offered.
            int currentNodeMoneySpend = node.currency1 == "soft" ? node.price1 : node.currency2 == "soft" ? node.price2 : 0;
            // The >= keeps ties at the current maximum. The strict < excludes a node whose price
            // equals the whole balance.
            if (currentNodeMoneySpend > 0 && currentNodeMoneySpend >= moneySpend && currentNodeMoneySpend < Singleton.playerInfo.stats.softCurrency) {
                // A strictly higher price starts a new tier, so cheaper nodes collected earlier
                // are dropped.
                if (currentNodeMoneySpend > moneySpend) {
                    availableNodes.Clear();
                }
                moneySpend = currentNodeMoneySpend;
                availableNodes.Add(node);
            }
        }
        // With no candidate, because all were done, locked, unaffordable or not soft-priced, the
        // method returns null.
        if (availableNodes.Count > 0) {
            return availableNodes.RandomFrom();
        }
        return null;
    }
    /// <summary>
    /// True as soon as any node is neither completed nor locked for itemId. Unlike
    /// GetAvailableForBuyUpgradeNode, it ignores price and in-progress upgrades and also counts
    /// breakthrough nodes. An empty tree gives false.
    /// </summary>
    public bool HasUnlockedNode(string itemId) {
        foreach (KeyValuePair<string, NodeData> kvp in _nodes) {
            var node = kvp.Value;
            if (node.IsCompleted(itemId) || node.IsLocked(itemId)) {
                continue;
            }
            return true;
        }
        return false;
    }

    /// <summary>
    /// Builds the totals of a fully upgraded tree by summing every non-breakthrough node into a
    /// fresh T. Each Sum override casts its argument with as and reads fields from it, so every
    /// non-breakthrough node in the tree must be a T. summedNodesMax is raised under the same
    /// ShouldCountThisNode test that Sum uses for summedNodes, so both end equal on the result.
    /// </summary>
    public T GetMaxUpgrade<T>() where T : NodeData, new() {
        T result = new T();
        foreach (KeyValuePair<string, NodeData> kvp in _nodes) {
            NodeData node = kvp.Value;
            if (node.GetUpgradeType() == UpgradeType.BreakThrough) {
                continue;
            }

            if (node.ShouldCountThisNode()) {
                result.summedNodesMax++;
            }

            result.Sum(node);
        }

        return result;
    }

    /// <summary>
    /// Call after all nodes are added. Each parent id must name a node in this tree, and at least
    /// one node must have no parent ids, because CalcPos is called on rootNode unconditionally.
    /// </summary>
    public void Build() {
        rootNode = null;
        foreach (KeyValuePair<string, NodeData> kvp in _nodes) {
            NodeData node = kvp.Value;
            ConnectNode(node.parentNode1, node);
            ConnectNode(node.parentNode2, node);
            ConnectNode(node.parentNode3, node);
            // Checked right after this node's own parent links are made, so the result reflects
            // its parent ids whatever order the dictionary is enumerated in.
            if (node.IsRoot()) {
                rootNode = node;
            }
        }
        rootNode.CalcPos();
    }

    /// <summary>
    /// A null or empty id means no parent in that slot. Any other id must exist, or the indexer
    /// throws KeyNotFoundException. AddChild skips links that already exist, so running Build again
    /// adds no duplicate links.
    /// </summary>
    void ConnectNode(string parentId, NodeData node) {
        if (!String.IsNullOrEmpty(parentId)) {
            NodeData parentNode = _nodes[parentId];
            parentNode.AddChild(node);
        }
    }



    /// <summary>
    /// Weapon upgrade node. Most fields are deltas added to a weapon's stats, and
    /// ammunitionModifier names an AmmoType.
    /// </summary>
    public class WeaponNodeData : NodeData {

        public string ammunitionModifier;
        public float reloadingTimeAdd;
        public float criticalMultiplierAdd;
        public float accuracyAdd;
        public int numPelletsAdd;
        public float muzzleVelocityAdd;
        public float damageToHumansAdd;
        public float damageToCoversAdd;
        public float damageToRobotsAdd;
        public float shockChanceAdd;
        public float shockDPSAdd;
        public float shockDurationAdd;
        public float rateOfFireAdd;
        public int burstNumShotsAdd;
        public float burstRateOfFireAdd;
        public int maxAmmoAdd;
        public int ammoClipAdd;
        public float heatReduceSpeedAdd;
        public float heatPerShotAdd;
        public int powerAdd;
        public float stunChance;
        public float stunTime;
        public float painChance;

        /// <summary>
        /// Adds each numeric delta of the given node into this one. ammunitionModifier is
        /// overwritten instead of added, so the total keeps the value of the last node summed, even
        /// if that value is empty. base.Sum runs last and updates summedNodes.
        /// </summary>
        public override void Sum(NodeData node_) {
            WeaponNodeData node = node_ as WeaponNodeData;
            ammunitionModifier = node.ammunitionModifier;
            reloadingTimeAdd += node.reloadingTimeAdd;
            criticalMultiplierAdd += node.criticalMultiplierAdd;
            accuracyAdd += node.accuracyAdd;
            numPelletsAdd += node.numPelletsAdd;
            muzzleVelocityAdd += node.muzzleVelocityAdd;
            damageToHumansAdd += node.damageToHumansAdd;
            damageToCoversAdd += node.damageToCoversAdd;
            damageToRobotsAdd += node.damageToRobotsAdd;
            shockChanceAdd += node.shockChanceAdd;
            shockDPSAdd += node.shockDPSAdd;
            shockDurationAdd += node.shockDurationAdd;
            rateOfFireAdd += node.rateOfFireAdd;
            burstNumShotsAdd += node.burstNumShotsAdd;
            burstRateOfFireAdd += node.burstRateOfFireAdd;
            maxAmmoAdd += node.maxAmmoAdd;
            ammoClipAdd += node.ammoClipAdd;
            heatReduceSpeedAdd += node.heatReduceSpeedAdd;
            heatPerShotAdd += node.heatPerShotAdd;
            powerAdd += node.powerAdd;
            stunChance += node.stunChance;
            stunTime += node.stunTime;
            painChance += node.painChance;
            base.Sum(node_);
        }

        /// <summary>
        /// A cache of the last parsed ammo type, together with the string it was parsed from.
        /// </summary>
        string _cachedAmmutinionModifier;
        WeaponData.AmmoType? _cachedAmmo;
        /// <summary>
        /// Returns null when no modifier is set. Otherwise it parses the modifier as an AmmoType,
        /// ignoring case, and Enum.Parse throws ArgumentException when the text names no AmmoType.
        /// </summary>
        public WeaponData.AmmoType? GetAmmoType() {
            if (String.IsNullOrEmpty(ammunitionModifier)) {
                return null;
            }

            if (_cachedAmmo.HasValue && !String.IsNullOrEmpty(_cachedAmmutinionModifier)) {
                // The cached value counts as stale only when the cached string differs from the
                // current one in length or in its first character. Any other change keeps the old
                // parse.
                if (_cachedAmmutinionModifier.Length != ammunitionModifier.Length || _cachedAmmutinionModifier[0] != ammunitionModifier[0]) {
                    _cachedAmmo = (WeaponData.AmmoType) Enum.Parse(typeof(WeaponData.AmmoType), ammunitionModifier, true);
                    _cachedAmmutinionModifier = ammunitionModifier;
                }
            } else {
                _cachedAmmo = (WeaponData.AmmoType) Enum.Parse(typeof(WeaponData.AmmoType), ammunitionModifier, true);
                _cachedAmmutinionModifier = ammunitionModifier;
            }
            return _cachedAmmo;
        }

        /// <summary>
        /// The first matching check decides, in this order: accuracy, rate of fire, heat cooldown,
        /// heat per shot, ammo, damage, damage to covers, breakthrough, icon. For example, a node
        /// with accuracyAdd 0.05 and damageToHumansAdd 10 is WeaponAccuracy. The damage checks use
        /// &gt; 0, so negative damage deltas fall through to the later cases.
        /// </summary>
        public override UpgradeType GetUpgradeType() {
            if (Mathf.Abs(accuracyAdd) > 0) {
                return UpgradeType.WeaponAccuracy;
            }
            if (Mathf.Abs(rateOfFireAdd) > 0) {
                return UpgradeType.WeaponRateOfFire;
            }
            if (Mathf.Abs(heatReduceSpeedAdd) > 0) {
                return UpgradeType.WeaponOverheatCooldown;
            }
            if (Mathf.Abs(heatPerShotAdd) > 0) {
                return UpgradeType.WeaponOverheatReduce;
            }
            // Any set modifier produces an ammo type. A parsed type not among the four listed maps
            // to WeaponAmmoIncendiary.
            if (!String.IsNullOrEmpty(ammunitionModifier)) {
                WeaponData.AmmoType? ammo = GetAmmoType();
                if (ammo.HasValue) {
                    switch (ammo.Value) {
                        case WeaponData.AmmoType.ArmorPiercing: return UpgradeType.WeaponAmmoAP;
                        case WeaponData.AmmoType.Cryo: return UpgradeType.WeaponAmmoCryo;
                        case WeaponData.AmmoType.Electric: return UpgradeType.WeaponAmmoElectro;
                        case WeaponData.AmmoType.Explosive: return UpgradeType.WeaponAmmoExplosive;
                    }
                }
                return UpgradeType.WeaponAmmoIncendiary;
            }
            if (damageToHumansAdd > 0 || damageToRobotsAdd > 0) {
                return UpgradeType.WeaponDamage;
            }
            if (damageToCoversAdd > 0) {
                return UpgradeType.WeaponDamageVsCovers;
            }
            // successChanceMin defaults to 100. A lower value marks a breakthrough only when no
            // stat or ammo field above matched.
            if (successChanceMin < 100) {
                return UpgradeType.BreakThrough;
            }
            // A node with no effect and full success chance. Its IsCompleted always returns true,
            // and GetNodeDescription has no text for it.
            return UpgradeType.WeaponIcon;
        }

        /// <summary>
        /// Icon nodes count as done without a save entry. Through IsLocked, they unlock their
        /// children and parents.
        /// </summary>
        public override bool IsCompleted(string entityId) {
            if (GetUpgradeType() == UpgradeType.WeaponIcon) {
                return true;
            }

            return base.IsCompleted(entityId);
        }
    }

    /// <summary>
    /// Stat upgrade node for the player: point shooting, scan, health and suit unlocks.
    /// </summary>
    public class StatNodeData : NodeData {
        public float pointShootingCooldown;
        public float pointShootingDamageModifier;
        public int pointShootingTaps;
        public float pointShootingDuration;
        public float scanAccuracyModifier;
        public float scanTimeSpeed;
        public float scanCooldown;
        public float scanDamageModifier;
        public float scanWeakSpotDamageModifier;
        public float scanDuration;
        public float scanModifierDuration;
        public float playerHealth;
        public int suitUnlock;

        /// <summary>
        /// All numeric fields are added except suitUnlock, which keeps the larger of the two
        /// values. Summing suits 1 and 2 gives 2, not 3.
        /// </summary>
        public override void Sum(NodeData node_) {
            StatNodeData node = node_ as StatNodeData;
            pointShootingCooldown += node.pointShootingCooldown;
            pointShootingDamageModifier += node.pointShootingDamageModifier;
            pointShootingTaps += node.pointShootingTaps;
            pointShootingDuration += node.pointShootingDuration;
            scanAccuracyModifier += node.scanAccuracyModifier;
            scanTimeSpeed += node.scanTimeSpeed;
            scanCooldown += node.scanCooldown;
            scanDamageModifier += node.scanDamageModifier;
            scanWeakSpotDamageModifier += node.scanWeakSpotDamageModifier;
            scanDuration += node.scanDuration;
            scanModifierDuration += node.scanModifierDuration;
            playerHealth += node.playerHealth;
            suitUnlock = Mathf.Max(node.suitUnlock, this.suitUnlock);
            base.Sum(node_);
        }

        /// <summary>
        /// A suit node with suitUnlock above 1 is left out of both summedNodes and summedNodesMax.
        /// A suit node with value 1 still counts.
        /// </summary>
        public override bool ShouldCountThisNode() {
            if (GetUpgradeType() == UpgradeType.StatsSuit) {
                if (suitUnlock > 1) {
                    return false;
                }
            }
            return base.ShouldCountThisNode();
        }

        /// <summary>
        /// Health uses &gt; 0, while the point shooting and scan fields count when non-zero in
        /// either sign. For example, scanCooldown -0.5 gives StatsScan. A node with none of these
        /// and suitUnlock 0 falls back to BreakThrough from the base class.
        /// </summary>
        public override UpgradeType GetUpgradeType() {
            if (playerHealth > 0) {
                return UpgradeType.StatsHealth;
            }
            if (Mathf.Abs(pointShootingCooldown) > 0 || Mathf.Abs(pointShootingDamageModifier) > 0 || Mathf.Abs(pointShootingTaps) > 0 || Mathf.Abs(pointShootingDuration) > 0) {
                return UpgradeType.StatsTapToFire;
            }
            if (Mathf.Abs(scanAccuracyModifier) > 0 || Mathf.Abs(scanTimeSpeed) > 0 || Mathf.Abs(scanCooldown) > 0 || Mathf.Abs(scanDamageModifier) > 0 || Mathf.Abs(scanWeakSpotDamageModifier) > 0 || Mathf.Abs(scanDuration) > 0 || Mathf.Abs(scanModifierDuration) > 0) {
                return UpgradeType.StatsScan;
            }
            if (suitUnlock > 0) {
                return UpgradeType.StatsSuit;
            }
            return base.GetUpgradeType();
        }

        /// <summary>
        /// A suit node with suitUnlock 1 is always complete, so it never blocks its children.
        /// Higher suit values are read from the save like any other node.
        /// </summary>
        public override bool IsCompleted(string entityId) {
            if (GetUpgradeType() == UpgradeType.StatsSuit && suitUnlock == 1) {
                return true;
            }

            return base.IsCompleted(entityId);
        }
    }

    /// <summary>
    /// Costume upgrade node. Integer flags such as autoscan or defenseField unlock an ability, and
    /// the other fields adjust it.
    /// </summary>
    public class CostumeNodeData : NodeData {
        public int param1;
        public int autoscan;
        public int autoscanWeakPoints;
        public int autoscanSurrenderPoints;
        public int autoscanDestructPoints;

        public int hostileResponse;
        public float hostileResponseDuration;
        public float hostileResponseCooldown;
        public float hostileResponseDamageVsEnemies;
        public float hostileResponseDamageVsCovers;

        public int defenseField;
        public float defenseFieldDuration;
        public float defenseFieldHP;
        public float defenseFieldCooldown;
        public int defenseFieldCapacity;

        public int chargeElectroShot;
        public int chargeCryoShot;
        public int chargeShotChainDamage;
        public float chargeShotProbability;
        public float chargeShotDamage;
        public float chargeShotRadius;

        public int goldenDrones;
        public float goldenDronesDamageMod;
        public float goldenDronesCooldown;
        public int goldenDronesAmmoType;

        public int weaponPowerupUnlock;
        public float weaponPowerupHeatReduction;
        public float weaponPowerupDamage;
        public float weaponPowerupAccuracy;
        public float weaponPowerupRateOfFire;
        public float regenerationRate;

        public int rocketStrikeUnlock;
        public int rocketStrikeRocketsCount;
        public int rocketStrikeTargetsCount;
        public float rocketStrikeDamage;
        public float rocketStrikeCooldown;

        public int pulseWallUnlock;
        public int pulseWallColorIndex;
        public float pulseWallCooldown;
        public float pulseWallCoversDamage;
        public float pulseWallEnemiesDamage;
        public float pulseWallDestructiblesDamage;
        public float pulseWallMovingSpeed;

        /// <summary>
        /// Every field is added, including pulseWallColorIndex and goldenDronesAmmoType. The totals
        /// for those two are sums of the nodes' values, not one chosen value.
        /// </summary>
        public override void Sum(NodeData node_) {
            CostumeNodeData node = node_ as CostumeNodeData;
            param1 += node.param1;

            autoscan += node.autoscan;
            autoscanWeakPoints += node.autoscanWeakPoints;
            autoscanSurrenderPoints += node.autoscanSurrenderPoints;
            autoscanDestructPoints += node.autoscanDestructPoints;

            hostileResponse += node.hostileResponse;
            hostileResponseDuration += node.hostileResponseDuration;
            hostileResponseCooldown += node.hostileResponseCooldown;
            hostileResponseDamageVsEnemies += node.hostileResponseDamageVsEnemies;
            hostileResponseDamageVsCovers += node.hostileResponseDamageVsCovers;

            defenseField += node.defenseField;
            defenseFieldDuration += node.defenseFieldDuration;
            defenseFieldHP += node.defenseFieldHP;
            defenseFieldCooldown += node.defenseFieldCooldown;
            defenseFieldCapacity += node.defenseFieldCapacity;

            chargeElectroShot += node.chargeElectroShot;
            chargeCryoShot += node.chargeCryoShot;
            chargeShotChainDamage += node.chargeShotChainDamage;
            chargeShotProbability += node.chargeShotProbability;
            chargeShotDamage += node.chargeShotDamage;
            chargeShotRadius += node.chargeShotRadius;

            goldenDronesAmmoType += node.goldenDronesAmmoType;
            goldenDrones += node.goldenDrones;
            goldenDronesDamageMod += node.goldenDronesDamageMod;
            goldenDronesCooldown += node.goldenDronesCooldown;

            weaponPowerupUnlock += node.weaponPowerupUnlock;
            weaponPowerupHeatReduction += node.weaponPowerupHeatReduction;
            weaponPowerupDamage += node.weaponPowerupDamage;
            weaponPowerupAccuracy += node.weaponPowerupAccuracy;
            weaponPowerupRateOfFire += node.weaponPowerupRateOfFire;
            regenerationRate += node.regenerationRate;

            rocketStrikeUnlock += node.rocketStrikeUnlock;
            rocketStrikeRocketsCount += node.rocketStrikeRocketsCount;
            rocketStrikeDamage += node.rocketStrikeDamage;
            rocketStrikeTargetsCount += node.rocketStrikeTargetsCount;
            rocketStrikeCooldown += node.rocketStrikeCooldown;

            pulseWallUnlock += node.pulseWallUnlock;
            pulseWallColorIndex += node.pulseWallColorIndex;
            pulseWallCooldown += node.pulseWallCooldown;
            pulseWallCoversDamage += node.pulseWallCoversDamage;
            pulseWallEnemiesDamage += node.pulseWallEnemiesDamage;
            pulseWallDestructiblesDamage += node.pulseWallDestructiblesDamage;
            pulseWallMovingSpeed += node.pulseWallMovingSpeed;

            base.Sum(node_);
        }

        /// <summary>
        /// Costume nodes with no field set and full success chance are left out of both summed
        /// counters.
        /// </summary>
        public override bool ShouldCountThisNode() {
            if (GetUpgradeType() == UpgradeType.WeaponIcon) {
                return false;
            }
            return base.ShouldCountThisNode();
        }

        /// <summary>
        /// As with weapon icons, a costume node of type WeaponIcon is always complete, so it never
        /// locks its neighbours.
        /// </summary>
        public override bool IsCompleted(string entityId) {
            if (GetUpgradeType() == UpgradeType.WeaponIcon) {
                return true;
            }

            return base.IsCompleted(entityId);
        }

        /// <summary>
        /// The first non-zero field in this order decides the type. param1 and pulseWallColorIndex
        /// play no part. For example, a node with chargeShotDamage 5 and goldenDrones 1 is
        /// CostumeChargeShotDamage.
        /// </summary>
        public override UpgradeType GetUpgradeType() {
            if (autoscan != 0) {
                return UpgradeType.CostumeAutoscan;
            }

            if (autoscanWeakPoints != 0) {
                return UpgradeType.CostumeAutoscanWeakPoints;
            }

            if (autoscanSurrenderPoints != 0) {
                return UpgradeType.CostumeAutoscanSurrenderPoints;
            }

            if (autoscanDestructPoints != 0) {
                return UpgradeType.CostumeAutoscanDestructPoints;
            }


            if (defenseField != 0) {
                return UpgradeType.CostumeDefenseFieldUnlock;
            }

            if (defenseFieldDuration != 0) {
                return UpgradeType.CostumeDefenseFieldDuration;
            }

            if (defenseFieldHP != 0) {
                return UpgradeType.CostumeDefenseFieldHP;
            }

            if (defenseFieldCooldown != 0) {
                return UpgradeType.CostumeDefenseFieldCooldown;
            }

            if (defenseFieldCapacity != 0) {
                return UpgradeType.CostumeDefenseFieldCapacity;
            }


            if (hostileResponse != 0) {
                return UpgradeType.CostumeHostileResponseUnlock;
            }

            if (hostileResponseDuration != 0) {
                return UpgradeType.CostumeHostileResponseDuration;
            }

            if (hostileResponseCooldown != 0) {
                return UpgradeType.CostumeHostileResponseCooldown;
            }

            if (hostileResponseDamageVsEnemies != 0) {
                return UpgradeType.CostumeHostileResponseDamage;
            }

            // Damage against covers maps to the same category as damage against enemies, so the
            // two share one description.
            if (hostileResponseDamageVsCovers != 0) {
                return UpgradeType.CostumeHostileResponseDamage;
            }


            if (chargeElectroShot != 0) {
                return UpgradeType.CostumeChargeElectroShot;
            }

            if (chargeCryoShot != 0) {
                return UpgradeType.CostumeChargeCryoShot;
            }

            if (chargeShotChainDamage != 0) {
                return UpgradeType.CostumeChargeShotChainDamage;
            }

            if (chargeShotProbability != 0) {
                return UpgradeType.CostumeChargeShotProbability;
            }

            if (chargeShotDamage != 0) {
                return UpgradeType.CostumeChargeShotDamage;
            }

            if (chargeShotRadius != 0) {
                return UpgradeType.CostumeChargeShotRadius;
            }

            // This check comes after the autoscan, defense field, hostile response and charge shot
            // fields, but before drones, powerups, rockets and the pulse wall. A node with
            // successChanceMin below 100 and only drone fields set is therefore BreakThrough.
            if (successChanceMin < 100) {
                return UpgradeType.BreakThrough;
            }

            if (goldenDrones != 0) {
                return UpgradeType.CostumeGoldenDronesUnlock;
            }

            if (goldenDronesDamageMod != 0) {
                return UpgradeType.CostumeGoldenDronesDamage;
            }

            if (goldenDronesCooldown != 0) {
                return UpgradeType.CostumeGoldenDronesCooldown;
            }

            if (goldenDronesAmmoType != 0) {
                return UpgradeType.CostumeGoldenDronesAmmoType;
            }

            if (weaponPowerupUnlock != 0) {
                return UpgradeType.CostumeWeaponPowerupUnlock;
            }

            if (weaponPowerupHeatReduction != 0) {
                return UpgradeType.CostumeWeaponPowerupHeatReduction;
            }

            if (weaponPowerupDamage != 0) {
                return UpgradeType.CostumeWeaponPowerupDamage;
            }

            if (weaponPowerupAccuracy != 0) {
                return UpgradeType.CostumeWeaponPowerupAccuracy;
            }

            if (weaponPowerupRateOfFire != 0) {
                return UpgradeType.CostumeWeaponPowerupRateOfFire;
            }

            // Regeneration and the pulse wall unlock count only when positive. The other fields
            // here count when non-zero in either sign.
            if (regenerationRate > 0) {
                return UpgradeType.CostumeRegenerationRate;
            }

            if (rocketStrikeUnlock != 0) {
                return UpgradeType.CostumeRocketStrikeUnlock;
            }

            // Rocket strike cooldown is tested before damage, rocket count and target count, so a
            // node with several of these set is classed by its cooldown.
            if (rocketStrikeCooldown != 0) {
                return UpgradeType.CostumeRocketStrikeCooldown;
            }

            if (rocketStrikeDamage != 0) {
                return UpgradeType.CostumeRocketStrikeDamage;
            }

            if (rocketStrikeRocketsCount != 0) {
                return UpgradeType.CostumeRocketStrikeRocketsCount;
            }

            if (rocketStrikeTargetsCount != 0) {
                return UpgradeType.CostumeRocketStrikeTargetsCount;
            }

            if (pulseWallUnlock > 0) {
                return UpgradeType.CostumePulseWallUnlock;
            }

            if (pulseWallCooldown != 0) {
                return UpgradeType.CostumePulseWallCooldown;
            }

            if (pulseWallCoversDamage != 0) {
                return UpgradeType.CostumePulseWallCoversDamage;
            }

            if (pulseWallEnemiesDamage != 0) {
                return UpgradeType.CostumePulseWallEnemiesDamage;
            }

            if (pulseWallDestructiblesDamage != 0) {
                return UpgradeType.CostumePulseWallDestructiblesDamage;
            }

            if (pulseWallMovingSpeed != 0) {
                return UpgradeType.CostumePulseWallMovingSpeed;
            }

            return UpgradeType.WeaponIcon;
        }
    }


    /// <summary>
    /// Common node state: identity, up to three parent ids, grid position, prices, breakthrough
    /// chance and the resolved parent and child links. It also holds the save-backed completion,
    /// lock and purchase logic.
    /// </summary>
    public abstract class NodeData : BaseData {
        public string nodeId;
        public string treeId;
        public string name;
        public string label;
        public string parentNode1;
        public string parentNode2;
        public string parentNode3;
        public int posRow;
        /// <summary>
        /// -1 means no column assigned yet. CalcPos fills in only columns that are still negative,
        /// so a column set in data is kept.
        /// </summary>
        public int posCol = -1;

        public int price1;
        public string currency1;
        public int price2;
        public string currency2;
        public int upgradeTime;
        /// <summary>
        /// Defaults: instantHC 1, successChanceMin and successChanceMax 100, optionalPrice 50. The
        /// subclasses class a node as a breakthrough only when successChanceMin is below 100.
        /// </summary>
        public int instantHC = 1;
        public bool visited;

        /// <summary>
        /// Returns the live list. It is filled only by AddChild on the parent during Build and is
        /// empty before that.
        /// </summary>
        public List<NodeData> parents {
            get {
                return _parents;
            }
        }

        public List<NodeData> childs {
            get {
                return _childs;
            }
        }

        public NodeData() {

            summedNodes = 0;
            summedNodesMax = 0;
        }

        /// <summary>
        /// Meaningful only after Build, since the parents list is empty until then.
        /// </summary>
        public bool IsRoot() {
            return _parents.Count == 0;
        }

        /// <summary>
        /// The fallback category, so any node whose subclass matches nothing more specific counts
        /// as a breakthrough.
        /// </summary>
        public virtual UpgradeType GetUpgradeType() {
            return UpgradeType.BreakThrough;
        }

#region Total stats
        /// <summary>
        /// Both counters are meant for a node used as a total. GetMaxUpgrade raises summedNodesMax,
        /// and Sum raises summedNodes.
        /// </summary>
        public int summedNodesMax {
            get;
            set;
        }
        public int summedNodes {
            get;
            private set;
        }

        /// <summary>
        /// Overrides add their fields and then call this last. The node is counted only when its
        /// own ShouldCountThisNode agrees.
        /// </summary>
        public virtual void Sum(NodeData node) {
            if (node.ShouldCountThisNode()) {
                summedNodes++;
            }
        }

        public virtual bool ShouldCountThisNode() {
            return true;
        }
#endregion

#region Child/Parents
        public int successChanceMin = 100;
        public int successChanceMax = 100;
        public int optionalPrice = 50;

        List<NodeData> _parents = new List<NodeData>(4);
        List<NodeData> _childs = new List<NodeData>(4);

        /// <summary>
        /// Records the link in both directions. The Contains checks make repeated calls for the
        /// same pair add nothing.
        /// </summary>
        public void AddChild(NodeData node) {
            if (!_childs.Contains(node)) {
                _childs.Add(node);
            }
            node.AddParent(this);
        }

        void AddParent(NodeData node) {
            if (!_parents.Contains(node)) {
                _parents.Add(node);
            }
        }
#endregion

        public void CalcPos() {
            CalcPos(0);
        }

        /// <summary>
        /// Walks depth-first from this node. Each child without a column gets the parent's column
        /// plus 2 when it sits in the same row, or plus 1 otherwise. Example: a root at column -1
        /// and row 0 gives a row-0 child column 1 and a row-1 child column 0. A node reachable from
        /// several parents keeps the column from the first visit, but its subtree is walked again
        /// on each visit. Parent links must not form a cycle, or the recursion never ends.
        /// </summary>
        bool CalcPos(int d) {
            foreach (NodeData node in _childs) {
                if (node.posCol < 0) {
                    node.posCol = posCol + (node.posRow == posRow ? 2 : 1);
                }
                bool b = node.CalcPos(d + 1);
            }
            return true;
        }

#region Player stats
        /// <summary>
        /// Completion comes from the player's saved upgrades for this entity, not from any field on
        /// the node.
        /// </summary>
        public virtual bool IsCompleted(string entityId) {
            return Singleton.playerInfo.upgrades.IsUpgraded(entityId, this);
        }

        /// <summary>
        /// A node is open when any parent or any child is completed for this weapon id. Otherwise
        /// it is locked only if it has parents, so a root node is never locked. For example, a node
        /// with parents A and B opens once B is done.
        /// </summary>
        public bool IsLocked(string weapon) {
            foreach (NodeData parent in parents) {
                if (parent.IsCompleted(weapon)) {
                    return false;
                }
            }
            foreach (NodeData child in childs) {
                if (child.IsCompleted(weapon)) {
                    return false;
                }
            }
            return parents.Count>0;
        }

        /// <summary>
        /// Starts the upgrade through the saved upgrades and returns the entry that call creates.
        /// </summary>
        public UpgradesSave.Upgrade RunUpgrade(string weapon) {
            return Singleton.playerInfo.upgrades.RunUpgrade(weapon, this);
        }

        /// <summary>
        /// Completes this node's upgrade for the weapon id, starting one first if none exists. A
        /// breakthrough node grants BreakThroughHPBonus only when it succeeds on the first attempt
        /// or forHC is true, and it marks the entry so the award is recorded. Update(true) runs
        /// after Complete, so the save sees the finished state.
        /// </summary>
        public void CompleteUpgrade(string weapon, bool forHC) {
            UpgradesSave.Upgrade upgrade = Singleton.playerInfo.upgrades.GetUpgrade(weapon, this);
            if (upgrade == null) {
                upgrade = RunUpgrade(weapon);
            }

            if (GetUpgradeType() == UpgradeType.BreakThrough) {
                if (upgrade.numAttempts == 1 || forHC) {
                    Singleton.playerInfo.stats.hpFromBTNodes += BreakThroughHPBonus;
                    upgrade.hasAwardedHP = true;
                }
            }

            upgrade.Complete();
            Singleton.playerInfo.upgrades.Update(true);
        }
#endregion

        public override string ToString() {
            return "NodeData: " + nodeId + " tree: " + treeId;
        }

        /// <summary>
        /// Returns localized text for this node's category, inserting label for graded upgrades.
        /// The comma replacement rewrites the label field itself, not a local copy, so the change
        /// stays on the node after the call. Ammo nodes show the localized ammo type name instead
        /// of label. WeaponIcon has no case and gets an empty string.
        /// </summary>
        public string GetNodeDescription() {
            label = label.Replace(",", Strings.GetStringFormat("NUMBER_SEPERATION_SYMBOL"));
            switch (GetUpgradeType()) {
                case UpgradeType.StatsHealth: {
                    return Strings.GetStringFormat("Health Upgrade ({0})", label);
                }
                case UpgradeType.StatsScan: {
                    return Strings.GetStringFormat("Scan Upgrade ({0})", label);
                }
                case UpgradeType.StatsTapToFire:  {
                    // GetUpgradeType returns StatsTapToFire only when one of these four fields is
                    // non-zero, and the checks here run in their own order: cooldown, damage,
                    // duration, taps.
                    StatNodeData node = this as StatNodeData;
                    if (node.pointShootingCooldown != 0) {
                        return Strings.GetStringFormat("Focus Mode Cooldown ({0})", label);
                    }
                    if (node.pointShootingDamageModifier != 0) {
                        return Strings.GetStringFormat("Focus Mode Damage ({0})", label);
                    }
                    if (node.pointShootingDuration != 0) {
                        return Strings.GetStringFormat("Focus Mode Duration ({0})", label);
                    }
                    if (node.pointShootingTaps != 0) {
                        return Strings.GetStringFormat("Focus Mode Taps ({0})", label);
                    }
                break;
                }
                case UpgradeType.StatsSuit:  {
                    // A suitUnlock of 1 is shown as the white suit. Any other value is shown as
                    // the black suit.
                    return (this as StatNodeData).suitUnlock == 1 ? Strings.GetString("White Suit") : Strings.GetString("Black Suit");
                }
                case UpgradeType.WeaponAccuracy: {
                    return Strings.GetStringFormat("Accuracy ({0})", label);
                }
                case UpgradeType.WeaponAmmoAP:
                case UpgradeType.WeaponAmmoCryo:
                case UpgradeType.WeaponAmmoElectro:
                case UpgradeType.WeaponAmmoExplosive:
                case UpgradeType.WeaponAmmoIncendiary: {
                    WeaponNodeData weaponData = this as WeaponNodeData;
                    WeaponData.AmmoType? ammo = weaponData.GetAmmoType();
                    return Strings.GetStringFormat("Ammuntion ({0})", ammo.HasValue ? ammo.Value.ToLocalizedName() : String.Empty);
                }
                case UpgradeType.WeaponDamage: {
                    return Strings.GetStringFormat("Damage ({0})", label);
                }
                case UpgradeType.WeaponDamageVsCovers: {
                    return Strings.GetStringFormat("Damage Vs Covers ({0})", label);
                }
                case UpgradeType.WeaponOverheatCooldown: {
                    return Strings.GetStringFormat("Overheat Cooldown ({0})", label);
                }
                case UpgradeType.WeaponOverheatReduce: {
                    return Strings.GetStringFormat("Heat Reduction ({0})", label);
                }
                case UpgradeType.WeaponRateOfFire: {
                    return Strings.GetStringFormat("Rate of fire ({0})", label);
                }
                case UpgradeType.BreakThrough: {
                    return Strings.GetString("Breakthrough Node");
                }
                case UpgradeType.CostumeAutoscan: {
                    return Strings.GetString("Unlock Autoscan");
                }
                case UpgradeType.CostumeAutoscanWeakPoints: {
                    return Strings.GetString("Autoscan Weak Points");
                }
                case UpgradeType.CostumeAutoscanSurrenderPoints: {
                    return Strings.GetString("Autoscan Surrender Points");
                }
                case UpgradeType.CostumeAutoscanDestructPoints: {
                    return Strings.GetString("Autoscan Destruct Points");
                }
                case UpgradeType.CostumeDefenseFieldUnlock: {
                    return Strings.GetString("Unlock Defense Field");
                }
                case UpgradeType.CostumeDefenseFieldDuration: {
                    return Strings.GetStringFormat("Defense Field Duration ({0})", label);
                }
                case UpgradeType.CostumeDefenseFieldHP: {
                    return Strings.GetStringFormat("Defense Field HP ({0})", label);
                }
                case UpgradeType.CostumeDefenseFieldCooldown: {
                    return Strings.GetStringFormat("Defense Field Cooldown ({0})", label);
                }
                case UpgradeType.CostumeDefenseFieldCapacity: {
                    return Strings.GetStringFormat("Defense Field Capacity ({0})", label);
                }
                case UpgradeType.CostumeHostileResponseUnlock: {
                    return Strings.GetString("Unlock Hostile Response");
                }
                case UpgradeType.CostumeHostileResponseDuration: {
                    return Strings.GetStringFormat("Hostile Response Duration ({0})", label);
                }
                case UpgradeType.CostumeHostileResponseCooldown: {
                    return Strings.GetStringFormat("Hostile Response Cooldown ({0})", label);
                }
                case UpgradeType.CostumeHostileResponseDamage: {
                    return Strings.GetStringFormat("Hostile Response Damage ({0})", label);
                }
                case UpgradeType.CostumeChargeElectroShot: {
                    return Strings.GetStringFormat("Unlock Charge Electro Shot");
                }
                case UpgradeType.CostumeChargeCryoShot: {
                    return Strings.GetStringFormat("Unlock Charge Cryo Shot");
                }
                case UpgradeType.CostumeChargeShotChainDamage: {
                    return Strings.GetStringFormat("Charge Shot Chain Damage");
                }
                case UpgradeType.CostumeChargeShotProbability: {
                    return Strings.GetStringFormat("Charge Shot Chance ({0})", label);
                }
                case UpgradeType.CostumeChargeShotDamage: {
                    return Strings.GetStringFormat("Charge Shot Damage ({0})", label);
                }
                case UpgradeType.CostumeChargeShotRadius: {
                    return Strings.GetStringFormat("Charge Shot Radius ({0})", label);
                }
                case UpgradeType.CostumeGoldenDronesUnlock: {
                    return Strings.GetString("Unlock Drone Strike");
                }
                case UpgradeType.CostumeGoldenDronesDamage: {
                    return Strings.GetStringFormat("Drone Damage ({0})", label);
                }
                case UpgradeType.CostumeGoldenDronesCooldown: {
                    return Strings.GetStringFormat("Drone Cooldown ({0})", label);
                }
                case UpgradeType.CostumeGoldenDronesAmmoType: {
                    return Strings.GetStringFormat("Drone Ammo ({0})", label);
                }
                case UpgradeType.CostumeWeaponPowerupUnlock: {
                    return Strings.GetStringFormat("Unlock Weapon Powerup");
                }
                case UpgradeType.CostumeWeaponPowerupHeatReduction: {
                    return Strings.GetStringFormat("Heat Reduction Powerup ({0})", label);
                }
                case UpgradeType.CostumeWeaponPowerupDamage: {
                    return Strings.GetStringFormat("Damage Powerup ({0})", label);
                }
                case UpgradeType.CostumeWeaponPowerupAccuracy: {
                    return Strings.GetStringFormat("Accuracy Powerup ({0})", label);
                }
                case UpgradeType.CostumeWeaponPowerupRateOfFire: {
                    return Strings.GetStringFormat("Rate of Fire Powerup ({0})", label);
                }
                case UpgradeType.CostumeRegenerationRate: {
                    return Strings.GetStringFormat("Rate of regeneration ({0})", label);
                }
                case UpgradeType.CostumeRocketStrikeUnlock: {
                    return Strings.GetString("Unlock Rocket Strike");
                }
                case UpgradeType.CostumeRocketStrikeDamage: {
                    return Strings.GetStringFormat("Rocket Strike damage ({0})", label);
                }
                case UpgradeType.CostumeRocketStrikeCooldown: {
                    return Strings.GetStringFormat("Rocket Strike cooldown ({0})", label);
                }
                case UpgradeType.CostumeRocketStrikeRocketsCount: {
                    return Strings.GetStringFormat("Rocket Strike rockets count ({0})", label);
                }
                case UpgradeType.CostumeRocketStrikeTargetsCount: {
                    return Strings.GetStringFormat("Rocket Strike targets count ({0})", label);
                }
                case UpgradeType.CostumePulseWallUnlock: {
                    return Strings.GetString("Unlock Pulse Wall");
                }
                case UpgradeType.CostumePulseWallCooldown: {
                    return Strings.GetStringFormat("Pulse Wall cooldown ({0})", label);
                }
                case UpgradeType.CostumePulseWallMovingSpeed: {
                    return Strings.GetStringFormat("Pulse Wall moving speed ({0})", label);
                }
                case UpgradeType.CostumePulseWallCoversDamage: {
                    return Strings.GetStringFormat("Pulse Wall damage to covers ({0})", label);
                }
                case UpgradeType.CostumePulseWallEnemiesDamage: {
                    return Strings.GetStringFormat("Pulse Wall damage to enemies ({0})", label);
                }
                case UpgradeType.CostumePulseWallDestructiblesDamage: {
                    return Strings.GetStringFormat("Pulse Wall damage to debris ({0})", label);
                }
            }
            return String.Empty;
        }
    }
}
