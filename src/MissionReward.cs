/*
 * Works out what a mission pays and later hands it to the player. The mission constructor fixes
 * xp, soft (sc), hard (hc) and rp currency and an optional item from the exit reason, mission data
 * and difficulty. The money-and-item constructor sets one currency and an item. GiveRewards then
 * adds these to the player's stats, gives the item, records the score if a score component is
 * present and saves. Setters are protected, so values change only in constructors or subclasses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class MissionReward
{
    public Mission.ExitReason reason { get; protected set; }
    public MissionData mission { get; protected set; }
    public Mission.Difficulty difficulty { get; protected set; }
    public int xp { get; protected set; }
    public int sc { get; protected set; }
    public int hc { get; protected set; }
    public int rp { get; protected set; }
    public CommonShopItem item { get; protected set; }
    public float score { get; protected set; }
    public IEnumerable<MissionScore.Record> scores { get; protected set; }
    
    /// <summary>
    /// Set by GiveRewards so a second call returns without paying again.
    /// </summary>
    bool _rewardsGiven;
    
    public MissionReward(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        this.reason = reason;
        this.mission = mission;
        this.difficulty = difficulty;

        // On success each reward starts from the first entry of its list.
        if(Mission.IsSuccess(reason))
        {
            xp = mission.rewardXp_[0];
            sc = mission.rewardSc_[0];
            hc = mission.rewardHc_[0];
            rp = mission.rewardRp_[0];
            
            if(mission.IsTraining())
            {
                // For training missions a list with exactly three entries is indexed by the
                // difficulty value, e.g. rewardSc_ [10, 20, 30] at difficulty 2 gives 30; a list
                // of any other length falls back to its first entry.
                var i = (int) difficulty;
                Func<List<int>, int> f = (l) => l.Count == 3 ? l[i] : l[0];
                xp = f(mission.rewardXp_);
                sc = f(mission.rewardSc_);
                hc = f(mission.rewardHc_);
                rp = f(mission.rewardRp_);
            }
            
            if(mission.IsDaily())
            {
                // The daily boost is added here and cleared by GiveRewards after a successful
                // daily mission.
                rp += Singleton.playerInfo.missions.boostedRp;
            }
            
            // An item the player already owns is replaced by rewardItem2; if that is owned too, no
            // item is given.
            if(!string.IsNullOrEmpty(mission.rewardItem))
            {
                item = Singleton.shopData.GetShopItem(mission.rewardItem) as CommonShopItem;
                if(item.IsBought())
                {
                    item = null;
                    if(!string.IsNullOrEmpty(mission.rewardItem2))
                    {
                        item = Singleton.shopData.GetShopItem(mission.rewardItem2) as CommonShopItem;
                        if(item.IsBought()) item = null;
                    }
                }            
            }
        }
        else if(Mission.IsFailure(reason))
        {
            // On failure the only reward is soft currency: a third of the smallest first soft
            // reward among training missions of the same tier, rounded up, e.g. 100 gives 33.33
            // and then 34; with no such missions it is 0. Reasons that are neither success nor
            // failure leave every value at 0.
            List<MissionData> tm = Singleton.data.MissionsOfClassTier("training", mission.tier).ToList();
            xp = 0;
            sc = tm.Any() ? Mathf.CeilToInt(tm.Select(m => m.rewardSc_[0]).Min() * 1 / 3f) : 0;
            hc = 0;
            rp = 0;
        }
     }
    
    public MissionReward(int money, string currency, CommonShopItem item)
    {
        this.item = item;
        
        // An unrecognised currency string leaves all amounts at 0, but the item is still given.
        if(currency == "hard") hc = money;
        else if(currency == "soft") sc = money;        
        else if(currency == "rp") rp = money;
        
        this.item = item;
    }
    
    public virtual void GiveRewards()
    {
        if(_rewardsGiven) return;      
        // The flag is set before any payout, so a repeated call cannot pay twice.
        _rewardsGiven = true;
        // A reward made from money and an item has no mission (and outside a mission no score).
        string source = mission == null ? string.Empty : mission.IsDaily() ? GameAnalytics.dailyMissionId : mission.id;
        // Only a successful daily mission uses up the boost, so a failed daily keeps it for the
        // next try.
        if(mission != null && mission.IsDaily() && Mission.IsSuccess(reason))
        {
            Singleton.playerInfo.missions.boostedPlace = 0;
            Singleton.playerInfo.missions.boostedRp = 0;
        }
        // The score is read at payout time, so it includes everything scored up to this call.
        if(Scene.Score)
        {
            score = Scene.Score.GetScore();
            scores = Scene.Score.GetScoreHistory();
        }
        StatsSave.Controller stats = Singleton.playerInfo.stats;
        stats.xp += xp;
        stats.EarnRP(rp, "Mission", source);
        stats.EarnMoney("soft", sc, "Mission", source, "CREDIT_IN_GAME_AWARD");
        stats.EarnMoney("hard", hc, "Mission", source, "CREDIT_IN_GAME_AWARD");
        if(item != null) item.Give(); 
        // Saving comes after every stat and the item are updated, so one save holds the whole
        // reward.
        Singleton.playerInfo.Save();
        SnapshotWrapper.Instance.CanSave = true;
    }
}
