/*
 * Turns mission events into scored records. Kills, hostage rescues, destroyed enemy covers and the
 * player's health at mission end each produce a Record through the Score overloads. Each new
 * record is stored once in history, which GetScore sums and GetScoreHistory exposes. A record's
 * time can change the mission's time limit. While the display timer runs, records wait in a queue
 * that Update drains one per frame once the timer stops.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using UnityEngine;

using Zenmetor.Localization;

public class MissionScore : MonoBehaviour
{
    /// <summary>
    /// Flat points for one-off events.
    /// </summary>
    const float rescuedHostage = 150;
    const float destroyedCover = 50;
    const float captureInformant = 300;
    const float loseInformant = 0;    
    
    /// <summary>
    /// Multipliers applied to the killed enemy's own data.score.
    /// </summary>
    const float scannedKillMult = 0.25f;
    const float pointShootingKillMult = 2;    

    /// <summary>
    /// Points given at mission end for the share of health left.
    /// </summary>
    const float muchHealth = 400;
    const float someHealth = 200;

    /// <summary>
    /// A kill of an enemy that lived less than this many seconds earns the fast shot bonus.
    /// </summary>
    const float fastKillTime = 8;
    const float fastKillMult = 1;
    const float slowKillMult = -0.5f;
    
    /// <summary>
    /// Extras for capturing an informant; informantTime is seconds added to the time limit.
    /// </summary>
    const float informantXp = 20;
    const float informantSc = 50;
    const float informantTime = 5;

    const float enemyXp = 0;
    const float enemySc = 0;
    const float enemyTime = 0;
    
    /// <summary>
    /// Holds records that arrived while the timer was running; history holds each record once,
    /// whether or not it was queued.
    /// </summary>
    Queue<Record> queue = new Queue<Record>();
    CountdownTimer timer = new CountdownTimer();
    List<Record> history = new List<Record>();
    public int coversDestoyed;

    /// <summary>
    /// The two-argument Score overload leaves xp, sc and time at 0, so only informant captures
    /// carry them.
    /// </summary>
    public class Record
    {
        public string message;
        public float score;
        public float xp;
        public float sc;
        public float time;
    }

    void Awake()
    {
        Subscribe(true);
    }

    void Update()
    {
        // fromQueue true keeps a replayed record from being added to history twice or having its
        // time negated again.
        if(queue.Any() && !timer.IsRunning())
        {
            Score(queue.Dequeue(), true);
        }
    }
    
    void OnDestroy()
    {
        if(Singleton.Exists())
        {
            Subscribe(false);
        }
    }
    
    void Subscribe(bool subscribe)
    {
        if(subscribe)
        {
            Singleton.events.onKill += OnKill;
            Singleton.events.onMissionStarted += OnMissionStarted;
            Singleton.events.onMissionFinished += OnMissionFinished;
        }
        else
        {
            Singleton.events.onKill -= OnKill;
            Singleton.events.onMissionStarted -= OnMissionStarted;
            Singleton.events.onMissionFinished -= OnMissionFinished;
        }
    }
    
    void OnMissionStarted(MissionData mission)
    {
    }
    
    void OnMissionFinished(Mission.ExitReason reason, MissionData mission, Mission.Difficulty difficulty)
    {
        // The ratio is compared with 0.75 and 0.5, e.g. 0.8 earns 400 points, 0.6 earns 200, and
        // 0.5 or less earns nothing.
        float health = Scene.Player.health / Scene.Player.healthTotal;
        if(health > 0.75f) Score(Strings.GetString("robocop system damage: low"), muchHealth);
        else if(health > 0.5f) Score(Strings.GetString("robocop system damage: moderate"), someHealth);
    }
    
    void OnKill(Character killer, Character victim, DamageInfo info)
    {
        if(victim.IsEnemy())
        {
            var b = victim as Bot;
            if(b && b.IsInformant())
            {
                // A scanned informant is captured for its own score plus 300, with xp, sc and
                // time; an unscanned one gives a record worth 0 points.
                if(b.IsScanned())
                {
                    Score(Strings.GetString("informant captured"), victim.data.score + captureInformant,
                        informantXp, informantSc, informantTime); 
                }
                else
                {
                    Score(Strings.GetString("informant wasted"), 0);
                }
            }
            else
            {
                // Other enemies score their base value, plus a quarter if scanned, plus the same
                // again if they died fast, e.g. score 100, scanned, killed after 5 s gives 100 +
                // 25 + 100 = 225.
                Score(Strings.GetString("enemy neutralized"), victim.data.score);
                if(b && b.IsScanned()) Score(Strings.GetString("scanned"), scannedKillMult * victim.data.score, 0, 0, 0);
                if(victim.TimeLived() < fastKillTime) Score(Strings.GetString("fast shot"), fastKillMult * victim.data.score);
            }
            // Point shooting doubles the enemy's score as a separate record, for informants as
            // well.
            if(Scene.Player.isPointShooting) Score(Strings.GetString("point shooting"), pointShootingKillMult *  victim.data.score);
        }
    }
    
    public void OnHostageWasRescued(Hostage hostage)
    {
        Score(Strings.GetString("hostage rescued"), rescuedHostage);
    }
    
    public void OnDestructibleWasDestroyed(Cover cover)
    {
        // Only enemy covers score and are counted.
        if(cover is EnemyCover)
        {
            Score(Strings.GetString("cover destroyed"), destroyedCover);
            coversDestoyed++;
        }
    }

    void Score(string message, float score, float xp, float sc, float time)
    {
        Score(new Record() {message = message, score = score, xp = xp, sc = sc, time = time});
    }
    
    void Score(string message, float score)
    {
        Score(new Record() {message = message, score = score});
    }
    
    void Score(Record r)
    {
        Score(r, false);
    }
    
    void Score(Record r, bool fromQueue)
    {
        // Every record is added to history only on its first pass.
        if(!fromQueue) history.Add(r);        
        // Time counts only if the record has some and the mission has a limit; a limit of 0 means
        // no time change.
        bool showTime = r.time != 0 && Scene.Mission.timeLimit != 0;
        // In survival missions the sign flips, so an informant's 5 s lowers the limit by 5.
        if(!fromQueue && showTime && Scene.Mission.mission.IsSurvival()) r.time *= -1;

        if(showTime)
        {
            Scene.Mission.timeLimit += r.time;
        }
        
        if(timer.IsRunning())
        {
            // The record waits in the queue for Update while the timer is still running.
            queue.Enqueue(r);
        }
        else
        {
            bool showScores = false;
            if(showScores && Singleton.nui.hud && !Tutorial.IsRunning())
            {
                Singleton.nui.hud.ShowScore(string.Format("{0} {1:+#;-#;0}", r.message, Mathf.CeilToInt(r.score)) +
                    (showTime ? string.Format("\n{0:+#;-#;0} {1}", r.time, Strings.GetString("sec")) : string.Empty));
                timer.Run(1.2f);
            }
        }
    }

    public float GetScore()
    {
        // Sums every recorded score; an empty history gives 0.
        return history.Select(r => r.score).Sum();
    }

    public IEnumerable<Record> GetScoreHistory()
    {
        // Returns the list itself, so callers see records added later.
        return history;
    }
}
