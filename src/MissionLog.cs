/*
 * Records what happened in a mission so it can be written out as rows of named values. Awake
 * subscribes to the global events and OnDestroy unsubscribes. The mission-start handler stamps a
 * time string that every row repeats. Kills of enemies and stage completions add one row per enemy
 * to a shared list. At mission end LogEnd builds one summary row, then passes it and every enemy
 * row to AddToLog under the names "mission", "battle" and "combined".
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using UnityEngine;

using Zenmetor.Localization;

public class MissionLog : MonoBehaviour
{
    /// <summary>
    /// Null until onMissionStarted fires; after that every row, enemy or summary, carries the same
    /// stamp, so rows from one mission can be grouped.
    /// </summary>
    private string time;
    /// <summary>
    /// Grows with each logged enemy and is read in full by LogEnd.
    /// </summary>
    private List<OrderedDictionary> enemies = new List<OrderedDictionary>();
    
    private void Awake()
    {
        Subscribe(true);
    }
    
    private void OnDestroy()
    {
        // Unsubscribing is skipped once the singleton is gone, so teardown never reaches for its
        // events after it no longer exists.
        if(Singleton.Exists())
        {
            Subscribe(false);
        }
    }
    
    /// <summary>
    /// The add and remove branches list the same four handlers, so each one Awake attaches is
    /// detached again here.
    /// </summary>
    void Subscribe(bool subscribe)
    {
        if(subscribe)
        {
            Singleton.events.onKill += OnKill;
            Singleton.events.onStageCompleted += OnStageCompleted;
            Singleton.events.onMissionStarted += OnMissionStarted;
            Singleton.events.onMissionFinished += OnMissionFinished;
        }
        else
        {
            Singleton.events.onKill -= OnKill;
            Singleton.events.onStageCompleted -= OnStageCompleted;
            Singleton.events.onMissionStarted -= OnMissionStarted;
            Singleton.events.onMissionFinished -= OnMissionFinished;
        }
    }
    
    void OnStageCompleted(int stage)
    {
        // Enemies still in the scene when a stage completes are logged with their figures at that
        // moment, next to those logged when they die.
        foreach(var enemy in Scene.Enemies) LogEnemy(enemy);
    }
    
    void OnKill(Character killer, Character victim, DamageInfo info)
    {
        if(victim.IsEnemy())
        {
            LogEnemy(victim);
        }
    }
    
    void LogEnemy(Character e)
    {
        // OrderedDictionary keeps insertion order, so every enemy row has the same keys in the
        // same order; startTime is relative to the mission, e.g. an enemy started at 130 s in a
        // mission started at 100 s gives 30.
        enemies.Add(new OrderedDictionary()
        {
            {"time", time},
            {"mission", Scene.Mission.mission.id},
            {"stage", e.originalWave.stage},
            {"wave", e.originalWave.wave},
            {"enemy", e.data.id},
            {"startTime", e.TimeStarted() - Scene.Mission.startTime},
            {"livedTime", e.TimeLived()},
            {"dealtDamage", e.dealtDamage},
            {"dealtDamageCover", e.dealtDamageCover}
            
        });
    }
    
    void OnMissionStarted(MissionData mission)
    {
        // The quoted colons are literal and the culture is invariant, so the local time separator
        // cannot change the text; zzz appends the UTC offset.
        time = System.DateTime.Now.ToString("yyyy-MM-dd HH\':\'mm\':\'sszzz",
            System.Globalization.CultureInfo.InvariantCulture);
    }
    
    void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        LogEnd(mission, reason);
    }
    
    void LogEnd(MissionData mission, Mission.ExitReason reason)
    {
        // The reward is computed again only to add it to the current rp, sc and hc balances in the
        // summary row.
        MissionReward r = new MissionReward(reason, mission, Scene.Mission.difficulty);
        OrderedDictionary o = new OrderedDictionary()
        {
            {"time", time},
            {"mission", mission.id},
            {"result", reason},
            {"map", Application.loadedLevelName},
            {"timeSpent", Scene.Mission.spentTime},
            {"enemies", enemies.Count()},            
            {"damageDealt", Scene.Hive.dealtDamage},
            {"damageDealtCover", Scene.Hive.dealtDamageCover},
            {"damageReceived", Scene.Hive.realDamage},
            {"damageReceivedCover", Scene.Hive.realDamageCover},            
            {"weapon", Singleton.playerInfo.weapons.GetEquippedWeapon()},
            {"weaponUpgrades", Singleton.playerInfo.weapons.GetEquippedWeaponData().upgradeSumNode.summedNodes},
            {"suitUpgrade", Singleton.playerInfo.upgrades.GetSuitUpgradesLevel()},
            {"drones", Util.Peek(Singleton.statistics.missionStatistics.numConsumablesUsed, "drone", 0)},
            {"medkits", Util.Peek(Singleton.statistics.missionStatistics.numConsumablesUsed, "medkit", 0)},
            {"rp", Singleton.playerInfo.stats.rp + r.rp},
            {"sc", Singleton.playerInfo.stats.softCurrency + r.sc},
            {"hc", Singleton.playerInfo.stats.hardCurrency + r.hc}
        };
        
        // The summary row goes to "combined" with forceHeader true, because it opens that file's
        // output for this mission.
        AddToLog("mission", false, o);
        // all combined in one file
        AddToLog("combined", true, o);

        foreach(OrderedDictionary e in enemies)
        {
            AddToLog("battle", false, e);
            // Reference equality makes only the first enemy row force a header in "combined",
            // since its keys differ from the summary row's; an empty list skips the loop.
            AddToLog("combined", e == enemies.First(), e);
        }
    }
    
    void AddToLog(string filename, bool forceHeader, OrderedDictionary values)
    {
    }
}
