using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Zenmetor.AssetBundles;

/// <summary>
/// Downloadable content packs. A pack not on the device is fetched from the content server when
/// asked for; once all of it has arrived it is kept in the data folder, so it stays downloaded
/// across starts.
/// </summary>
public class DLCHandler : MonoBehaviour
{
	public enum PacksState
	{
		Downloaded,
		DownloadRequired,
		InProgress,
		NotDownloaded,
	}

	private readonly Dictionary<string, PackDownload> _downloads = new Dictionary<string, PackDownload>();

	public bool IsDownloading()
	{
		return _downloads.Count > 0;
	}

	/// <summary>
	/// Starts the download of each pack that is neither on the device nor on its way.
	/// </summary>
	public void DownloadPacks(List<string> packs)
	{
		foreach (string pack in packs.Where(p => !IsOnDevice(p) && !_downloads.ContainsKey(p)))
		{
			_downloads[pack] = AssetBundles.DownloadPack(pack);
			GameAnalytics.LogDLCStarted(pack);
		}
	}

	/// <summary>
	/// The least ready state of the packs; the sizes are those of the packs on their way.
	/// </summary>
	public PacksState GetPacksState(List<string> packs, out float size, out float loadedSize)
	{
		size = 0f;
		loadedSize = 0f;
		PacksState state = PacksState.Downloaded;
		foreach (string pack in packs.Where(p => !IsOnDevice(p)))
		{
			PackDownload download;
			if (!_downloads.TryGetValue(pack, out download))
			{
				return PacksState.NotDownloaded;
			}
			size += download.size;
			loadedSize += download.loaded;
			state = PacksState.InProgress;
		}
		return state;
	}

	private void Update()
	{
		foreach (string pack in _downloads.Keys.Where(p => _downloads[p].isDone).ToList())
		{
			PlayerPrefs.SetInt("dlc_" + pack, 1);
			_downloads.Remove(pack);
			GameAnalytics.LogDLCCompleted(pack);
		}
	}

	private static bool IsOnDevice(string pack)
	{
		return PlayerPrefs.GetInt("dlc_" + pack, 0) == 1;
	}
}
