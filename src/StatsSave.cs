/*
 * Keeps the player's persistent progress as serialized fields on StatsSave: currencies, XP and
 * level, energy, tutorial flags, mystery box spins and CVA placement counters. The nested
 * Controller reads and changes them through _save. Its setters set flush, and most raise a
 * Singleton.events callback with the old and new values. Hard currency is read from the wallet
 * helper. Soft currency is stored in the save and each change is mirrored to the wallet. RP is
 * stored only in the save. Update adds real time to the play and level timers on each call,
 * reports each playtime milestone once, and regenerates energy from server time.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

public class StatsSave : BaseSave<StatsSave, StatsSave.Controller>
{
	public class CVAPlacementInfo
	{
		public int shown = 0;
		public int triggered = 0;
		public long lastTime = 0;
	}
	
	public class Controller : BaseSave<StatsSave, Controller>.BaseController
	{
		/// <summary>
		/// Starts as an empty lambda so the xp setter can invoke it with no subscribers; it
		/// receives the old XP and the new clamped XP.
		/// </summary>
		public Action<int, int> onXPChanged = (a, b) => {};
		
		/// <summary>
		/// -1 means the level is not computed yet; level fills it lazily and the xp setter
		/// refreshes it on every change.
		/// </summary>
		int currLevel = -1;
		/// <summary>
		/// -1 marks the progress cache stale, because a real value from Mathf.Clamp01 is never
		/// negative.
		/// </summary>
		float _cachedLevelProgress = -1;
		bool _checkedServerTime = false;
		
		public Controller() : base() {}

		public void CheckPersistence()
		{
			// clean placement infos
			Data data = Singleton.data;
			// Keys are copied into a new list because removing from the dictionary while
			// enumerating it directly would throw; entries whose id is no longer in
			// data.cvaPlacements are dropped.
			foreach (string key in new List<string>(_save.cvaPlacementInfos.Keys))
			{
				if (!data.cvaPlacements.ContainsKey(key))
					_save.cvaPlacementInfos.Remove(key);
			}
		}

		public int hardCurrency
		{
			get { return GWalletHelper.GetBalance(); }
			private set 
			{
				int old = _save.hardCurrency;
				_save.hardCurrency = Mathf.Max(0, value);
				Singleton.events.onHardCurrencyChanged(old, _save.hardCurrency);
				flush = true;
			} 
		}

		public int softCurrency
		{
			get 
			{ 
				return _save.softCurrency;
			}
			private set 
			{ 
				int old = _save.softCurrency;
				// The result is floored at 0, so subtracting more than the balance leaves 0, and
				// the event receives the floored value.
				_save.softCurrency = Mathf.Max(0, value);
				Singleton.events.onSoftCurrencyChanged(old, _save.softCurrency);
				flush = true;
			} 
		}

		public int tutorialSCReward
		{
			get
			{
				return (int) _save.tutorialSCReward;
			}
			set
			{
				_save.tutorialSCReward = value;
				flush = true;
			}
		}

		public bool IsSideTutorialCompleted(Events.GameFeature gameFeature)
		{
			return _save.completedSideTutorials.FindIndex(x => x == gameFeature) != -1;
		}

		public void CompleteSideTutorial(Events.GameFeature gameFeature)
		{
			if (!IsSideTutorialCompleted(gameFeature)) {
				_save.completedSideTutorials.Add(gameFeature);
				flush = true;
			}
		}

		public void CompleteAllSideTutorials()
		{
			Array list = Enum.GetValues(typeof(Events.GameFeature));
			foreach (var value in list) {
				if (!IsSideTutorialCompleted((Events.GameFeature) value)) {
					CompleteSideTutorial((Events.GameFeature) value);
				}
			}
		}

		/// <summary>
		/// Returns the balance left after paying money: with 500 soft currency and a price of 200,
		/// the result is 300. Unknown currency strings return -1, so IsEnoughMoney reports false
		/// for them.
		/// </summary>
		public int MoneyDelta(string currency, int money)
		{
			switch (currency)
			{
				case "hard":
					return GWalletHelper.GetBalance() - money;
				case "soft":
					return softCurrency - money;
				case "rp":
					return rp - money;
				default:
					return -1;
			}
		}
		
		public bool IsEnoughMoney(string currency, int money)
		{
			return MoneyDelta(currency, money) >= 0;
		}
		
		/// <summary>
		/// Returns false and changes nothing when the balance would go negative or the currency is
		/// unknown. Wallet mirroring and analytics run only for positive amounts, so a zero or
		/// negative amount passes the check silently.
		/// </summary>
		public bool SpendMoney(string currency, int money, string itemName, string itemCategory, string type = "DEBIT_IN_APP_PURCHASE")
		{	
			switch (currency)
			{
				case "hard":
					if (GWalletHelper.GetBalance() - money >= 0) 
					{
						int hardOld = GWalletHelper.GetBalance();
						GWalletHelper.SubtractCurrency(money, type, (itemCategory + ": " + itemName));

						if (money > 0)
							GameAnalytics.LogHCSpent (money, itemName, itemCategory);

						// Raised by hand with the balances read before and after the wallet call,
						// because this path never goes through the hardCurrency setter.
						Singleton.events.onHardCurrencyChanged(hardOld, GWalletHelper.GetBalance());
						return true;
					}
					
					break;
				case "soft":
					if (softCurrency - money >= 0) 
					{
						softCurrency -= money;

						if (money > 0)
							GWalletHelper.SubtractSoftCurrency (money, "DEBIT_SC", (itemCategory + ": " + itemName));

						if (money > 0)
							GameAnalytics.LogSCSpent (money, itemName, itemCategory);

						return true;
					}
								
					break;
				case "rp":
					return SpendRP(money, itemName, itemCategory);
				default:
					break;
			}
					
			return false;
		}		
		
		/// <summary>
		/// An unknown currency does nothing. Analytics need a positive amount and non-empty source
		/// strings, and sourceType and sourceName must be non-null whenever money is positive
		/// because their Length is read.
		/// </summary>
		public void EarnMoney(string currency, int money, string sourceType, string sourceName, string type = "CREDIT_GC_PURCHASE")
		{	
			switch (currency)
			{
				case "hard":
					if (money > 0) {
						int hardOld = GWalletHelper.GetBalance ();
						GWalletHelper.AddCurrency (money, type, sourceType);
						Singleton.events.onHardCurrencyChanged (hardOld, GWalletHelper.GetBalance ());
					}
					if (money > 0 && sourceType.Length > 0 && sourceName.Length > 0) {
						GameAnalytics.LogHCReceived (money, sourceType, sourceName);
					}
					break;
				case "soft":
					softCurrency += money;
              
					if (money > 0)
						GWalletHelper.AddSoftCurrency (money, "CREDIT_SC", sourceType);

					if (money > 0 && sourceType.Length > 0 && sourceName.Length > 0) {
						GameAnalytics.LogSCReceived (money, sourceType, sourceName);
					}
					break;
				case "rp":
					EarnRP(money, sourceType, sourceName);
					break;
				default:
					break;
			}
		}

		public int GetMysteryBoxSpinCount(string mysteryBoxId)
		{
			int count = 0;
			_save.mysteryBoxSpinCount.TryGetValue(mysteryBoxId, out count);
			return count;
		}

		public int GetMysteryBoxSpinSeed(string mysteryBoxId)
		{
			int seed = 0;
			_save.mysteryBoxSpinSeeds.TryGetValue(mysteryBoxId, out seed);
			return seed;
		}

		public void SetMysteryBoxSpinCount(string mysteryBoxId, int count)
		{
			if (_save.mysteryBoxSpinCount.ContainsKey(mysteryBoxId)) {
				_save.mysteryBoxSpinCount[mysteryBoxId] = count;
			} else {
				_save.mysteryBoxSpinCount.Add(mysteryBoxId, count);
			}
			flush = true;
		}

		public void SetMysteryBoxSpinSeed(string mysteryBoxId, int seed)
		{
			if (_save.mysteryBoxSpinSeeds.ContainsKey(mysteryBoxId)) {
				_save.mysteryBoxSpinSeeds[mysteryBoxId] = seed;
			} else {
				_save.mysteryBoxSpinSeeds.Add(mysteryBoxId, seed);
			}
			flush = true;
		}
		
		public void AddMysteryBoxSpinCount(string mysteryBoxId, int count)
		{
			// Stores the summed count, then rolls a fresh seed, so any change of count also
			// replaces the seed: with 2 spins stored, adding 3 stores 5.
			SetMysteryBoxSpinCount(mysteryBoxId, GetMysteryBoxSpinCount(mysteryBoxId) + count);
			SetMysteryBoxSpinSeed(mysteryBoxId, UnityEngine.Random.Range(int.MinValue, int.MaxValue));
		}
		
		public void SubMysteryBoxSpinCount(string mysteryBoxId, int count)
		{
			AddMysteryBoxSpinCount(mysteryBoxId, -count);
			SetMysteryBoxSpinSeed(mysteryBoxId, UnityEngine.Random.Range(int.MinValue, int.MaxValue));
		}

		public int rp
		{
			get 
			{ 
				return _save.rp;
			}
			private set 
			{ 
				int old = _save.rp;
				_save.rp = Mathf.Max(0, value);
				Singleton.events.onRpChanged(old, _save.rp);
				flush = true;
			} 
		}
		
		public bool IsEnoughRP(int val)
		{
			return rp >= val;
		}
		
		/// <summary>
		/// A zero or negative val always passes IsEnoughRP; analytics are logged only for a
		/// positive val.
		/// </summary>
		public bool SpendRP(int val, string itemName, string itemCategory)
		{
			if (IsEnoughRP(val))
			{
				rp -= val;
				if (val > 0) GameAnalytics.LogRPSpent(val, itemName, itemCategory);
				return true;
			}
			
			return false;
		}
		
		public void EarnRP(int val, string sourceType, string sourceName)
		{
			rp += val;
			if (val > 0 && sourceType.Length > 0 && sourceName.Length > 0) GameAnalytics.LogRPReceived(val, sourceType, sourceName);
		}
		
		public int xp
		{
			get { return _save.xp; }
			set 
			{ 
				int oldVal = _save.xp; 
				// The old level is captured before _save.xp and currLevel change, so the
				// comparison below sees the level from before this assignment.
				int oldLevel = level;
				_save.xp = Mathf.Clamp(value, 0, Singleton.data.maxXP);
				currLevel = GetLevel(_save.xp);
				// Runs once per increase, even when a jump crosses several levels. It marks the
				// level-up New for ResolveLevelUp, restarts levelTime and refills energy.
				if (oldLevel < currLevel)
				{
					_save.levelUpState = (int)LevelUpStates.New;
					_save.levelTime = 0;
					FulfillEnergy();
				}
				flush = true;
				_cachedLevelProgress = -1;
				onXPChanged(oldVal, _save.xp);
			}
		}	
		
		public int level
		{
			get { return currLevel == -1 ? (currLevel = GetLevel(xp)) : currLevel; }
		}
		
		public int nextLevelXP
		{
			get { return GetLevelXP(level+1); }
		}
		
		public int prevLevelXP
		{
			get { return GetLevelXP(level-1); }
		}
		
		public int currLevelXP
		{
			get { return GetLevelXP(level); }
		}
		
		/// <summary>
		/// Sums nextLevelXP over levels 1 to level-1, so level 3 gives the sum for levels 2 and 1.
		/// Levels 0 and 1 give 0. Any level above maxLevel gives int.MaxValue, so the top level's
		/// next threshold is out of reach.
		/// </summary>
		public int GetLevelXP(int level)
		{
			if (level > Singleton.data.maxLevel) return int.MaxValue;
			int xp = 0;
			for (level--; level > 0; level--) xp += Singleton.data.GetLevelData(level).nextLevelXP;
			return xp;
		}	
		
		/// <summary>
		/// Adds each level's nextLevelXP to a running threshold and returns the level before the
		/// first threshold xp fails to reach. With nextLevelXP of 0, 100 and 200 for levels 0 to 2,
		/// xp 150 and maxLevel at least 3, the checks pass at thresholds 0, 0 and 100, fail at 300
		/// when i is 3, and return 2. XP that covers every threshold returns maxLevel; a negative
		/// xp returns -1.
		/// </summary>
		public int GetLevel(int xp)
		{
			int maxLvl = Singleton.data.maxLevel;
			int sum = 0;
			for (int i = 0; i <= maxLvl; i++)	
			{
				LevelData data = Singleton.data.GetLevelData(i);
				if (xp >= sum)
					sum += data.nextLevelXP;
				else 
					return i-1;
			}			
			return maxLvl;
		}
		
		public float levelProgress
		{
			get 
			{ 
				// Gives the fraction between this level's threshold and the next: xp 150 between
				// 100 and 300 gives 0.25. At maxLevel the int.MaxValue threshold keeps the value
				// near 0.
				if (_cachedLevelProgress < 0)
					_cachedLevelProgress = Mathf.Clamp01((float)(xp - currLevelXP)/(nextLevelXP-currLevelXP));
				return _cachedLevelProgress;
			}
		}		
		
		// level up stuff
	
		public int levelUpState
		{
			get { return _save.levelUpState; }
			set { _save.levelUpState = value; flush = true; }
		}
		
		public void ResolveLevelUp()
		{
			// The state is set to Resolved before any rewards are granted, so each pending
			// level-up pays out only once.
			if (levelUpState == (int)LevelUpStates.Resolved) 
				return;
			
			levelUpState = (int)LevelUpStates.Resolved;
			LevelData data = Singleton.data.GetCurrentLevelData();
			// Rewards go through EarnMoney and EarnRP, so the wallet, change events and analytics
			// see them like any other income.
			EarnMoney("soft", data.rewardSoft, "LevelUp", "Reward","CREDIT_IN_GAME_AWARD");

			EarnMoney("hard", data.rewardHard, "LevelUp", "Reward","CREDIT_IN_GAME_AWARD");

			EarnRP(data.rewardRp, "LevelUp", "Reward");
			GameAnalytics.LogPlayerLevelUp(level);
			FulfillEnergy();
		}
		
		public float hpFromBTNodes
		{
			get { return (float)_save.hpFromBTNodes; }
			set { _save.hpFromBTNodes = (Zenmetor.RuntimeDataProtection.Encrypted<float>)value; flush = true; }
		}
		
		public bool rateMeAccepted
		{
			get { return _save.rateMeAccepted; }
			set { _save.rateMeAccepted = value; flush = true; }
		}
		
		public string tutorialState
		{
			get { return _save.tutorialState; }
			set { _save.tutorialState = value; flush = true; }
		}

		public int tutorialAnalyticsStep
		{
			get { return _save.tutorialAnalyticsStep; }
			set { _save.tutorialAnalyticsStep = value; flush = true; }
		}
		
		public bool facebookLoggedInOnce
		{
			get { return _save.facebookLoggedInOnce; }
			set { _save.facebookLoggedInOnce = value; flush = true; }
		}
		
		// energy
		
		public float energy 
		{
			get { return _save.energy; }
			set 
			{ 
				float oldVal = _save.energy; 
				_save.energy = Mathf.Clamp(value, 0, maxEnergy);
				// The timestamp moves only when server time is available; Update measures
				// regeneration from it, so each assignment restarts the interval.
				if (Util.IsServerTimeAvailable()) _save.lastEnergyUpdateTime = Util.ReliableUtcNow.Ticks;
				// flush is set only when the value really changes, but onEnergyChanged fires on
				// every assignment.
				if (_save.energy != oldVal) flush = true;
				Singleton.events.onEnergyChanged(oldVal, _save.energy);
			}	
		}
		
		public float maxEnergy 
		{
			get { return Singleton.data.common.maxEnergy; }
		}
		
		public float energyIncreasePerMin 
		{
			get { return Singleton.data.common.energyIncreasePerMin; }
		}	
		
		public void FulfillEnergy()
		{
			energy = maxEnergy;
		}
		
		public float MinutesLeftTillMaxEnergy()
		{
			return MinutesLeftTillEnergy(maxEnergy);
		}
		
		public float MinutesLeftTillEnergy(float energy)
		{
			// Gives the minutes needed to reach the target at the configured rate, and never a
			// negative number: going from 70 to 100 at 0.5 per minute takes 60.
			return Mathf.Max(0, (energy-_save.energy)*(1/energyIncreasePerMin));
		}
			
		// cva 

		public CVAPlacementInfo GetCVAInfo(string id)
		{
			CVAPlacementInfo info = null;
			_save.cvaPlacementInfos.TryGetValue(id, out info);
			// An unknown id gets a new zeroed object that is not stored, so changes made to it are
			// lost; only RegisterCVA adds stored entries.
			return info == null ? new CVAPlacementInfo() : info;
		}
		
		public void RegisterCVATriggered(string id)
		{
			RegisterCVA(id, false);
		}
		
		public void RegisterCVAShown(string id)
		{
			RegisterCVA(id, true);
		}
		
		void RegisterCVA(string id, bool shown)
		{
			CVAPlacementInfo info = null;
			_save.cvaPlacementInfos.TryGetValue(id, out info);
			if (info == null) 
			{
				info = new CVAPlacementInfo();
				_save.cvaPlacementInfos[id] = info;
			}
			
			if (shown)
			{
				info.shown++;
				// Only shows stamp lastTime, and they use UnReliableUtcNow rather than the
				// ReliableUtcNow used for energy.
				info.lastTime = Util.UnReliableUtcNow.Ticks;
			}
			else 
			{
				info.triggered++;
			}
			
			flush = true;
		}
		
		// timing
		
		public float playingTime 
		{
			get { return _save.playingTime; }
		}

		public bool IsDonator()
		{
			return false;
		}
		
		public void Update()
		{
			_save.playingTime += TimeControl.realTimeDelta;
			_save.levelTime += TimeControl.realTimeDelta;
       
			// Each throttled pass reports at most one milestone. matEventTime holds the highest
			// milestone reported, so each event fires once, and a save already past several
			// thresholds reports them on successive passes, lowest first.
			if (Util.DoRarely(this, "MAT_EVENT", 1)) {
				string ev;
				if (_save.playingTime > 900 && _save.matEventTime < 900) {
					ev = "event_15";
					_save.matEventTime = 900;
					AStats.MobileAppTracking.TrackAction(ev);
					Zenmetor.Plugins.AStats.Kontagent.LogEvent(ev);
					AStats.Nanigans.LogEvent(ev, string.Empty);
					flush = true;
				}
				else if (_save.playingTime > 1800 && _save.matEventTime < 1800) {
					ev = "event_30";
					_save.matEventTime = 1800;
					AStats.MobileAppTracking.TrackAction(ev);
					Zenmetor.Plugins.AStats.Kontagent.LogEvent(ev);
					AStats.Nanigans.LogEvent(ev, string.Empty);
					flush = true;
           
				}
				else if (_save.playingTime > 3600 && _save.matEventTime < 3600) {
					ev = "event_60";
					_save.matEventTime = 3600;
					AStats.MobileAppTracking.TrackAction(ev);
					Zenmetor.Plugins.AStats.Kontagent.LogEvent(ev);
					AStats.Nanigans.LogEvent(ev, string.Empty);
					flush = true;
				}
			}
			
			// Adds the minutes elapsed since lastEnergyUpdateTime times the rate: 30 minutes at
			// 0.5 adds 15, clamped to maxEnergy. In the game scene the rate is 0, yet the setter
			// still moves the timestamp, so that time is never credited.
			if (Util.IsServerTimeAvailable() && Util.DoRarely(this, "ENERGY_UPDATE", 1))
			{
				long now = Util.ReliableUtcNow.Ticks;
				double deltaInMinutes = TimeSpan.FromTicks(now - _save.lastEnergyUpdateTime).TotalMinutes;
				bool inGame = Singleton.game.isGameScene;
				energy += (float) (deltaInMinutes * (inGame ? 0 : energyIncreasePerMin));
			}
			
			
		}
	}	
	
	/// <summary>
	/// Serialized save data read by Controller through _save; fields marked XmlAttribute are
	/// written as XML attributes.
	/// </summary>
	[XmlAttribute] public float energy = 0;
	[XmlAttribute] public long lastEnergyUpdateTime = 0;
	[XmlAttribute] public float playingTime = 0;
	[XmlAttribute] public float matEventTime = 0;
	[XmlAttribute] public float levelTime = 0;
	[XmlAttribute] public bool rateMeAccepted = false;
	[XmlAttribute] public bool facebookLoggedInOnce = false;
	public Zenmetor.RuntimeDataProtection.Encrypted<int> hardCurrency = new Zenmetor.RuntimeDataProtection.Encrypted<int>(0);
	public Zenmetor.RuntimeDataProtection.Encrypted<int> softCurrency = new Zenmetor.RuntimeDataProtection.Encrypted<int>(0);
	public Zenmetor.RuntimeDataProtection.Encrypted<int> xp = new Zenmetor.RuntimeDataProtection.Encrypted<int>(0);
	public Zenmetor.RuntimeDataProtection.Encrypted<int> rp = new Zenmetor.RuntimeDataProtection.Encrypted<int>(0);
	public Zenmetor.RuntimeDataProtection.Encrypted<int> levelUpState = new Zenmetor.RuntimeDataProtection.Encrypted<int>(0);
	public Zenmetor.RuntimeDataProtection.Encrypted<int> tutorialSCReward = new Zenmetor.RuntimeDataProtection.Encrypted<int>(0);
	public string tutorialState = string.Empty;
	public Zenmetor.RuntimeDataProtection.Encrypted<float> hpFromBTNodes = new Zenmetor.RuntimeDataProtection.Encrypted<float>(0);
	public XmlDictionary<string, int> mysteryBoxSpinCount = new XmlDictionary<string, int>();
	public XmlDictionary<string, int> mysteryBoxSpinSeeds = new XmlDictionary<string, int>();
	public List<Events.GameFeature> completedSideTutorials = new List<Events.GameFeature>();
	[XmlAttribute] public int tutorialAnalyticsStep = -1;
	public XmlDictionary<string, CVAPlacementInfo> cvaPlacementInfos = new XmlDictionary<string, CVAPlacementInfo>();
}
