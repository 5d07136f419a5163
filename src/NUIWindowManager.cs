using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Opens and closes windows, keeps the open ones in opening order and stacks them in depth by
/// priority. Closed cached windows wait hidden under the UI camera for the next Open of their type.
/// </summary>
public class NUIWindowManager
{
	private const float depthStep = 100f;

	private Transform _root;
	private List<NUIWindow> _cached = new List<NUIWindow>();

	public List<NUIWindow> activeWindows { get; private set; }

	public Action<NUIWindow> onWindowOpen;
	public Action<NUIWindow> onWindowClose;

	public NUIWindowManager(UICamera uiCamera)
	{
		_root = uiCamera.transform;
		activeWindows = new List<NUIWindow>();
	}

	public T Open<T>() where T : NUIWindow
	{
		T window = null;
		_cached.RemoveAll(w => w == null);
		int index = _cached.FindIndex(w => w.GetType() == typeof(T));
		if (index >= 0)
		{
			window = (T)_cached[index];
			_cached.RemoveAt(index);
			window.name = typeof(T).Name + "(Clone)";
			window.gameObject.SetActive(true);
		}
		else
		{
			GameObject go = UnityEngine.Object.Instantiate(Resources.Load(typeof(T).Name)) as GameObject;
			Util.SetParentAndReset(go.transform, _root);
			window = go.GetComponent<T>();
		}

		// Listed before activation, so windows opened by its OnActivate stack above it.
		activeWindows.Add(window);
		window.Activate();
		UpdateDepths();

		if (onWindowOpen != null)
			onWindowOpen(window);
		return window;
	}

	public void Close(NUIWindow window)
	{
		if (!activeWindows.Remove(window))
			return;

		window.Deactivate();
		if (window.IsCached())
		{
			window.gameObject.SetActive(false);
			_cached.Add(window);
		}
		else
		{
			UnityEngine.Object.Destroy(window.gameObject);
		}
		UpdateDepths();

		if (onWindowClose != null)
			onWindowClose(window);
	}

	public int GetActiveWindowsCount(Func<NUIWindow, bool> predicate)
	{
		return activeWindows.FindAll(w => w != null && predicate(w)).Count;
	}

	/// <summary>
	/// The most recently opened active window of type T, or null.
	/// </summary>
	public T FindActiveWindowOfType<T>() where T : NUIWindow
	{
		for (int i = activeWindows.Count - 1; i >= 0; i--)
		{
			T window = activeWindows[i] as T;
			if (window != null)
				return window;
		}
		return null;
	}

	/// <summary>
	/// Nearer the camera (lower z) means drawn above and touched first.
	/// </summary>
	private void UpdateDepths()
	{
		activeWindows.RemoveAll(w => w == null);
		List<NUIWindow> ordered = new List<NUIWindow>(activeWindows);
		ordered.Sort((a, b) => a.GetDepthOrderPriority() != b.GetDepthOrderPriority()
			? a.GetDepthOrderPriority().CompareTo(b.GetDepthOrderPriority())
			: activeWindows.IndexOf(a).CompareTo(activeWindows.IndexOf(b)));

		for (int i = 0; i < ordered.Count; i++)
			Util.SetLocalZ(ordered[i].cachedTransform, -depthStep * i);
	}
}
