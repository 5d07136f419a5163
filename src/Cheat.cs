/*
 * Provides static debug actions for a cheats menu, each acting directly on global singletons and
 * the current scene. Most actions stand alone. ToggleOverheat flips the shared isOverheatDisabled
 * flag, and ApplyOverheatCheat reapplies that flag to every weapon in the player's inventory. The
 * unlock and upgrade actions complete missions or upgrade-tree nodes and also adjust the
 * statistics counters and completePlayed marks that sit alongside them.
 */
using UnityEngine;
using System.Linq;

public static class Cheat
{
    /// <summary>
    /// Persists between calls and is read by ApplyOverheatCheat to decide whether to add or remove
    /// the modifier.
    /// </summary>
    public static bool isOverheatDisabled = false;

    public static void InvulnerablePlayer()
    {
        Util.Invert(ref Singleton.settings.InvulnerablePlayer);
    }

    public static void DamagePlayer()
    {
        // Sets the player's health to 100, and only when a scene exists.
        if (Scene.Exists())
            Scene.Player.health = 100f;
    }

    public static void KillEnemies()
    {
        // Hits every enemy with 1,000,000 damage of a random type index from 0 to 3 (Random.Range
        // with int bounds excludes the maximum), passing the player and a random vector scaled
        // between 20 and 800.
        foreach (Character enemy in Scene.Enemies)
            enemy.OnDamage(
                new HitInfo(
                    1000000.0f,
                    (DamageInfo.Type)Random.Range(0, 4),
                    WeaponData.AmmoType.Jacketed,
                    Scene.Player,
                    Util.Range(20.0f, 800.0f) * Util.RandomInCircle(),
                    0,
                    0,
                    100.0f,
                    1.0f,
                    enemy.Center()
                    )
                );
    }

    public static void LaunchWave()
    {
        // Spawns three random enemies, excluding any with the "hostage" mod, under a "/CheatsWave"
        // object that is found or created.
        for (int i = 0; i < 3; i++)
        {
            Scene.Hive.Spawn(
                Util.RandomFrom(
                    Singleton.data.enemies.Values
                    .Where((EnemyData e) => {return !e.HasMod("hostage");})
                    .Select((EnemyData e) => {return e.id;})
                ),
                Util.FindOrCreate("/CheatsWave"));
        }
    }

    public static void SpawnEnemy()
    {
        CheatsPopup.Open().OpenEnemies();
    }

    public static void LoadLevel()
    {
        CheatsPopup.Open().OpenMissions();
    }

    public static void Resupply()
    {
        ResupplyAmmo.ResupplyAll(Scene.Player.inventory);
    }

    public static void CompleteMission()
    {
        // During the tutorial, every HUD button and touch zone is turned back on and all tips are
        // cleared before the mission is completed.
        if (Tutorial.IsRunning())
        {
            Singleton.nui.hud.isDroneButtonVisible = true;
            Singleton.nui.hud.isRepairButtonVisible = true;
            Singleton.nui.hud.isPointShootingButtonVisible = true;
            Singleton.nui.hud.isScanButtonVisible = true;
            Singleton.nui.hud.isChangeCoverLeftButtonVisible = true;
            Singleton.nui.hud.isChangeCoverRightButtonVisible = true;
            Singleton.nui.hud.isRightTouchZoneTipVisible = false;
            Singleton.nui.hud.isLeftTouchZoneTipVisible = false;
            Singleton.nui.hud.hudTouch.isLeftZoneEnabled = true;
            Singleton.nui.hud.hudTouch.isRightZoneEnabled = true;
            Singleton.nui.hud.ShowLeftTip(string.Empty);
            Singleton.nui.hud.ShowRightTip(string.Empty);
            Singleton.nui.hud.ShowCenterTip(string.Empty);
        }
        Scene.Mission.SendMessage("MissionCompleted");
    }

    public static void FailMission()
    {
        Scene.Mission.SendMessage("MissionFailed", Mission.ExitReason.FailurePlayerKilled);
    }

    public static void CompleteTask()
    {
        // BroadcastMessage reaches the mission object and all of its children.
        Scene.Mission.BroadcastMessage("OnTaskCompleted");
    }

    public static void ToggleOverheat()
    {
        isOverheatDisabled = !isOverheatDisabled;
        ApplyOverheatCheat();
    }

    public static void ApplyOverheatCheat()
    {
        HumanInventory inventory = Scene.Player.inventory;
        if (isOverheatDisabled)
        {
            // Adds the modifier to each weapon that lacks it; the else branch removes it from each
            // weapon.
            inventory.weapons.ForEach(w => Util.GetOrAddComponent<OverheatDisabledModifier>(w.gameObject));
        }
        else
        {
            inventory.weapons.ForEach(w => Util.SafeDestroyComponent<OverheatDisabledModifier>(w.gameObject));
        }
    }

    public static void ShowLog()
    {
    }

    public static void UnlockStory()
    {
        // Completes every story mission that is not already completed, then sets the story counter
        // to 25 regardless of how many missions were completed.
        Singleton.data.missions.Values
            .Where((MissionData m) => { return m.IsStory(); })
            .Except(Singleton.playerInfo.missions.CompletedOf("story"))
            .ToList()
            .ForEach((MissionData id) => { id.Complete(); });
        Singleton.playerInfo.statistics.globalStatistics.missionsCompletedByClass["story"] = 25;
    }

    public static void UnlockStorySingle()
    {
        // nextStory is null when no story mission remains, in which case nothing changes.
        // Otherwise both the total counter and the story counter are incremented, and the story
        // entry is created at 1 if missing.
        var mission = Singleton.playerInfo.missions.nextStory;
        if (mission != null)
        {
            mission.Complete();
            GlobalStatistics statistics = Singleton.playerInfo.statistics.globalStatistics;
            statistics.missionsCompleted++;
            if (statistics.missionsCompletedByClass.ContainsKey("story"))
            {
                statistics.missionsCompletedByClass["story"]++;
            }
            else
            {
                statistics.missionsCompletedByClass.Add("story", 1);
            }
        }
    }

    public static void UnlockEventSingle()
    {
        // First throws if no event mission exists. The class of the first event mission picks
        // which class to advance, and only the total counter is incremented.
        var mission = Singleton.data.missions.First(m => m.Value.IsEvent()).Value;
        var eventMission = Singleton.playerInfo.missions.NextOf(mission.missionClass);
        if (eventMission != null)
        {
            eventMission.Complete();
            Singleton.playerInfo.statistics.globalStatistics.missionsCompleted++;
        }
    }

    public static void GetAndUpgradeAllWeaponsAndCostumes()
    {
        // Gives each buyable weapon or costume shop item. If the item can be upgraded, every
        // uncompleted node of its tree is then completed without a second argument of true and
        // marked completePlayed.
        foreach (var item in Singleton.shopData.shopConfig.items)
        {
            var commonShopItem = item as CommonShopItem;
            if (commonShopItem == null)
                continue;
            if (commonShopItem is WeaponShopItem ||
                commonShopItem is CostumeShopItem)
            {
                if (!commonShopItem.CanBeBought())
                    continue;
                var upgradeTreeId = commonShopItem.GetUpgradeTreeId();
                var upgradeTreeEntity = commonShopItem.GetUpgradeTreeEntity();
                commonShopItem.Give();
                if (!commonShopItem.CanBeUpgraded())
                    continue;
                foreach (var node in Singleton.data.upgradeTrees[upgradeTreeId].GetAllNodes())
                {
                    if (!node.IsCompleted(upgradeTreeEntity))
                    {
                        node.CompleteUpgrade(upgradeTreeEntity, false);
                        Singleton.playerInfo.upgrades.GetUpgrade(commonShopItem.id, node).completePlayed = true;
                    }
                }
            }
        }
    }

    public static void UpgradeSuitMax()
    {
        // Completes every node of the "stats" tree for "player" without checking IsCompleted, and
        // marks each one completePlayed.
        foreach (var node in Singleton.data.upgradeTrees["stats"].GetAllNodes())
        {
            node.CompleteUpgrade("player", false);
            Singleton.playerInfo.upgrades.GetUpgrade("player", node).completePlayed = true;
        }
    }
}
