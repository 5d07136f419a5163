using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// A timed event. Its missions are the event class missions; the player is rewarded once after the
/// event ends, and the reward is real only if the last event mission was completed.
/// </summary>
public class EventData : BaseData {
	public DateTime startDateUtc = DateTime.MinValue;
	public DateTime finishDateUtc = DateTime.MinValue;
	public string logoImage;
	public int rewardValue;
	public string rewardCurrency;

	public bool IsUpcoming() {
		return Util.UnReliableUtcNow < startDateUtc;
	}

	public bool IsRunning() {
		DateTime now = Util.UnReliableUtcNow;
		return now >= startDateUtc && now < finishDateUtc;
	}

	public bool IsFinished() {
		return Util.UnReliableUtcNow >= finishDateUtc;
	}

	public TimeSpan timeLeft { get { return finishDateUtc - Util.UnReliableUtcNow; } }

	public TimeSpan timeTillStart { get { return startDateUtc - Util.UnReliableUtcNow; } }

	public Texture logoImageTexture {
		get { return Util.LoadFromResourcesOrBundles<Texture>("Assets/UI/Events/Textures/Bundles", logoImage); }
	}

	bool rewarded { get { return Singleton.playerInfo.missions.lastEventRewarded == id; } }

	/// <summary>
	/// True once the event is over, if the player completed any of its missions and has not been
	/// rewarded for it yet.
	/// </summary>
	public bool shouldBeRewarded {
		get { return IsFinished() && !rewarded && Singleton.playerInfo.missions.CompletedAll().Any(m => m.IsEvent()); }
	}

	public bool isRewardReal {
		get {
			MissionData last = null;
			foreach (MissionData m in Singleton.data.missions.Values) {
				if (m.IsEvent()) last = m;
			}
			return !rewarded && last != null && Singleton.playerInfo.missions.IsMissionCompleted(last.id);
		}
	}

	/// <summary>
	/// Marks the event as rewarded and pays the reward if it was earned.
	/// </summary>
	public void Reward() {
		bool real = isRewardReal;
		Singleton.playerInfo.missions.lastEventRewarded = id;
		if (real) {
			Singleton.playerInfo.stats.EarnMoney(rewardCurrency, rewardValue, "Event", id, "CREDIT_IN_GAME_AWARD");
			Singleton.playerInfo.Save();
		}
	}
}
