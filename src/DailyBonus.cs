using System;

/// <summary>
/// Notes the day of the visit on the server clock when the game starts. Nothing in the game reads
/// a daily bonus yet; Init runs while the Singleton is built and reads no Singleton accessor.
/// </summary>
public static class DailyBonus
{
	private static DateTime _sessionDay;

	public static void Init()
	{
		// Without server time the day stays unknown (DateTime.MinValue).
		_sessionDay = ServerTime.GetCurrentLocalTime().Date;
	}
}
