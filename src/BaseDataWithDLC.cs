using System.Collections.Generic;

/// <summary>
/// A row whose assets may come in downloadable packs; dlcPacks lists them, and a row that names
/// none is always available.
/// </summary>
public class BaseDataWithDLC : BaseData {
	public string dlcPacks;

	List<string> packs { get { return Util.HumanListToList(dlcPacks); } }

	public bool IsLockedByDLC() {
		float size, loadedSize;
		return GetDLCPacksState(out size, out loadedSize) != DLCHandler.PacksState.Downloaded;
	}

	public void DownloadDLC() {
		if (!string.IsNullOrEmpty(dlcPacks)) {
			Singleton.dlc.DownloadPacks(packs);
		}
	}

	public DLCHandler.PacksState GetDLCPacksState(out float size, out float loadedSize) {
		size = 0;
		loadedSize = 0;
		if (string.IsNullOrEmpty(dlcPacks)) {
			return DLCHandler.PacksState.Downloaded;
		}
		return Singleton.dlc.GetPacksState(packs, out size, out loadedSize);
	}
}
