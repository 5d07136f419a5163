using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using UnityEngine;
using Zenmetor.Plugins.ASocial;

/// <summary>
/// Keeps the player's profile in the cloud (Google Play saved games) while the player is signed
/// in. A cloud load writes the local save file, which the profile then reloads.
/// </summary>
public class CloudStorageManager : MonoBehaviour
{
	public struct CloudSaveData
	{
		public PlayerInfo.SaveData playerSaveData;
	}

	public const string SnapshotName = "profile";

	public bool IsLoadingFromCloud { get; private set; }

	/// <summary>
	/// Sends the profile when the player is signed in; force lets it replace a conflicting cloud
	/// copy.
	/// </summary>
	public void SaveToCloud(CloudSaveData data, bool force)
	{
		if (!PlayGameServicesHelper.isSignedIn)
			return;
		PlayGameServices.SaveSnapshot(SnapshotName, ToXml(data.playerSaveData), force);
	}

	/// <summary>
	/// Fetches the cloud profile and writes it over the local save file; gives up after timeout
	/// seconds. IsLoadingFromCloud is true until it ends.
	/// </summary>
	public IEnumerator LoadFromCloud(float timeout)
	{
		IsLoadingFromCloud = true;
		if (PlayGameServicesHelper.isSignedIn)
		{
			string xml = null;
			bool done = false;
			PlayGameServices.LoadSnapshot(SnapshotName, s => { xml = s; done = true; });
			float start = Time.realtimeSinceStartup;
			while (!done && Time.realtimeSinceStartup - start < timeout)
			{
				yield return null;
			}
			if (!string.IsNullOrEmpty(xml))
			{
				File.WriteAllText(Path.Combine(StorageManager.PersistentDataPath, Const.SaveFileName), xml);
			}
		}
		IsLoadingFromCloud = false;
	}

	private static string ToXml(PlayerInfo.SaveData save)
	{
		using (var writer = new StringWriter())
		{
			new XmlSerializer(typeof(PlayerInfo.SaveData)).Serialize(writer, save);
			return writer.ToString();
		}
	}
}
