using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Placement rules for a rewarded video offer; TryShow checks them in order and only counts a
/// trigger after every filter has passed.
/// </summary>
public class CVAPlacementData : BaseData {
	public enum Trigger {
		Unknown,		// Never use this!!!
		MissionStart,	// Mission launched
		MissionFailed,	// Mission ended and failed
		MissionCompleted,	// Mission ended and succeeded
		MissionQuit,	// Mission ended and player chose Quit
		EnergyNeeded,	// Player needs energy to start mission
	}

	public int showEveryNTriggers = 1;			// Show ad after N triggers are fired. Must be greater than 0. (1 = always)
	public string triggers;		// List of CVAPlacement.Trigger
	public DateTime startDateUtc = DateTime.MinValue;		// Date before which the ad can't be shown
	public DateTime finishDateUtc = DateTime.MaxValue;	// Date after which the ad can't be shown
	public bool showForPayers = true;			// GA PaymentGroup != NonPayers
	public bool showForNonPayers = true;		// GA PaymentGroup == NonPayers
	public int maxShows = -1;					// Max. number of times this ad can be shown. -1 = forever.
	public TimeSpan repeatInterval = TimeSpan.Zero;	// Min. amount of time allowed between two ads. 0 = no limit
	public string rewardItem;			// Reward
	public int rewardEnergy;			// Reward
	public string mission;		// Mission id or missionClass. null or "" for any mission

	public List<Trigger> _triggers;	// Processed

	public override void Process() {
		// Names are matched ignoring case; an unknown name makes Enum.Parse throw, so a bad entry
		// fails at load time.
		_triggers = Util.HumanListToList(triggers).Select(t => (Trigger)Enum.Parse(typeof(Trigger), t, true)).ToList();
	}

	public static void CheckAll(IEnumerable<CVAPlacementData> data) {
		// Check rewards
		var rewards = data.Where(c => !string.IsNullOrEmpty(c.rewardItem) && Singleton.shopData.GetShopItem(c.rewardItem) == null);
		foreach(var c in rewards) UnityEngine.Debug.LogError("CVAPlacementData " + c.id + ": unknown reward item " + c.rewardItem);
	}

	public bool TryShow(Trigger trigger, MissionData missionData = null) {
		// Was this trigger registered in this placement?
		if(!_triggers.Contains(trigger)) {
			return false;
		}

		// Is server time available?
		if(!Util.IsServerTimeAvailable()) {
			return false;
		}

		// Not if the tutorial is running
		if(Tutorial.IsRunning()) {
			return false;
		}

		// Check dates
		DateTime now = Util.UnReliableUtcNow;
		// Both ends are inclusive, so the offer can still show at exactly startDateUtc or
		// finishDateUtc.
		if(startDateUtc > now || finishDateUtc < now) {
			return false;
		}

		// Check payers & non payers
		GameAnalytics.PaymentGroup paymentGroup = GameAnalytics.paymentGroup;
		// With showForPayers off, every group but NonPayers (the Unknown one too) is refused here.
		if((!showForPayers && paymentGroup != GameAnalytics.PaymentGroup.NonPayers) ||
		   (!showForNonPayers && paymentGroup == GameAnalytics.PaymentGroup.NonPayers)) {
			return false;
		}

		// Check triggers
		StatsSave.Controller controller = Singleton.playerInfo.stats;
		StatsSave.CVAPlacementInfo cva = controller.GetCVAInfo(this.id);

		// Check max number of shows
		if(maxShows >= 0 && cva.shown >= maxShows) {
			return false;
		}

		// Check interval
		if(now.Ticks - cva.lastTime < this.repeatInterval.Ticks) {
			return false;
		}

		// If there is a specific mission selected, check if the id/class match
		if(!string.IsNullOrEmpty(this.mission)) {
			// The mission filter accepts a match on either the id or the missionClass.
			if(missionData == null || (missionData.id != this.mission && missionData.missionClass != this.mission)) {
				return false;
			}
		}

		// Register the trigger
		controller.RegisterCVATriggered(id);
		// Read again: a placement never triggered before was read above as a detached zeroed copy.
		cva = controller.GetCVAInfo(this.id);

		// Should I show the ad? Shuffle the shows all over the session
		if(cva.triggered % showEveryNTriggers == 0) {
			// Show ad
			if(Singleton.game.isGameScene) {
				// The game scene is paused first so play stops behind the popup.
				Singleton.nui.ShowPausePopup();
			}

			// Custom popup
			WatchVideoPopup popup = WatchVideoPopup.Open();
			popup.Init(this, trigger, false);	// Non deferred

			// Register the show
			controller.RegisterCVAShown(this.id);

			// Done, showing ad!
			return true;
		}

		// Not showing the ad
		return false;
	}
}
