// Stand-in for the maker's push/local notification service (Zenmetor.PushNotifications): no device token;
// scheduled local notifications are kept in a list.
using System;
using System.Collections.Generic;

namespace Zenmetor.PushNotifications
{
	public class PushNotifications
	{
		public interface ILocalNotification
		{
			string alertBody { get; set; }
			DateTime fireDate { get; set; }
			int applicationIconBadgeNumber { get; set; }
		}

		static PushNotifications _instance;

		public static PushNotifications GetInstance()
		{
			if (_instance == null) _instance = new PushNotifications();
			return _instance;
		}

		public readonly List<ILocalNotification> Scheduled = new List<ILocalNotification>();

		public string GetDeviceToken() { return string.Empty; }

		public void ScheduleLocalNotification(ILocalNotification notification)
		{
			Scheduled.Add(notification);
		}
	}
}
