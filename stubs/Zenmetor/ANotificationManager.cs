// Stand-in for the maker's local-notification plugin (ANotificationManager): nothing is posted;
// scheduled notifications are kept in Scheduled (seconds from now, message).
using System.Collections.Generic;

public static class ANotificationManager
{
	public class Notification
	{
		public int seconds;
		public string message;
	}

	public static readonly List<Notification> Scheduled = new List<Notification>();

	public static void Init(string iconName) { }
	public static void SetEnabled(bool enabled) { }

	public static void ScheduleNotificationSecFromNow(int seconds, string message, string sound)
	{
		Scheduled.Add(new Notification { seconds = seconds, message = message });
	}

	public static void ClearScheduledNotifications() { Scheduled.Clear(); }
	public static void ClearActiveNotifications() { }
}
