// Stand-in for the maker's content-update pipeline (Zenmetor.DynamicContentPipeline): the content is
// always up to date, there is nothing new to download and no A/B test or bundle index loaded.
using System;

namespace Zenmetor.DynamicContentPipeline
{
	public class CheckReport
	{
		public bool isBinaryObsolete;
		public bool areAssetBundlesOutdated;
	}

	public class ABTestingResolution
	{
		public string VariantId;
	}

	public class AssetBundlesIndexInfo
	{
		public string BuildTag;
	}

	public static class DynamicContent
	{
		public static Action OnObsoleteForcedUpdate;
		public static Action OnDeprecatedForcedUpdate;
		public static Action OnFail;
		public static Action OnSuccess;

		public static CheckReport LastCheckReport = new CheckReport();
		public static ABTestingResolution ABTestingResolution;
		public static AssetBundlesIndexInfo AssetBundlesIndexInfo;

		public static bool IsUpdateInProgress() { return false; }

		// Nothing new is ever found.
		public static bool CheckForUpdates() { return false; }

		// Nothing to download: the update ends at once, successfully.
		public static void StartContentUpdate()
		{
			if (OnSuccess != null) OnSuccess();
		}
	}

	public static class CustomConfigs
	{
		public static Action OnDownloadingFailed;
	}

	public static class Boot
	{
		// The build is never obsolete, so no forced update is asked for.
		public static void CheckForcedUpdate() { }
	}
}
