// Stand-in for the maker's build-info record (Zenmetor.UnityBuildSystem.BuildInfo): fixed values of
// this build.
namespace Zenmetor.UnityBuildSystem
{
	public class BuildInfo
	{
		protected BuildInfo() { }

		public static string bundleVersion = "1.0.0";
		public static string buildTag = "local";
		public static string bundleId = "com.example.game";
	}
}

// The short form SecretContainer names (UnityBuildSystem.BuildInfo with only `using Zenmetor;`).
public static class UnityBuildSystem
{
	public class BuildInfo : Zenmetor.UnityBuildSystem.BuildInfo { }
}
