using System;

/// <summary>
/// The trusted clock. There is no time server here: the machine's clock stands in for it, and the
/// time counts as available once it has been synchronised by Init.
/// </summary>
public static class ServerTime
{
	private static bool _synchronized;

	/// <summary>
	/// With synchronizeNow the clock is taken at once; otherwise it stays unavailable until a later
	/// Init does so. Uses no Singleton accessor (it runs while the Singleton is being built).
	/// </summary>
	public static void Init(bool synchronizeNow)
	{
		if (synchronizeNow)
		{
			_synchronized = true;
		}
	}

	public static bool IsAvailable
	{
		get { return _synchronized; }
	}

	/// <summary>
	/// Server time in UTC, or DateTime.MinValue while it is unavailable.
	/// </summary>
	public static DateTime GetCurrentUtcTime()
	{
		return _synchronized ? DateTime.UtcNow : DateTime.MinValue;
	}

	/// <summary>
	/// Server time in the device's time zone, or DateTime.MinValue while it is unavailable.
	/// </summary>
	public static DateTime GetCurrentLocalTime()
	{
		return _synchronized ? GetCurrentUtcTime().ToLocalTime() : DateTime.MinValue;
	}
}
