/*
 * Keeps the player's mission progress in the save and answers questions about it: which missions
 * are completed, which training and daily missions are offered now, the progress of story mastery
 * conditions, and a few placement and reward fields. MissionsSave holds the serialized lists. Its
 * nested Controller reads and writes them through _save and sets flush after changes. It also
 * keeps a lazily built set of completed MissionData and a cached story count. Complete appends a
 * record, updates both caches and calls Refresh when the story tier advances. Refresh drops ids
 * missing from the data, prunes the pool and refills it by tier, and adds a daily mission once the
 * daily cooldown allows.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

[XmlType("missions")]
public class MissionsSave : BaseSave<MissionsSave, MissionsSave.Controller>
{
    /// <summary>
    /// Completions are appended in the order they happen, so the newest is last; the daily helpers
    /// walk this list backwards to find recent daily missions first.
    /// </summary>
    public List<Completion> missionsCompleted = new List<Completion>();
    /// <summary>
    /// Ids currently offered from the training and daily pools; Complete removes a played one and
    /// Refresh refills it.
    /// </summary>
    public HashSet<string> missionsPooled = new HashSet<string>();
    public int boostedPlace;
    public int boostedRp;

    // Dictionary key is story mission's id, value is progress of mastery conditions
    public XmlDictionary<string, List<string>> storyMastery = new XmlDictionary<string, List<string>>();
    public string lastMissionPlayhavenPlacement = string.Empty;
    public string lastEventRewarded = string.Empty;

    [System.Serializable]
    public class Completion
    {
        public string id;
        public System.DateTime date;
        /// <summary>
        /// Looked up through Data on every access, so it follows the current mission data for this
        /// id.
        /// </summary>
        public MissionData data { get { return Data.Mission(id); } }
    }

    public class Controller : BaseController
    {
        /// <summary>
        /// Hours that count as one day: used both as the cooldown before new dailies and as the
        /// span in which dailies count as played together.
        /// </summary>
        public const float dailiesDay = 23.0f;
        public const int dailiesPerDay = 3;
        /// <summary>
        /// Zero hours: when the player has not finished a full day's set, no wait is needed before
        /// a new daily is pooled.
        /// </summary>
        public const float dailiesDelay = 0.0f;

        HashSet<MissionData> missionsCompletedInternal;
        /// <summary>
        /// Built from the save on first use and kept until CheckPersistence clears it; as a set of
        /// MissionData, repeated completions of one mission count once.
        /// </summary>
        HashSet<MissionData> missionsCompletedCache { get { return missionsCompletedInternal ?? (missionsCompletedInternal = Util.ToHashSet(_save.missionsCompleted.Select(c => Data.Mission(c.id)))); } }
        int _completedStoryMissions = -1;
        /// <summary>
        /// -1 means not counted yet; the first read counts completed story missions from the cache
        /// and keeps the result.
        /// </summary>
        public int completedStoryMissions { get { return _completedStoryMissions == -1 ? (_completedStoryMissions = CompletedOf("story").Count()) : _completedStoryMissions; } private set { _completedStoryMissions = value; } }

        public HashSet<MissionData> CompletedOf(string missionClass)
        {
            return Util.ToHashSet(missionsCompletedCache.Where(mission => mission.missionClass == missionClass));
        }
        public HashSet<MissionData> CompletedAll()
        {
            // Returns the cache itself, not a copy, so a caller that changes it changes the cache.
            return missionsCompletedCache;
        }

        public string lastMission
        {
            get
            {
                var last = missionsCompletedCache.LastOrDefault();
                return last != null ? last.id : string.Empty;
            }
        }

        /// <summary>
        /// Fills times with up to dailiesPerDay daily completion times in UTC, newest first, and
        /// returns how many were found; times needs room for 3 entries. Example: list [daily 09:00,
        /// story, daily 10:00] gives times[0]=10:00, times[1]=09:00 and returns 2.
        /// </summary>
        public int DailyPlayTimes(ref System.DateTime[] times)
        {
            int playTimeTotal = 0;
            for (int i = _save.missionsCompleted.Count - 1; i >= 0; --i)
            {
                var completion = _save.missionsCompleted[i];
                if (!completion.data.IsDaily())
                {
                    continue;
                }

                times[playTimeTotal++] = completion.date.Kind == System.DateTimeKind.Utc ? completion.date : completion.date.ToUniversalTime();
                if (playTimeTotal >= dailiesPerDay)
                {
                    break;
                }
            }

            return playTimeTotal;
        }

        /// <summary>
        /// Counts the newest daily plus older dailies finished less than 23 hours before it, capped
        /// at 3. It starts at 1, so it also returns 1 when no daily exists. Example: newest at
        /// 20:00 and one at 10:00 the same day gives 2; one at 20:00 the day before is 24 hours
        /// older and is not counted.
        /// </summary>
        public int SameDayDailiesCompleted()
        {
            int playTimeTotal = 1;
            System.DateTime lastTime = System.DateTime.MinValue;
            for (int i = _save.missionsCompleted.Count - 1; i >= 0; --i)
            {
                var completion = _save.missionsCompleted[i];
                if (!completion.data.IsDaily())
                {
                    continue;
                }

                if (lastTime == System.DateTime.MinValue)
                {
                    lastTime = completion.date;
                }
                else if ((lastTime - completion.date).TotalHours < dailiesDay)
                {
                    playTimeTotal++;
                }

                if (playTimeTotal >= dailiesPerDay)
                {
                    break;
                }
            }

            return playTimeTotal;
        }

        /// <summary>
        /// Returns the UTC time of the daily completion that has skip newer dailies before it, so 0
        /// is the newest; DateTime.MinValue if there are not that many.
        /// </summary>
        public System.DateTime DailyPlayTime(int skip)
        {
            Completion dailyPlayTime = null;
            for (int i = _save.missionsCompleted.Count - 1; i >= 0; --i)
            {
                var completion = _save.missionsCompleted[i];
                if (!completion.data.IsDaily())
                {
                    continue;
                }

                // The decrement runs before the test, so skip 0 becomes -1 and the first daily
                // found is taken.
                if (--skip >= 0)
                {
                    continue;
                }

                dailyPlayTime = _save.missionsCompleted[i];
                break;
            }

            if (dailyPlayTime == null)
            {
                return System.DateTime.MinValue;
            }

            return dailyPlayTime.date.Kind == System.DateTimeKind.Utc ? dailyPlayTime.date : dailyPlayTime.date.ToUniversalTime();
        }

        // Return the last completed mission from specific class
        public MissionData LastOf(string missionClass)
        {
            // Intersect keeps the order of the data's class list, so "last" follows data order,
            // not completion time.
            var last = Singleton.data.MissionsOfClass(missionClass).Intersect(CompletedOf(missionClass)).LastOrDefault();
            return last;
        }

        // Return the next not completed mission from specific class
        public MissionData NextOf(string missionClass)
        {
            return NextOf(missionClass, -1);
        }

        // Return the next not completed mission from specific class and tier
        public MissionData NextOf(string missionClass, int tier)
        {
            var completed = CompletedOf(missionClass);

            // Missions are taken in data order, so the first one not completed is next; null once
            // the class and tier are all done.
            foreach (var mission in Singleton.data.MissionsOfClassTier(missionClass, tier))
            {
                if (!completed.Contains(mission))
                {
                    return mission;
                }
            }

            return null;
        }

        public MissionData nextStory { get { return NextOf("story"); } }

        /// <summary>
        /// Tier of the next story mission; once every story mission is done this is tierMax.
        /// </summary>
        public int storyTier { get { var story = nextStory; return story != null ? story.tier : Singleton.data.tierMax; } }

        /// <summary>
        /// Story missions are playable only as the next one in the story. Escalation, onslaught,
        /// hostage and survival missions must be within the story tier and first in their own tier.
        /// Event missions need a running event. Training and daily missions must be pooled, and
        /// dailies also need server time. Special missions are never playable here, and any other
        /// class always is.
        /// </summary>
        public bool IsPlayable(MissionData mission)
        {
            if (mission.IsStory())
            {
                if (mission.tier > storyTier)
                {
                    return false;
                }

                var next = NextOf(mission.missionClass);
                return next != null && mission.id == next.id;
            }
            
            if (mission.IsEscalation() || mission.IsOnslaught() || mission.IsHostage() || mission.IsSurvival())
            {
                if (mission.tier > storyTier)
                {
                    return false;
                }

                var next = NextOf(mission.missionClass, mission.tier);
                return next != null && mission.id == next.id;
            }
            
            if (mission.IsEvent())
            {
                if (!Singleton.data.missionEvent.IsRunning())
                {
                    return false;
                }

                var next = NextOf(mission.missionClass, mission.tier);
                return next != null && mission.id == next.id;
            }

            if (mission.IsTraining() || mission.IsDaily())
            {
                return _save.missionsPooled.Contains(mission.id) && (!mission.IsDaily() || Util.IsServerTimeAvailable());

            }

            if (mission.IsSpecial())
            {
                return false;
            }

            return true;
        }

        // Calculates the set of mission classes which are not available due to
        // conditions. If there are no missions in class or if in daily/training class,
        // all missions were completed.
        public HashSet<string> Grayed(int tier)
        {
            // Daily and training are joined in so they are always tested, but they are grayed only
            // at the current story tier; other classes are tested only if some mission of theirs
            // at this tier was completed.
            var lastTiered = new string[] {"daily", "training"};

            return Util.ToHashSet(
                CompletedAll()
                    .Where(m => m.tier == tier)
                    .Select(m => m.missionClass)
                    .Union(lastTiered)
                    .Distinct()
                    .Where(c => (lastTiered.Contains(c) ? tier == storyTier : true) && !Singleton.data.MissionsOfClassTier(c, tier)
                        .Any(m => m.IsPlayable() || m.IsSpecial()))
            );
        }

        // Mark the mission as completed
        public void Complete(MissionData mission)
        {
            // Read before the completion is added, so a change of tier can be detected afterwards.
            var oldStoryTier = storyTier;

            // Time source in order of preference: reliable server time, else the start time of the
            // last mission if it was set, else the device clock.
            var completionTime = Util.IsServerTimeAvailable() ? Util.ReliableUtcNow : System.DateTime.MinValue;
            if (completionTime == System.DateTime.MinValue)
            {
                completionTime = Singleton.game.lastMissionStartTime != System.DateTime.MinValue ? Singleton.game.lastMissionStartTime : Util.UnReliableUtcNow;
            }
            
            _save.missionsCompleted.Add(new Completion() { id = mission.id, date = completionTime });
            flush = true;

            // Keeps the lazy cache and the story count in step without rebuilding them from the
            // save; a count not made yet is made from the cache, which already holds the mission.
            missionsCompletedCache.Add(mission);
            if (mission.missionClass == "story" && _completedStoryMissions != -1)
            {
                completedStoryMissions++;
            }

            // A new story tier needs a new pool, since Refresh keeps only missions of the current
            // tier.
            if (storyTier != oldStoryTier)
            {
                Refresh();
            }

            // Played training and daily missions leave the pool so that Refresh can pool new ones.
            if (mission.IsTraining() || mission.IsDaily())
            {
                _save.missionsPooled.Remove(mission.id);

                if (mission.IsDaily())
                {
                    int current, total;
                    // ProgressOf counts dailies from the last 23 hours, including this one; when
                    // that reaches 3 the day's set is done and the statistic is raised.
                    Singleton.playerInfo.missions.ProgressOf("daily", mission.tier, out current, out total);
                    if (current == total)
                    {
                        Singleton.statistics.globalStatistics.dailyMissionWeapon++;
						HomeScreen.isOneTimeOfferShowed = false;
                    }
                }

                flush = true;
            }
        }

        // Mission was completed by player
        public bool IsMissionCompleted(string missionId)
        {
            return missionsCompletedCache.Contains(Data.Mission(missionId));
        }

        public float GetStoryProgress()
        {
            // Fraction of all story missions completed, from the cached count.
            return (float)completedStoryMissions / Singleton.data.storyMissionsCount;
        }

        // Populate the pool
        // Removes bad missions (no longer in the data)
        public void Refresh()
        {
            // Ids no longer in the mission data are collected from both the completion list and
            // the pool.
            var badMissions = Util.ToHashSet(Enumerable.Concat(
                _save.missionsCompleted.Select(c => c.id),
                _save.missionsPooled
            ).Where(id => !Singleton.data.missions.ContainsKey(id)));
            
            if (badMissions.Any())
            {
                _save.missionsCompleted = _save.missionsCompleted
                    .Where(c => !badMissions.Contains(c.id)).ToList();
                _save.missionsPooled = Util.ToHashSet(_save.missionsPooled.Except(badMissions));
                flush = true;
            }

            // Pooled missions from any other tier than the current story tier are dropped, so that
            // new ones for this tier can be added; training missions of the tiers below it stay.
            var pooled = Util.ToHashSet(_save.missionsPooled.Where(id => (Data.Mission(id).IsTraining() ? Data.Mission(id).tier > storyTier : Data.Mission(id).tier != storyTier)));
            if (pooled.Any())
            {
                _save.missionsPooled = Util.ToHashSet(_save.missionsPooled.Except(pooled));
                flush = true;
            }

            // Every tier from tierMin up to the story tier gets at least one training mission,
            // picked at random from that tier.
            for (int i = Singleton.data.tierMin; i <= storyTier; i++)
            {
                while (
                    _save.missionsPooled.Count(id => (Data.Mission(id).IsTraining() && Data.Mission(id).tier == i)) < 1
                )
                {
                    _save.missionsPooled.Add(Util.RandomFrom(Singleton.data.MissionsOfClass("training").Where(m => m.tier == i)).id);
                    flush = true;
                }
            }

            // If server time available, calculate daily quests
            if (Util.IsServerTimeAvailable())
            {
                const int PlayTimeCount = dailiesPerDay;

                var playTime =  new System.DateTime[PlayTimeCount];
                int playTimeTotal = DailyPlayTimes(ref playTime);
                var now = Util.ReliableUtcNow;

                bool refresh = false;

                // If enough daily missions were complted in a day, check if 23 hours have passed since player completed the 3nd mission
                // If that is not a case, check if a day has been passed since last completion
                // This prevents player to play 3 daily missions and then close the game and immediately log in again
                int sameDayDailies = SameDayDailiesCompleted();
                // Example: dailies at 10:00, 14:00 and 18:00 give 3 and 3, so a new daily comes
                // only at 17:00 the next day, 23 hours after the newest. With fewer dailies, the
                // zero delay allows one at once. With no dailies, playTime[0] keeps its default
                // MinValue, and the difference is huge.
                if (playTimeTotal == PlayTimeCount && playTimeTotal == sameDayDailies)
                {
                    refresh = (now - playTime[0]).TotalHours >= dailiesDay;
                }
                else
                {
                    refresh = (now - playTime[0]).TotalHours >= dailiesDelay;
                }

                if (refresh)
                {
                    // Adds a daily only when none is pooled, picked at random from the current
                    // story tier.
                    while (
                        _save.missionsPooled.Count(id => Data.Mission(id).IsDaily()) < 1
                    )
                    {
                        _save.missionsPooled.Add(Util.RandomFrom(Singleton.data.MissionsOfClass("daily").Where(m => m.tier == storyTier)).id);
                        flush = true;
                    }
                }
            }

        }

        // Returns player-right value of daily mission completion timer
        public float DailyTimer()
        {
            if (!Util.IsServerTimeAvailable())
            {
                return -1.0f;
            }

            // If the mission is still in pool, hide a timer
            if (_save.missionsPooled.Any(id => Data.Mission(id).IsDaily()))
            {
                return -1.0f;
            }

            // If a player didn't play PlayTimeCount daily missions today, hide a timer
            if (SameDayDailiesCompleted() != dailiesPerDay)
            {
                return -1.0f;
            }

            // Smaller value means closer to refresh time
            var playTime = DailyPlayTime(0);
            var now = Util.ReliableUtcNow;

            var period = now - playTime;
            if (period.TotalHours < dailiesDay)
            {
                return dailiesDay * 3600.0f - (float)period.TotalSeconds;
            }
            
            return 0;
        }

        // Calculate total progress of the class of missions based based on completion
        // Tier parameter is for the case when we have story/escalation/onsluaght/event missions with different tiers
        public float ProgressOf(string missionClass, int tier, out int current, out int total)
        {
            current = total = 0;
            if (missionClass == "training")
            {
                return -1.0f;
            }
            else if (missionClass == "daily")
            {
                if (Util.IsServerTimeAvailable())
                {
                    var now = Util.ReliableUtcNow;
                    for (int i = 0, playTimeSize = _save.missionsCompleted.Count; i < playTimeSize; ++i)
                    {
                        var completion = _save.missionsCompleted[i];
                        if (!completion.data.IsDaily())
                        {
                            continue;
                        }

                        if ((now - completion.date).TotalHours < dailiesDay)
                        {
                            ++current;
                        }
                    }
                }
                else
                {
                    current = 0;
                }

                total = dailiesPerDay;
            }
            else
            {
                var missions = Singleton.data.missions.Values.Where(m => (m.missionClass == missionClass) && (m.tier == tier || m.tier == 0)).ToList();
                if (missions.Count() == 0)
                {
                    return -1.0f;
                }
                current = missions.Intersect(CompletedOf(missionClass)).Count();
                total = missions.Count();
            }

            return (float)current / total;
        }

        /// <summary>
        /// Clears both caches so the next read rebuilds them from the current save; PlayerInfo
        /// calls this after loading.
        /// </summary>
        public void CheckPersistence()
        {
            missionsCompletedInternal = null;
            _completedStoryMissions = -1;
        }

        public string lastMissionPlayhavenPlacement
        {
            get { return _save.lastMissionPlayhavenPlacement; }
            // Each setter below sets flush so the change is written on a later save.
            set { _save.lastMissionPlayhavenPlacement = value; flush = true; }
        }

        public string lastEventRewarded
        {
            get { return _save.lastEventRewarded; }
            set { _save.lastEventRewarded = value; flush = true; }
        }

        public int boostedPlace
        {
            get { return _save.boostedPlace; }
            set { _save.boostedPlace = value; flush = true; }
        }

        public int boostedRp
        {
            get { return _save.boostedRp; }
            set { _save.boostedRp = value; flush = true; }
        }

        /// <summary>
        /// A mission with an empty mastery string counts every condition as fulfilled; otherwise
        /// the condition must have been recorded for its id.
        /// </summary>
        public bool IsMasteryConditionFulfilled(MissionData mission, string condition)
        {
            if (mission.mastery == string.Empty)
            {
                return true;
            }

            List<string> progress = null;
            if (_save.storyMastery.TryGetValue(mission.id, out progress))
            {
                return progress.Contains(condition);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Records the condition once per mission; a repeated call leaves the list unchanged.
        /// </summary>
        public void FulfillMasteryCondition(MissionData mission, string condition)
        {
            List<string> progress = null;
            if (_save.storyMastery.TryGetValue(mission.id, out progress))
            {
                if (!progress.Contains(condition))
                {
                    progress.Add(condition);
                }
            }
            else
            {
                _save.storyMastery[mission.id] = new List<string>() {condition};
            }
        }

        /// <summary>
        /// Total of recorded conditions over all missions, one point each.
        /// </summary>
        public int GetTotalMasteryPoints()
        {
            int result = 0;
            foreach (var e in _save.storyMastery)
            {
                result += e.Value.Count;
            }
            return result;
        }
    }
}
