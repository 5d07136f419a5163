using UnityEngine;

/// <summary>
/// Makes elements from their views under the UI camera, where NGUI draws them until a caller
/// places them elsewhere, and removes them.
/// </summary>
public class NUIElementManager
{
	private Transform _root;

	public NUIElementManager(UICamera uiCamera)
	{
		_root = uiCamera.transform;
	}

	/// <summary>
	/// An element without a view of that name (or without a name) is made on a new object.
	/// </summary>
	public T Create<T>(string prefabName) where T : NUIElement
	{
		Object prefab = string.IsNullOrEmpty(prefabName) ? null : Resources.Load(prefabName);
		GameObject go = prefab != null ? Object.Instantiate(prefab) as GameObject : new GameObject(prefabName);
		Util.SetParentAndReset(go.transform, _root);

		T element = go.GetComponent<T>();
		if (element == null)
			element = go.AddComponent<T>();

		element.Activate();
		return element;
	}

	public void Remove(NUIElement element)
	{
		element.Deactivate();
		Object.Destroy(element.gameObject);
	}
}
