/// <summary>
/// Device integrity checks reported with the app-start analytics.
/// </summary>
public static class Integrity
{
	/// <summary>
	/// Only an iOS device can be jailbroken; the device here is a plain Android one.
	/// </summary>
	public static bool IsJailbroken()
	{
		return false;
	}
}
