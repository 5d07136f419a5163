using System;
using System.Collections.Generic;
using Zenmetor.Plugins.ASocial;

/// <summary>
/// Google Play quests. Quest events ("enemy_killed", "weapon_upgrade", ...) are kept in a backlog
/// and sent to the service when the player is signed in; the flags carry state between the screens
/// and the mission code.
/// </summary>
public class GQuestWrapper
{
	private static GQuestWrapper _instance;

	public static GQuestWrapper Instance
	{
		get { return _instance ?? (_instance = new GQuestWrapper()); }
	}

	/// <summary>True while the upgrade screen shows a weapon tree, false for the suit.</summary>
	public bool WeaponUpgrade;
	/// <summary>Set when an upgrade was bought; the node plate checks for a full tree and clears it.</summary>
	public bool HasBeenUpgraded;
	public bool BarrelHasExploded;
	public int CharacterExplosionCount;
	/// <summary>The home screen redraws its quest badges and clears this.</summary>
	public bool RefreshQuestBadges;
	/// <summary>While set, the home screen refreshes its quest timer label every frame.</summary>
	public bool UpdateQuestTime;

	private Dictionary<string, int> _backLog = new Dictionary<string, int>();
	private int _questCount;
	private DateTime _questEndUtc = DateTime.MinValue;

	/// <summary>
	/// With queryNow the unclaimed quests are asked for at once.
	/// </summary>
	public static void Init(bool queryNow)
	{
		if (queryNow)
			Instance.QueryUnclaimedQuests();
	}

	public void QuestEventOccured(string eventId, int count)
	{
		int old;
		_backLog.TryGetValue(eventId, out old);
		_backLog[eventId] = old + count;
		ProcessBackLog();
	}

	/// <summary>
	/// Sends the kept events once the player is signed in.
	/// </summary>
	public void ProcessBackLog()
	{
		if (!PlayGameServicesHelper.isSignedIn)
			return;
		foreach (var e in _backLog)
			PlayGameServices.IncrementEvent(e.Key, e.Value);
		_backLog.Clear();
	}

	/// <summary>
	/// Refreshes the number of open quests and the end time of the current one; signed out there
	/// are none.
	/// </summary>
	public void QueryUnclaimedQuests()
	{
		if (PlayGameServicesHelper.isSignedIn)
		{
			_questCount = PlayGameServices.GetOpenQuestCount();
			_questEndUtc = PlayGameServices.GetCurrentQuestEndUtc();
		}
		else
		{
			_questCount = 0;
			_questEndUtc = DateTime.MinValue;
		}
		RefreshQuestBadges = true;
	}

	public void UpdateQuestCount()
	{
		QueryUnclaimedQuests();
	}

	public int GetQuestCount()
	{
		return _questCount;
	}

	/// <summary>
	/// Time left on the current quest ("2d 03:15:00"), or empty when there is none.
	/// </summary>
	public string GetQuestTime()
	{
		var left = _questEndUtc - DateTime.UtcNow;
		if (_questEndUtc == DateTime.MinValue || left <= TimeSpan.Zero)
			return string.Empty;
		return Util.ToRBCStyleString(left, true);
	}

	public void ShowQuestList()
	{
		if (!PlayGameServicesHelper.isSignedIn)
		{
			Singleton.gameCenter.Login();
			return;
		}
		PlayGameServices.ShowQuests();
	}

	public void ShowQuestUI()
	{
		ShowQuestList();
	}
}
