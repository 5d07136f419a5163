using UnityEngine;

/// <summary>
/// A row of a data table: Data fills the public fields from the row's attributes, keys the row by
/// id and then calls Process.
/// </summary>
public class BaseData {
	public string id;

	public virtual void Process() {
	}

	public virtual void Check() {
	}

	/// <summary>
	/// Reports a row that names an asset which cannot be loaded from the given folder.
	/// </summary>
	protected void CheckPathInResourcesOrBundles(string folder, string name) {
		if (!string.IsNullOrEmpty(name) && Util.LoadFromResourcesOrBundles(folder, name) == null) {
			Debug.LogError(GetType().Name + " " + id + ": missing asset " + folder + "/" + name);
		}
	}
}
