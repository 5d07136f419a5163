using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Downloadable content packs. This build carries all its content, so every pack counts as
/// downloaded and no download ever runs.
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

	public bool IsDownloading()
	{
		return false;
	}

	/// <summary>
	/// All packs are already present, so there is nothing to fetch.
	/// </summary>
	public void DownloadPacks(List<string> packs)
	{
		Debug.Log("DLC packs already present: " + string.Join(", ", packs));
	}

	/// <summary>
	/// Every pack is downloaded; the sizes are those of content still to fetch (none).
	/// </summary>
	public PacksState GetPacksState(List<string> packs, out float size, out float loadedSize)
	{
		size = 0f;
		loadedSize = 0f;
		return PacksState.Downloaded;
	}
}
