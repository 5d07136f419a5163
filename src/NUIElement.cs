using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of the UI parts made from views. An element is active between Create and Remove; what it
/// attaches (prefabs, labels, elements) and its temp components last one activation and are
/// removed when it deactivates.
/// </summary>
public class NUIElement : MonoBehaviour
{
	private Transform _cachedTransform;
	private List<Object> _attached = new List<Object>();
	private List<Component> _tempComponents = new List<Component>();

	public Transform cachedTransform
	{
		get
		{
			if (_cachedTransform == null)
				_cachedTransform = transform;
			return _cachedTransform;
		}
	}

	public bool isActivated { get; private set; }

	/// <summary>
	/// Makes the element from the view named after its type.
	/// </summary>
	public static T Create<T>() where T : NUIElement
	{
		return Create<T>(typeof(T).Name);
	}

	public static T Create<T>(string prefabName) where T : NUIElement
	{
		return Singleton.nui.elementManager.Create<T>(prefabName);
	}

	public virtual void Remove()
	{
		Singleton.nui.elementManager.Remove(this);
	}

	public virtual void Activate()
	{
		isActivated = true;
		OnActivate();
	}

	/// <summary>
	/// OnDeactivate runs first, while what was attached still exists.
	/// </summary>
	public void Deactivate()
	{
		if (!isActivated)
			return;

		isActivated = false;
		OnDeactivate();

		foreach (Component component in _tempComponents)
		{
			if (component != null)
				DestroyImmediate(component);
		}
		_tempComponents.Clear();

		foreach (Object attached in _attached)
		{
			NUIElement element = attached as NUIElement;
			if (element != null)
				element.Remove();
			else if (attached != null)
				Destroy(attached);
		}
		_attached.Clear();
	}

	protected virtual void OnActivate()
	{
	}

	protected virtual void OnDeactivate()
	{
	}

	/// <summary>
	/// Looks up a component on the child at path; the value is kept when there is no such child.
	/// </summary>
	public void GetComponent<T>(ref T component, string path) where T : Component
	{
		Transform child = cachedTransform.Find(path);
		if (child != null)
			component = child.GetComponent<T>();
	}

	public T AddTempComponent<T>() where T : Component
	{
		return RegisterTempComponent(gameObject.AddComponent<T>());
	}

	public T RegisterTempComponent<T>(T component) where T : Component
	{
		_tempComponents.Add(component);
		return component;
	}

	public T AttachElement<T>() where T : NUIElement
	{
		return AttachElement<T>(typeof(T).Name, cachedTransform);
	}

	public T AttachElement<T>(string prefabName) where T : NUIElement
	{
		return AttachElement<T>(prefabName, cachedTransform);
	}

	public T AttachElement<T>(Transform parent) where T : NUIElement
	{
		return AttachElement<T>(typeof(T).Name, parent);
	}

	public T AttachElement<T>(string prefabName, Transform parent) where T : NUIElement
	{
		T element = Create<T>(prefabName);
		Util.SetParentAndReset(element.cachedTransform, parent);
		_attached.Add(element);
		return element;
	}

	public T AttachPrefab<T>(string prefabName) where T : Component
	{
		return AttachPrefab<T>(prefabName, cachedTransform);
	}

	public T AttachPrefab<T>(string prefabName, Transform parent) where T : Component
	{
		GameObject go = Instantiate(Resources.Load(prefabName)) as GameObject;
		Util.SetParentAndReset(go.transform, parent);
		_attached.Add(go);
		return go.GetComponent<T>();
	}

	public UILabel AttachLabel(int size, int width)
	{
		return AttachLabel(size, width, cachedTransform);
	}

	/// <summary>
	/// A label in the UI font; size is the font size, and a width of 0 leaves lines unbroken.
	/// </summary>
	public UILabel AttachLabel(int size, int width, Transform parent)
	{
		GameObject go = new GameObject("Label");
		go.layer = gameObject.layer;
		Util.SetParentAndReset(go.transform, parent);
		_attached.Add(go);

		UILabel label = go.AddComponent<UILabel>();
		label.font = Singleton.nui.proxyFont;
		label.lineWidth = width;
		UIUtil.SetFontSize(label, size);
		return label;
	}

	public void SetZOrder(Component component, float z)
	{
		Util.SetLocalZ(component.transform, z);
	}

	/// <summary>
	/// Keeps component placed at side of relativeTo, shifted by (x, y).
	/// </summary>
	public void LayoutAbsolute(Component component, UIAnchorCustom.Side side, float x, float y, UIWidget relativeTo)
	{
		UIAnchorCustom anchor = Util.GetOrAddComponent<UIAnchorCustom>(component.gameObject);
		anchor.side = side;
		anchor.offset = new Vector2(x, y);
		anchor.widgetContainer = relativeTo;
		anchor.Apply();
	}

	/// <summary>
	/// The views' parts are drawn by a UIPanel on the element itself.
	/// </summary>
	public void CheckPanelExists()
	{
		if (GetComponent<UIPanel>() == null)
			gameObject.AddComponent<UIPanel>();
	}

	/// <summary>
	/// Makes the panel drawing this element (its own or the nearest above) pick up widget changes.
	/// </summary>
	public void RefreshPanel()
	{
		for (Transform t = cachedTransform; t != null; t = t.parent)
		{
			UIPanel panel = t.GetComponent<UIPanel>();
			if (panel != null)
			{
				panel.Refresh();
				return;
			}
		}
	}
}
