/*
 * Collects game state and event details into a shared key/value buffer and sends each event to
 * several analytics back ends. Each public Log method first writes its event-specific details into
 * private static fields. It then calls Log, which refreshes the standard parameters and writes or
 * removes each custom parameter group depending on the event type. Log then drops empty values and
 * sends the event name, the st1/st2/st3 strings, level, value and the buffer as JSON. Because the
 * fields and the buffer are static and persist between calls, the values a public method sets
 * before calling Log are what the buffer picks up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Zenmetor.Plugins;
using Zenmetor.Plugins.AStats;
using Zenmetor.UnityBuildSystem;
using Zenmetor.DynamicContentPipeline;
using Zenmetor.Localization;


public static class GameAnalytics
{
    /// <summary>
    /// Scratch list that CompactBuffer reuses to collect the keys to delete, since the buffer
    /// cannot be changed while it is being enumerated.
    /// </summary>
    static List<string> _compactKeys = new List<string>();
    /// <summary>
    /// Parameter buffer shared by every Log call and never recreated, so keys stay until they are
    /// overwritten, removed by a group's clear branch or dropped by CompactBuffer.
    /// </summary>
    static Dictionary<string, string> _buffer = new Dictionary<string, string>();

    /// <summary>
    /// Keys of each custom group, used only by the clear branches; they must match the keys the
    /// matching write branch sets, or stale values stay in the buffer.
    /// </summary>
    static string[] CustomWeaponDataParameters = { "opp", "pw", "pdps", "pwtu", "pwst", "suitup", "sugc" };
    static string[] CustomUpgradesParameters = { "ut", "uc", "mu" };
    static string[] MysteryBoxDataParameters = { "b_name", "b_type", "b_cont" };
    static string[] IAPDataParameters = { "transaction_id", "iap_origin", "fail_code", "iap_pack", "iap_type" };
    static string[] EconomyDataParameters = { "source_name", "source_type", "item_name", "item_category", "cur", "amt", "no", "nn", "discount" };
    static string[] AdDataParameters = { "ad_type", "campaign_id", "conversion_award", "conversion_revenue", "freq_cap" };
    static string[] IGCDataParameters = { "hetot", "drtot", "retot", "hest", "dron", "revu" };
    static string[] ProgressionDataParameters = { "step_number" };
    static string[] PushDataParameters = { "campaign_id", "text", "deviceTokenId" };

    /// <summary>
    /// Event details set by the public Log methods just before calling Log and read by the Buffer
    /// methods during that call; they persist, so an unset field repeats its previous value.
    /// </summary>
    static string _iapTransactionId = string.Empty;
    static string _iapOrigin = string.Empty;
    static string _iapFailCode = string.Empty;
    static string _iapPack = string.Empty;
    static string _iapType = string.Empty;
    static string _ecoSourceName = string.Empty;
    static string _ecoSourceType = string.Empty;
    static string _ecoItemName = string.Empty;
    static string _ecoItemCategory = string.Empty;
    static string _ecoCurrency = string.Empty;
    static string _ecoAmount = string.Empty;
    static string _ecoNodeOutcome = string.Empty;
    static string _ecoNodeCounter = string.Empty;
    static string _ecoDiscount = string.Empty;
    static string _mysteryBoxName = string.Empty;
    static string _mysteryBoxType = string.Empty;
    static string _mysteryBoxContent = string.Empty;
    /// <summary>
    /// Set by LogMissionStarted for daily missions and sent as "mid" in place of the mission id
    /// while the last mission is a daily one.
    /// </summary>
    static string _dailyMissionId = string.Empty;
    static string _adType = string.Empty;
    static string _adCampaignId = string.Empty;
    static string _adConversionAward = string.Empty;
    static string _pushCampaignId = string.Empty;
    static string _pushText = string.Empty;
    static string _deviceTokenId = string.Empty;

    /// <summary>
    /// Keeps ASCII digits and letters and maps every other character, including accented letters
    /// and spaces, to an underscore.
    /// </summary>
    static char Kontagenize(char c)
    {
        if ((c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z'))
            return c;
        return '_';
    }

    /// <summary>
    /// Builds the name by mapping each character, then cuts it to 32 characters; e.g. "Shop
    /// Screen!" becomes "Shop_Screen_".
    /// </summary>
    static string Kontagenize(string s)
    {
        string result = string.Empty;
        foreach (char c in s) result += Kontagenize(c);
        if (result.Length > 32) result = result.Remove(32, result.Length - 32);
        return result;
    }

    /// <summary>
    /// Strips a fixed product-id prefix before mapping, so the 32-character limit applies to the
    /// rest of the id.
    /// </summary>
    static string KontagenizeIAP(string s)
    {
        s = s.Replace("com.zenmetor.robocop.", string.Empty);
        return Kontagenize(s);
    }

    /// <summary>
    /// Null when the singleton is absent, so every mission field in the standard parameters falls
    /// back to empty.
    /// </summary>
    static MissionData GetLastMission()
    {
        return Singleton.Exists() ? Singleton.game.lastMission : null;
    }

    static string GetMissionType(MissionData mission)
    {
        return mission != null ? mission.missionClass : string.Empty;
    }

    /// <summary>
    /// Reads the last mission id from the statistics and returns that mission's analyticsN; it
    /// returns 0 with no singleton or player, an empty id, or an id missing from the mission table.
    /// </summary>
    static int GetAnalyticsLevel()
    {
        if (!Singleton.Exists() || !Singleton.playerInfo)
            return 0;
        string lastMission = Singleton.statistics.globalStatistics.lastMissionId;
        if (string.IsNullOrEmpty(lastMission) || !Singleton.data.missions.ContainsKey(lastMission))
            return 0;
        MissionData mission = Singleton.data.missions[lastMission];
        return mission.analyticsN;
    }

    /// <summary>
    /// Returns the highest upgradedFirepower among the player's weapons, not a sum; weapons with no
    /// shop item are skipped and none gives 0.
    /// </summary>
    static int GetOverallPlayerPower()
    {
        if (!Singleton.Exists())
            return 0;
        int num = 0;
        string[] weapons = Singleton.playerInfo.weapons.EnumerateWeapons();
        foreach (string weapon in weapons)
        {
            WeaponShopItem shopItem = Singleton.shopData.GetWeaponShopItemByWeapon(weapon);
            if (shopItem != null && num < shopItem.upgradedFirepower)
                num = shopItem.upgradedFirepower;
        }
        return num;
    }

    static string GetPrimaryWeapon()
    {
        if (!Singleton.Exists())
            return string.Empty;
        return Singleton.playerInfo.weapons.GetEquippedWeapon();
    }

    /// <summary>
    /// Returns the equipped weapon's upgraded DPS from its shop item, or 0 when the weapon has no
    /// shop item.
    /// </summary>
    static int GetPrimaryWeaponDPS()
    {
        if (!Singleton.Exists())
            return 0;
        string weapon = Singleton.playerInfo.weapons.GetEquippedWeapon();
        WeaponShopItem shopItem = Singleton.shopData.GetWeaponShopItemByWeapon(Singleton.playerInfo.weapons.GetEquippedWeapon());
        if (shopItem != null)
            return Singleton.shopData.GetWeaponShopItemByWeapon(weapon).upgradedDPS;
        return 0;
    }

    /// <summary>
    /// Counts the nodes of the equipped weapon's upgrade tree that the player has upgraded; with no
    /// weapon or tree data it returns 0.
    /// </summary>
    static int GetPrimaryWeaponTotalUpgrade()
    {
        if (!Singleton.Exists())
            return 0;
        string weapon = Singleton.playerInfo.weapons.GetEquippedWeapon();
        WeaponData weaponData = Singleton.data.weapons[weapon];
        if (weaponData == null)
            return 0;
        UpgradeTreeData treeData = Singleton.data.upgradeTrees[weaponData.upgradeTreeId];
        if (treeData == null)
            return 0;
        int num = 0;
        var getAllNodes = treeData.GetAllNodes();
        foreach (UpgradeTreeData.NodeData nodeData in getAllNodes)
            if (Singleton.playerInfo.upgrades.IsUpgraded(weapon, nodeData))
                ++num;
        return num;
    }

    /// <summary>
    /// Counts every node of the equipped weapon's upgrade tree whether upgraded or not, giving the
    /// ceiling for the total from GetPrimaryWeaponTotalUpgrade.
    /// </summary>
    static int GetPrimaryWeaponMaxUpgrade()
    {
        if (!Singleton.Exists())
            return 0;
        string weapon = Singleton.playerInfo.weapons.GetEquippedWeapon();
        WeaponData weaponData = Singleton.data.weapons[weapon];
        if (weaponData == null)
            return 0;
        UpgradeTreeData treeData = Singleton.data.upgradeTrees[weaponData.upgradeTreeId];
        if (treeData == null)
            return 0;
        int num = 0;
        var getAllNodes = treeData.GetAllNodes();
        foreach (UpgradeTreeData.NodeData nodeData in getAllNodes)
            ++num;
        return num;
    }

    /// <summary>
    /// Encodes four stats of the equipped weapon, each base value plus its summed upgrades, as
    /// dot-separated integers padded with zeros to at least three digits.
    /// </summary>
    static string GetPrimaryWeaponStats()
    {
        if (!Singleton.Exists())
            return string.Empty;
        string weapon = Singleton.playerInfo.weapons.GetEquippedWeapon();
        WeaponData weaponData = Singleton.data.weapons[weapon];
        if (weaponData == null)
            return string.Empty;
        UpgradeTreeData treeData = Singleton.data.upgradeTrees[weaponData.upgradeTreeId];
        if (treeData == null)
            return string.Empty;
        UpgradeTreeData.WeaponNodeData summaryWeaponUpgrade = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade(weapon);
        float num1 = weaponData.accuracy + summaryWeaponUpgrade.accuracyAdd;
        float num2 = weaponData.damageToCovers + summaryWeaponUpgrade.damageToCoversAdd;
        float num3 = weaponData.damageToHumans + summaryWeaponUpgrade.damageToHumansAdd;
        float num4 = weaponData.damageToRobots + summaryWeaponUpgrade.damageToRobotsAdd;
        // Mean of the three damage values; e.g. 30, 60 and 90 give 60.
        float num5 = (num2 + num3 + num4) / 3f;
        // Reciprocal of the overheat cooling speed; e.g. 0.5 gives 2.
        float num6 = 1f / (weaponData.heatReduceSpeedOverheat + summaryWeaponUpgrade.heatReduceSpeedAdd);
        float num7 = weaponData.burstNumShots + summaryWeaponUpgrade.burstNumShotsAdd;
        // Effective fire rate: a burst count at or below 1 counts as single shots; e.g. rate 5
        // with 3-shot bursts gives 15.
        float num8 = (weaponData.rateOfFire + summaryWeaponUpgrade.rateOfFireAdd) * (num7 > 1f ? num7 : 1f);
        string str = string.Empty;
        foreach (float num9 in new float[] { num1, num5, num6, num8 })
        {
            if (str.Length != 0)
                str += ".";
            string s = ((int)num9).ToString();
            while (s.Length < 3)
                s = "0" + s;
            str += s;
        }
        return str;
    }

    /// <summary>
    /// Pairs the count of summed upgrade nodes for the equipped weapon with the id stored as its
    /// last upgrade, or empty when none is stored.
    /// </summary>
    static KeyValuePair<int, string> GetPrimaryWeaponUpgrade()
    {
        if (!Singleton.Exists())
            return new KeyValuePair<int, string>(0, string.Empty);
        string weapon = Singleton.playerInfo.weapons.GetEquippedWeapon();
        UpgradeTreeData.WeaponNodeData summaryWeaponUpgrade = Singleton.playerInfo.upgrades.GetSummaryWeaponUpgrade(weapon);
        int num1 = summaryWeaponUpgrade.summedNodes;
        string str;
        if (!Singleton.statistics.globalStatistics.lastUpgrade.TryGetValue(weapon, out str))
            str = string.Empty;
        return new KeyValuePair<int, string>(num1, str);
    }

    /// <summary>
    /// Like the weapon version, but for the suit: the last upgrade is looked up under the key
    /// "player" and the count comes from the suit upgrade level.
    /// </summary>
    static KeyValuePair<int, string> GetSuitUpgrade()
    {
        if (!Singleton.Exists())
            return new KeyValuePair<int, string>(0, string.Empty);
        string str;
        if (!Singleton.statistics.globalStatistics.lastUpgrade.TryGetValue("player", out str))
            str = string.Empty;
        return new KeyValuePair<int, string>(Singleton.playerInfo.upgrades.GetSuitUpgradesLevel(), str);
    }

    /// <summary>
    /// Writes the parameters sent with every event; player values are written only when playerInfo
    /// exists and mission values are empty when there is no last mission.
    /// </summary>
    static void BufferStandartDataParameters(int analyticsLevel)
    {
        if (!Singleton.Exists())
            return;
        MissionData lastMission = GetLastMission();
        _buffer["bundle_ver"] = BuildInfo.bundleVersion;
        _buffer["ab_variant"] = DynamicContent.ABTestingResolution != null ? DynamicContent.ABTestingResolution.VariantId : string.Empty;
        _buffer["loc"] = Strings.Locale;
        _buffer["level"] = analyticsLevel.ToString();
        if (Singleton.playerInfo)
        {
            // "1" when the player has bought at least one IAP, otherwise "0" (see paymentGroup).
            _buffer["hm"] = paymentGroup == PaymentGroup.Payers ? "1" : "0";
            _buffer["hc"] = Singleton.playerInfo.stats.hardCurrency.ToString();
            _buffer["sc"] = Singleton.playerInfo.stats.softCurrency.ToString();
            _buffer["rp"] = Singleton.playerInfo.stats.rp.ToString();
            _buffer["pl"] = Singleton.playerInfo.stats.level.ToString();
        }
        _buffer["mt"] = GetMissionType(lastMission);
        _buffer["md"] = lastMission != null ? lastMission.diffMod : string.Empty;
        _buffer["ml"] = lastMission != null ? lastMission.n.ToString() : string.Empty;
        _buffer["mtr"] = lastMission != null ? lastMission.tier.ToString() : string.Empty;
        // Daily missions report the generated daily id rather than their own id, so
        // LogMissionStarted must have run for the current daily mission.
        string str = lastMission != null ? lastMission.id : string.Empty;
        if (lastMission != null && lastMission.IsDaily())
            str = _dailyMissionId;
        _buffer["mid"] = str;
        if (Singleton.playerInfo)
        {
            _buffer["exp"] = Singleton.playerInfo.stats.xp.ToString();
            _buffer["tig"] = Singleton.playerInfo.stats.playingTime.ToString();
            _buffer["sid"] = Singleton.playerInfo.statistics.globalStatistics.sessionId.ToString();
        }
    }

    /// <summary>
    /// Every Buffer group method has this shape: true writes fresh values for the group's keys,
    /// false removes them so data from an earlier event type does not leak into this one.
    /// </summary>
    static void BufferCustomWeaponDataParameters(bool write)
    {
        if (!Singleton.Exists())
            return;
        if (write)
        {
            // Weapon and suit snapshot; "suitup" holds the last suit upgrade id and "sugc" the
            // suit upgrade level.
            _buffer["opp"] = GetOverallPlayerPower().ToString();
            _buffer["pw"] = GetPrimaryWeapon();
            _buffer["pdps"] = GetPrimaryWeaponDPS().ToString();
            _buffer["pwtu"] = GetPrimaryWeaponTotalUpgrade().ToString();
            _buffer["pwst"] = GetPrimaryWeaponStats();
            KeyValuePair<int, string> su = GetSuitUpgrade();
            _buffer["suitup"] = su.Value;
            _buffer["sugc"] = su.Key.ToString();
        }
        else
        {
            for (int i = 0; i < CustomWeaponDataParameters.Length; ++i)
                if (_buffer.ContainsKey(CustomWeaponDataParameters[i]))
                    _buffer.Remove(CustomWeaponDataParameters[i]);
        }
    }

    static void BufferCustomUpgradesParameters(bool write)
    {
        if (!Singleton.Exists())
            return;
        if (write)
        {
            // "ut" is the equipped weapon's last upgrade id and "uc" its summed node count.
            KeyValuePair<int, string> wu = GetPrimaryWeaponUpgrade();
            _buffer["ut"] = wu.Value;
            _buffer["uc"] = wu.Key.ToString();
        }
        else
        {
            for (int i = 0; i < CustomUpgradesParameters.Length; ++i)
                if (_buffer.ContainsKey(CustomUpgradesParameters[i]))
                    _buffer.Remove(CustomUpgradesParameters[i]);
        }
    }

    static void BufferMysteryBoxDataParameters(bool write)
    {
        if (!Singleton.Exists())
            return;
        if (write)
        {
            _buffer["b_name"] = _mysteryBoxName;
            _buffer["b_type"] = _mysteryBoxType;
            _buffer["b_cont"] = _mysteryBoxContent;
        }
        else
        {
            for (int i = 0; i < MysteryBoxDataParameters.Length; ++i)
                if (_buffer.ContainsKey(MysteryBoxDataParameters[i]))
                    _buffer.Remove(MysteryBoxDataParameters[i]);
        }
    }

    static void BufferIAPDataParameters(bool write)
    {
        if (!Singleton.Exists())
            return;
        if (write)
        {
            _buffer["transaction_id"] = _iapTransactionId;
            _buffer["iap_origin"] = _iapOrigin;
            _buffer["fail_code"] = _iapFailCode;
            _buffer["iap_pack"] = _iapPack;
            _buffer["iap_type"] = _iapType;
        }
        else
        {
            for (int i = 0; i < IAPDataParameters.Length; ++i)
                if (_buffer.ContainsKey(IAPDataParameters[i]))
                    _buffer.Remove(IAPDataParameters[i]);
        }
    }

    static void BufferEconomyDataParameters(bool write)
    {
        if (!Singleton.Exists())
            return;
        if (write)
        {
            _buffer["source_name"] = _ecoSourceName;
            _buffer["source_type"] = _ecoSourceType;
            _buffer["item_name"] = _ecoItemName;
            _buffer["item_category"] = _ecoItemCategory;
            _buffer["cur"] = _ecoCurrency;
            _buffer["amt"] = _ecoAmount;
            _buffer["no"] = _ecoNodeOutcome;
            _buffer["nn"] = _ecoNodeCounter;
            _buffer["discount"] = _ecoDiscount;
        }
        else
        {
            for (int i = 0; i < EconomyDataParameters.Length; ++i)
                if (_buffer.ContainsKey(EconomyDataParameters[i]))
                    _buffer.Remove(EconomyDataParameters[i]);
        }
    }

    static void BufferAdDataParameters(bool write)
    {
        if (!Singleton.Exists())
            return;
        if (write)
        {
            _buffer["ad_type"] = _adType;
            _buffer["campaign_id"] = _adCampaignId;
            _buffer["conversion_award"] = _adConversionAward;
            // The frequency value is looked up by the ad type just stored, so an AD_CONVERSION,
            // which clears the type, asks for an empty type.
            _buffer["freq_cap"] = Singleton.playerInfo.statistics.globalStatistics.GetAdFreqByType(_adType).ToString();
        }
        else
        {
            for (int i = 0; i < AdDataParameters.Length; ++i)
                if (_buffer.ContainsKey(AdDataParameters[i]))
                    _buffer.Remove(AdDataParameters[i]);
        }
    }

    /// <summary>
    /// Unlike most groups, this one has no singleton check and reads playerInfo and statistics
    /// directly, so it relies on Log's own check having passed.
    /// </summary>
    static void BufferIGCDataParameters(bool write)
    {
        if (write)
        {
            // Counts the medkits, drones and revives the player holds now.
            _buffer["hetot"] = Singleton.playerInfo.consumables.GetConsumableCount("medkit").ToString();
            _buffer["drtot"] = Singleton.playerInfo.consumables.GetConsumableCount("drone").ToString();
            _buffer["retot"] = Singleton.playerInfo.consumables.GetConsumableCount("revive").ToString();

            int medkitUsed = 0;
            int droneUsed = 0;
            int reviveUsed = 0;
            // TryGetValue sets the out value to 0 for a missing key, so consumables never used
            // report "0".
            Singleton.statistics.globalStatistics.numConsumablesUsed.TryGetValue("medkit", out medkitUsed);
            Singleton.statistics.globalStatistics.numConsumablesUsed.TryGetValue("drone", out droneUsed);
            Singleton.statistics.globalStatistics.numConsumablesUsed.TryGetValue("revive", out reviveUsed);

            _buffer["hest"] = medkitUsed.ToString();
            _buffer["dron"] = droneUsed.ToString();
            _buffer["revu"] = reviveUsed.ToString();
        }
        else
        {
            for (int i = 0; i < IGCDataParameters.Length; ++i)
                if (_buffer.ContainsKey(IGCDataParameters[i]))
                    _buffer.Remove(IGCDataParameters[i]);
        }
    }

    /// <summary>
    /// Writes the one-based number of the last completed tutorial step; LogTutorialStepCompleted
    /// stores the new step before calling Log, so the value matches the step just logged.
    /// </summary>
    static void BufferProgressionDataParameters(bool write)
    {
        if (write)
        {
            _buffer["step_number"] = (Singleton.playerInfo.statistics.globalStatistics.lastTutorialStepId + 1).ToString();
        }
        else
        {
            for (int i = 0; i < ProgressionDataParameters.Length; ++i)
                if (_buffer.ContainsKey(ProgressionDataParameters[i]))
                    _buffer.Remove(ProgressionDataParameters[i]);
        }
    }

    /// <summary>
    /// Push token and push display values are written for both push events, so the last campaign
    /// and text are resent with each token event.
    /// </summary>
    static void BufferPushDataParameters(bool write)
    {
        if (write)
        {
            _buffer["campaign_id"] = _pushCampaignId;
            _buffer["text"] = _pushText;
            _buffer["deviceTokenId"] = _deviceTokenId;
        }
        else
        {
            for (int i = 0; i < PushDataParameters.Length; ++i)
                if (_buffer.ContainsKey(PushDataParameters[i]))
                    _buffer.Remove(PushDataParameters[i]);
        }
    }

    /// <summary>
    /// Drops null and empty values so the JSON carries only filled fields and DictionaryToJson
    /// never receives a null value.
    /// </summary>
    static void CompactBuffer()
    {
        _compactKeys.Clear();
        foreach (var pair in _buffer)
            if (pair.Value == null || pair.Value.Length == 0)
                _compactKeys.Add(pair.Key);
        foreach (var key in _compactKeys)
            _buffer.Remove(key);
    }

    /// <summary>
    /// Writes the buffer to the Unity log as key="value" pairs separated by "; ".
    /// </summary>
    static void BufferToDebugOutput()
    {
        string str = string.Empty;
        foreach (var pair in _buffer)
        {
            str += str.Length > 0 ? "; " : string.Empty;
            str += pair.Key + "=\"" + pair.Value + "\"";
        }
        Debug.Log(str);
    }
    
    /// <summary>
    /// Central sender: st2 is the event type that selects the parameter groups, name is the event
    /// name sent to the back ends, and all public Log methods end here.
    /// </summary>
    static void Log(string name, string st1, string st2, string st3, int level, int val)
    {
        if (!Singleton.Exists())
            return;
        // Only tutorial-step and level-up events keep the caller's level; every other event
        // replaces it with the analytics level of the last mission, capped at 255.
        if (st2 != "TUTORIAL_STEP_COMPLETED" && st2 != "LEVEL_UP")
            level = Mathf.Min(GameAnalytics.GetAnalyticsLevel(), 255);
        // Each flag lists the st2 values that carry a group; the economy source and sink types,
        // for example, carry weapon, upgrade, economy and in-game consumable data.
        bool writeCustomWeaponData = st2 == "HC_SOURCE" || st2 == "HC_SINK" || st2 == "SC_SOURCE" || st2 == "SC_SINK" || st2 == "RP_SOURCE" || st2 == "RP_SINK" || st2 == "MISSION_STARTED" || st2 == "MISSION_FAILED" || st2 == "MISSION_COMPLETED" || st2 == "LEVEL_UP" || st2 == "MISSION_PROGRESSION";
        bool writeCustomUpgradesData = st2 == "HC_SOURCE" || st2 == "HC_SINK" || st2 == "SC_SOURCE" || st2 == "SC_SINK" || st2 == "RP_SOURCE" || st2 == "RP_SINK" || st2 == "MBOX_CONTENT";
        bool writeMysteryBoxData = st2 == "MBOX_CONTENT";
        bool writeIAPData = st2 == "IAP_ADD_CURRENCY_CLICKED" || st2 == "IAP_PURCHASE_CLICKED" || st2 == "IAP_CANCEL_CLICKED" || st2 == "IAP_FAIL" || st2 == "IAP_SUCCESS";
        bool writeEconomyData = st2 == "HC_SOURCE" || st2 == "HC_SINK" || st2 == "SC_SOURCE" || st2 == "SC_SINK" || st2 == "RP_SOURCE" || st2 == "RP_SINK";
        bool writeAdData = st2 == "AD_DISPLAY" || st2 == "AD_CLICKED" || st2 == "AD_CONVERSION";
        bool writeIGCData = st2 == "HC_SOURCE" || st2 == "HC_SINK" || st2 == "SC_SOURCE" || st2 == "SC_SINK" || st2 == "RP_SOURCE" || st2 == "RP_SINK" || st2 == "MISSION_STARTED" || st2 == "MISSION_FAILED" || st2 == "MISSION_COMPLETED";
        bool writeProgressionData = st2 == "TUTORIAL_STEP_COMPLETED" || st2 == "TUTORIAL_COMPLETED" || st2 == "LEVEL_UP";
        bool writePushData = st2 == "PUSH_DISPLAY" || st2 == "PUSH_TOKEN";
        // Standard parameters go first, then each group writes or clears itself, and compaction
        // runs last so it also removes empty values the groups just wrote.
        GameAnalytics.BufferStandartDataParameters(GameAnalytics.GetAnalyticsLevel());
        GameAnalytics.BufferCustomWeaponDataParameters(writeCustomWeaponData);
        GameAnalytics.BufferCustomUpgradesParameters(writeCustomUpgradesData);
        GameAnalytics.BufferMysteryBoxDataParameters(writeMysteryBoxData);
        GameAnalytics.BufferIAPDataParameters(writeIAPData);
        GameAnalytics.BufferEconomyDataParameters(writeEconomyData);
        GameAnalytics.BufferAdDataParameters(writeAdData);
        GameAnalytics.BufferIGCDataParameters(writeIGCData);
        GameAnalytics.BufferProgressionDataParameters(writeProgressionData);
        GameAnalytics.BufferPushDataParameters(writePushData);
        GameAnalytics.CompactBuffer();
        // Flurry receives alternating key and value strings, so each key must be followed directly
        // by its value.
        List<string> list = new List<string>();
        list.Add("st1");
        list.Add(st1);
        list.Add("st2");
        list.Add(st2);
        list.Add("st3");
        list.Add(st3);
        list.Add("l");
        list.Add(level.ToString());
        list.Add("v");
        list.Add(val.ToString());
        list.Add("data");
        // Null when the compacted buffer is empty.
        list.Add(DictionaryToJson(_buffer));
        // Kontagent is skipped for app start and session events; Flurry and Nanigans get every
        // event.
        if (name != "APP_START" && name != "SESSION_START" && name != "SESSION_STOP")
            Kontagent.LogEvent(name);
        Flurry.LogEvent(name, list.ToArray());
        Nanigans.LogEvent(name, string.Empty);
    }

    /// <summary>
    /// Builds a flat JSON object with string values, their quotes and backslashes escaped. A null
    /// or empty dictionary gives null, so the data field carries no value.
    /// </summary>
    public static string DictionaryToJson(Dictionary<string, string> dict)
    {
    	if (dict == null) return null;
    	string text = "{";
    	foreach(KeyValuePair<string, string> keyValues in dict)
    	{
			// A comma goes before every pair except the first, which is detected by the text still
			// being only the opening brace.
			if(text != "{")
				text += ",";
    		text += "\"";
    		text += keyValues.Key;
    		text += "\":\"";
    		// Backslashes are doubled before quotes are escaped, so the backslash added for a
    		// quote is not doubled again.
    		text += keyValues.Value.Replace("\\", "\\\\").Replace("\"", "\\\"");
    		text += "\"";
    	}
    	text += "}";
    	if (text == "{}")
    		text = null;
    	return text;
	}

    public enum HCSourceType
    {
        IAP   = 0,
        Game  = 1,
        Tapjoy = 2,
        AdColony = 3
    }

    public enum SCSourceType
    {
        IAP  = 0,
        Game = 1
    }

    public enum RPSourceType
    {
        IAP  = 0,
        Game = 1
    }

    /// <summary>
    /// The value returned by paymentGroup; its name is mapped and sent as st3 for the hard
    /// currency, soft currency and RP sink events.
    /// </summary>
    public enum PaymentGroup
    {
        Payers = 0,
        NonPayers = 1,
        Unknown = 2
    }

    /// <summary>
    /// Logs app start with only the standard parameters.
    /// </summary>
    public static void LogAppStart(bool isJailbroken)
    {
        GameAnalytics.Log("APP_START", "APP", "APP_START", string.Empty, 0, 0);
    }

    public static void LogSessionStart()
    {
        GameAnalytics.Log("SESSION_START", "APP", "SESSION_START", string.Empty, 0, 0);
    }

    public static void LogSessionStop()
    {
        GameAnalytics.Log("SESSION_STOP", "APP", "SESSION_STOP", string.Empty, 0, 0);
    }

    /// <summary>
    /// Starts a new IAP flow: it resets all IAP fields and stores the origin, which later purchase
    /// events keep because they do not reset it.
    /// </summary>
    public static void LogAddCurrencyClicked(string iapOrigin)
    {
        _iapTransactionId = string.Empty;
        _iapOrigin = iapOrigin;
        _iapFailCode = string.Empty;
        _iapPack = string.Empty;
        _iapType = string.Empty;
        // Uses the type name of the first active home screen under the UI root as the event name,
        // or "Unknown" when none is active or no UI exists.
        string ui = "Unknown";
        if (Singleton.Exists() && Singleton.nui)
        {
            List<BaseHomeScreen> screens = Util.FindChildrenWithComponent<BaseHomeScreen>(Singleton.nui.gameObject);
            foreach (BaseHomeScreen screen in screens)
                if (screen.gameObject.activeSelf)
                {
                    ui = screen.GetType().Name;
                    break;
                }
        }
        GameAnalytics.Log(Kontagenize(ui), "IAP", "IAP_ADD_CURRENCY_CLICKED", string.Empty, 0, 0);
    }

    /// <summary>
    /// The transaction id and fail code are cleared here and in the cancel event, and set only by
    /// the success and fail events respectively.
    /// </summary>
    public static void LogIAPPurchaseClicked(string productId, int price, string iapPack, string iapType)
    {
        _iapTransactionId = string.Empty;
        _iapFailCode = string.Empty;
        _iapPack = iapPack;
        _iapType = iapType;
        GameAnalytics.Log(KontagenizeIAP(productId), "IAP", "IAP_PURCHASE_CLICKED", string.Empty, 0, price);
    }

    public static void LogIAPCancelClicked(string productId, int price, string iapPack, string iapType)
    {
        _iapTransactionId = string.Empty;
        _iapFailCode = string.Empty;
        _iapPack = iapPack;
        _iapType = iapType;
        GameAnalytics.Log(KontagenizeIAP(productId), "IAP", "IAP_CANCEL_CLICKED", string.Empty, 0, price);
    }

    public static void LogIAPPurchaseFailed(string productId, int price, string iapFailCode, string iapPack, string iapType)
    {
        _iapTransactionId = string.Empty;
        _iapFailCode = iapFailCode;
        _iapPack = iapPack;
        _iapType = iapType;
        GameAnalytics.Log(KontagenizeIAP(productId), "IAP", "IAP_FAIL", string.Empty, 0, price);
    }

    public static void LogIAPPurchaseSucceed(string productId, int price, string iapTransactionId, string iapPack, string iapType)
    {
        _iapTransactionId = iapTransactionId;
        _iapFailCode = string.Empty;
        _iapPack = iapPack;
        _iapType = iapType;
        GameAnalytics.Log(KontagenizeIAP(productId), "IAP", "IAP_SUCCESS", string.Empty, 0, price);
    }

    /// <summary>
    /// Payers when the player's statistics show at least one purchased IAP, NonPayers when they
    /// show none, and Unknown without a singleton or player.
    /// </summary>
    public static PaymentGroup paymentGroup
    {
        get
        {
            return
                Singleton.Exists() && Singleton.playerInfo
                ? (Singleton.playerInfo.statistics.globalStatistics.iapsPurchased > 0 ? PaymentGroup.Payers : PaymentGroup.NonPayers)
                : PaymentGroup.Unknown;
        }
    }

    /// <summary>
    /// Stores a node outcome and id without logging; the next currency or RP source or sink event
    /// sends them and then clears them, so call this first.
    /// </summary>
    public static void LogBreakthroughNodeOutcome(string nodeId, bool outcome)
    {
        _ecoNodeOutcome = outcome ? "1" : "0";
        _ecoNodeCounter = nodeId;
    }

    /// <summary>
    /// Sets the economy fields for a source event; the item fields are cleared so values from an
    /// earlier sink event are not sent.
    /// </summary>
    public static void LogHCReceived(int amount, string sourceType, string sourceName)
    {
        _ecoSourceName = sourceName;
        _ecoSourceType = sourceType.ToString();
        _ecoItemName = string.Empty;
        _ecoItemCategory = string.Empty;
        _ecoCurrency = "hard";
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        GameAnalytics.Log(Kontagenize(sourceType + "_" + sourceName), "ECO", "HC_SOURCE", string.Empty, 0, amount);
        // Cleared after sending so the node outcome is attached to this one event only.
        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    /// <summary>
    /// Sink events clear the source fields and send the mapped payment group as st3.
    /// </summary>
    public static void LogHCSpent(int amount, string itemName, string itemCategory)
    {
        _ecoSourceName = string.Empty;
        _ecoSourceType = string.Empty;
        _ecoItemName = itemName;
        _ecoItemCategory = itemCategory;
        _ecoCurrency = "hard";
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        GameAnalytics.Log(Kontagenize(itemCategory + "_" + itemName), "ECO", "HC_SINK", Kontagenize(paymentGroup.ToString()), 0, amount);
        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    public static void LogSCReceived(int amount, string sourceType, string sourceName)
    {
        _ecoSourceName = sourceName;
        _ecoSourceType = sourceType.ToString();
        _ecoItemName = string.Empty;
        _ecoItemCategory = string.Empty;
        _ecoCurrency = "soft";
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        GameAnalytics.Log(Kontagenize(sourceType + "_" + sourceName), "ECO", "SC_SOURCE", "SC_SOURCE", 0, amount);
        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    public static void LogSCSpent(int amount, string itemName, string itemCategory)
    {
        _ecoSourceName = string.Empty;
        _ecoSourceType = string.Empty;
        _ecoItemName = itemName;
        _ecoItemCategory = itemCategory;
        _ecoCurrency = "soft";
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        GameAnalytics.Log(Kontagenize(itemCategory + "_" + itemName), "ECO", "SC_SINK", Kontagenize(paymentGroup.ToString()), 0, amount);
        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    public static void LogRPReceived(int amount, string sourceType, string sourceName)
    {
        _ecoSourceName = sourceName;
        _ecoSourceType = sourceType.ToString();
        _ecoItemName = string.Empty;
        _ecoItemCategory = string.Empty;
        _ecoCurrency = "rp";
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        GameAnalytics.Log(Kontagenize(sourceType + "_" + sourceName), "ECO", "RP_SOURCE", string.Empty, 0, amount);
        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    public static void LogRPSpent(int amount, string itemName, string itemCategory)
    {
        _ecoSourceName = string.Empty;
        _ecoSourceType = string.Empty;
        _ecoItemName = itemName;
        _ecoItemCategory = itemCategory;
        _ecoCurrency = "rp";
        _ecoAmount = amount.ToString();
        _ecoDiscount = string.Empty;
        GameAnalytics.Log(Kontagenize(itemCategory + "_" + itemName), "ECO", "RP_SINK", Kontagenize(paymentGroup.ToString()), 0, amount);
        _ecoNodeOutcome = string.Empty;
        _ecoNodeCounter = string.Empty;
    }

    /// <summary>
    /// Sets the economy fields with the discount and no currency or amount; Log's economy group
    /// covers only the six source and sink types, so these values stay in the fields until another
    /// economy event overwrites them.
    /// </summary>
    public static void LogSpecialOffer(int discount, string itemName, string itemCategory, bool itemPurchased)
    {
        _ecoSourceName = string.Empty;
        _ecoSourceType = string.Empty;
        _ecoItemName = itemName;
        _ecoItemCategory = itemCategory;
        _ecoCurrency = string.Empty;
        _ecoAmount = string.Empty;
        _ecoDiscount = discount.ToString();
        GameAnalytics.Log(Kontagenize(itemCategory + "_" + itemName), "ECO", "SPECIAL_OFFER", itemPurchased ? "ITEM_PURCHASED" : "OFFER_CANCELLED", 0, discount);
    }

    /// <summary>
    /// The name, type and content are stored for the mystery box group; MBOX_CONTENT also carries
    /// the weapon upgrade group.
    /// </summary>
    public static void LogMysteryBoxContent(string itemName, string itemType, string itemContent)
    {
        _mysteryBoxName = itemName;
        _mysteryBoxType = itemType;
        _mysteryBoxContent = itemContent;
        GameAnalytics.Log(Kontagenize(itemName), "CUSTOM", "MBOX_CONTENT", string.Empty, 0, 0);
    }

    /// <summary>
    /// Read-only access to the daily id generated at the last daily mission start.
    /// </summary>
    public static string dailyMissionId
    {
        get { return _dailyMissionId; }
    }

    /// <summary>
    /// For a daily mission, the id is built from its tier and the next progress count; e.g. tier 2
    /// with 4 done gives "daily-2-5".
    /// </summary>
    public static void LogMissionStarted(MissionData mission)
    {
        if (mission != null && mission.IsDaily() && Singleton.Exists())
        {
            int counter;
            int count;
            Singleton.playerInfo.missions.ProgressOf("daily", mission.tier, out counter, out count);
            _dailyMissionId = "daily-" + mission.tier.ToString() + "-" + (counter + 1).ToString();
        }
        // The mission level is passed, but Log replaces it with the analytics level of the
        // singleton's last mission, which also supplies the mission fields.
        GameAnalytics.Log("MISSION_STARTED", "PROG", "MISSION_STARTED", string.Empty, mission != null ? mission.analyticsN : 0, 0);
    }

    /// <summary>
    /// Only success and the three listed failure reasons are logged; any other exit reason sends
    /// nothing, and failures use the mapped reason name as the event name.
    /// </summary>
    public static void LogMissionExit(MissionData mission, Mission.ExitReason reason)
    {
        switch (reason)
        {
            case Mission.ExitReason.Success:
                GameAnalytics.Log("MISSION_COMPLETED", "PROG", "MISSION_COMPLETED", string.Empty, mission.analyticsN, 0);
                break;
            case Mission.ExitReason.FailurePlayerKilled:
            case Mission.ExitReason.FailureFriendKilled:
            case Mission.ExitReason.FailureOutOfTime:
                GameAnalytics.Log(Kontagenize(reason.ToString()), "PROG", "MISSION_FAILED", string.Empty, mission.analyticsN, 0);
                break;
        }
    }

    /// <summary>
    /// LEVEL_UP keeps the passed player level as its level and carries weapon data and the tutorial
    /// step number.
    /// </summary>
    public static void LogPlayerLevelUp(int level)
    {
        GameAnalytics.Log("LEVEL_UP", "PROG", "LEVEL_UP", "PLAYER", level, 0);
    }

    public static void LogPostMessageToWall()
    {
        GameAnalytics.Log("WALL_MESSAGE", "SOCIAL", "WALL_MESSAGE", string.Empty, 0, 0);
    }

    /// <summary>
    /// Display and click events store the ad type and campaign and clear any earlier conversion
    /// award.
    /// </summary>
    public static void LogAdDisplay(string adPartner, string adType, string adCampaignId)
    {
        _adType = adType;
        _adCampaignId = adCampaignId;
        _adConversionAward = string.Empty;
        GameAnalytics.Log(adPartner, "AD", "AD_DISPLAY", string.Empty, 0, 0);
    }

    public static void LogAdClicked(string adPartner, string adType, string adCampaignId)
    {
        _adType = adType;
        _adCampaignId = adCampaignId;
        _adConversionAward = string.Empty;
        GameAnalytics.Log(adPartner, "AD", "AD_CLICKED", string.Empty, 0, 0);
    }

    /// <summary>
    /// A conversion clears the type and campaign and keeps only the award.
    /// </summary>
    public static void LogAdConversion(string adPartner, string adConversionAward)
    {
        _adType = string.Empty;
        _adCampaignId = string.Empty;
        _adConversionAward = adConversionAward;
        GameAnalytics.Log(adPartner, "AD", "AD_CONVERSION", string.Empty, 0, 0);
    }

    /// <summary>
    /// Logs a tutorial step only when it is beyond the stored last step, so repeated or earlier
    /// steps are ignored.
    /// </summary>
    public static void LogTutorialStepCompleted(Tutorial.Step tutorialStep)
    {
        if (!Singleton.Exists())
            return;
        int step = (int)tutorialStep;
        if (Singleton.playerInfo.statistics.globalStatistics.lastTutorialStepId < step)
        {
            // Stored before Log so the progression group reads the new step; e.g. step 3 sends the
            // name "4_" followed by the step name, level 4 and step_number 4.
            Singleton.playerInfo.statistics.globalStatistics.lastTutorialStepId = step;
            GameAnalytics.Log(
                Kontagenize((step + 1).ToString() + "_" + tutorialStep.ToString()),
                "PROG",
                "TUTORIAL_STEP_COMPLETED",
                string.Empty,
                step + 1,
                0);
            // Reaching the Completed step also sends one tutorial-completed event directly to each
            // tracking service.
            if (tutorialStep == Tutorial.Step.Completed)
            {
                string eventName = "tutorial_completed";
                GameAnalytics.Log("TUTORIAL_COMPLETED", "PROG", "TUTORIAL_COMPLETED", string.Empty, 0, 0);
                MobileAppTracking.TrackAction(eventName);
                Kontagent.LogEvent(eventName);
                Nanigans.LogEvent(eventName, string.Empty);
                AdX.LogEvent(eventName);
                AAds.Tapjoy.ActionComplete("TAPJOY_TUTORIAL_COMPLETE_EVENT_ID");
            }
        }
    }

    /// <summary>
    /// The DLC events share st2 "DLC", which matches no group, so they carry only the standard
    /// parameters.
    /// </summary>
    public static void LogDLCStarted(string packName)
    {
        GameAnalytics.Log(packName, "APP", "DLC", "DLC_STARTED", 0, 0);
    }

    public static void LogDLCFailed(string packName)
    {
        GameAnalytics.Log(packName, "APP", "DLC", "DLC_FAILED", 0, 0);
    }

    public static void LogDLCCompleted(string packName)
    {
        GameAnalytics.Log(packName, "APP", "DLC", "DLC_COMPLETE", 0, 0);
    }

    /// <summary>
    /// Stores the campaign and text read by the push group.
    /// </summary>
    public static void LogPushDisplay(string campaignId, string text)
    {
        _pushCampaignId = campaignId;
        _pushText = text;
        GameAnalytics.Log("PUSH_DISPLAY", "PUSH", "PUSH_DISPLAY", string.Empty, 0, 0);
    }

    /// <summary>
    /// Stores the device token; the push group sends it with the last stored campaign and text.
    /// </summary>
    public static void LogPushToken(string device)
    {
        _deviceTokenId = device;
        GameAnalytics.Log("PUSH_TOKEN", "PUSH", "PUSH_TOKEN", string.Empty, 0, 0);
    }
}
