/// <summary>
/// Google Play saved games. After a purchase or a mission the profile may be saved as a snapshot;
/// the home screen then checks and sends it when the player is signed in.
/// </summary>
public class SnapshotWrapper
{
	private static SnapshotWrapper _instance;

	public static SnapshotWrapper Instance
	{
		get { return _instance ?? (_instance = new SnapshotWrapper()); }
	}

	/// <summary>Set when the profile changed enough to be worth a snapshot.</summary>
	public bool CanSave;

	public static void Init()
	{
		Instance.CanSave = false;
	}

	/// <summary>
	/// Saves the profile to the cloud once per change; while signed out it stays waiting.
	/// </summary>
	public void CheckScreenShot()
	{
		if (!CanSave || !PlayGameServicesHelper.isSignedIn)
			return;
		CanSave = false;
		Singleton.cloudStorage.SaveToCloud(Singleton.playerInfo.GetCloudSaveData(), true);
	}
}
