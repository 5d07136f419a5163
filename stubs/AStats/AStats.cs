// Stand-in for the analytics entry point the game names as AStats (AStats.Init, AStats.Flurry,
// AStats.Nanigans, AStats.MobileAppTracking): the same stand-ins as Zenmetor.Plugins.AStats.
// Sent holds every analytics call made, in order, for tests to read.
using System.Collections.Generic;

public static class AStats
{
	public static readonly List<string> Sent = new List<string>();

	public static void Init() { }

	public static void Record(string line) { Sent.Add(line); }

	public class Flurry : Zenmetor.Plugins.AStats.Flurry { }
	public class Nanigans : Zenmetor.Plugins.AStats.Nanigans { }
	public class MobileAppTracking : Zenmetor.Plugins.AStats.MobileAppTracking { }
}
