/*
 * Keeps global play statistics, the first start time and when the daily leaderboard total was last
 * reset. AddTotalScore adds each score to a total that restarts at local midnight. It sends the
 * total to the leaderboard whenever it beats the best earlier total.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

public class StatisticsSave : BaseSave<StatisticsSave, StatisticsSave.Controller>
{
    public GlobalStatistics globalStatistics = new GlobalStatistics();
    public DateTime startGameTime = DateTime.MinValue;
    public DateTime lastDayGCLeaderboardsCalculated = DateTime.MinValue;

    public class Controller : BaseController
    {
        public DateTime startGameTime
        {
            get { return _save.startGameTime; }
        }

        public DateTime lastDayGCLeaderboardsCalculated
        {
            get { return _save.lastDayGCLeaderboardsCalculated; }
            set { _save.lastDayGCLeaderboardsCalculated = value; flush = true; }
        }

        public void AddTotalScore(int score)
        {
            // The first call seeds the reset time with the current time.
            if (lastDayGCLeaderboardsCalculated == DateTime.MinValue)
                lastDayGCLeaderboardsCalculated = ServerTime.GetCurrentLocalTime();

            var dt = ServerTime.GetCurrentLocalTime();
            // Without a current time the score is not added.
            if (dt == DateTime.MinValue)
            {
                return;
            }
            // Midnight of the current day. Example: 14:30:15.250 gives 00:00 the same date; an
            // earlier reset time means a new day, so the total restarts at 0.
            var refreshDay = dt.Subtract(new TimeSpan(0, dt.Hour, dt.Minute, dt.Second, dt.Millisecond));
            if (lastDayGCLeaderboardsCalculated < refreshDay)
            {
                lastDayGCLeaderboardsCalculated = dt;
                globalStatistics.accumulatedTotalScore = 0;
            }

            globalStatistics.accumulatedTotalScore += score;

            // If reached best score, send score to leaderboards
            if (globalStatistics.accumulatedTotalScore > globalStatistics.previousMaximumTotalScore)
            {
                SendNewScores();
            }

            flush = true;
        }

        private void SendNewScores()
        {
            globalStatistics.previousMaximumTotalScore = globalStatistics.accumulatedTotalScore;
            Singleton.gameCenter.SendLeaderboardScore(globalStatistics.accumulatedTotalScore);
        }

        public void SaveStartGameTime()
        {
            // Only the first call records a time, taken from the device clock.
            if (startGameTime == DateTime.MinValue)
            {
                _save.startGameTime = DateTime.Now;
                flush = true;
            }
        }

        public GlobalStatistics globalStatistics { get { return _save.globalStatistics; } }

        /// <summary>
        /// Merges one mission's statistics into the global ones and marks the save for writing.
        /// </summary>
        public void Merge(MissionStatistics missionStatistics)
        {
            _save.globalStatistics.Merge(missionStatistics);
            flush = true;
        }
    }
}
