using System.IO;
using UnityEngine;

/// <summary>
/// Device integrity checks reported with the app-start analytics.
/// </summary>
public static class Integrity
{
	private static readonly string[] JailbreakPaths =
	{
		"/Applications/Cydia.app",
		"/Library/MobileSubstrate/MobileSubstrate.dylib",
		"/bin/bash",
		"/usr/sbin/sshd",
		"/etc/apt",
	};

	/// <summary>
	/// Only an iOS device can be jailbroken; there it looks for files a stock device never has.
	/// </summary>
	public static bool IsJailbroken()
	{
		if (Application.platform != RuntimePlatform.IPhonePlayer)
			return false;
		foreach (var path in JailbreakPaths)
		{
			if (File.Exists(path) || Directory.Exists(path))
				return true;
		}
		return false;
	}
}
