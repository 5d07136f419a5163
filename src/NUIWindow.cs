using UnityEngine;

/// <summary>
/// A window opened by type: Open&lt;T&gt;() shows the view named after T under the UI camera and has
/// activated it (OnActivate, then OnLayout) before it returns. Close deactivates it; a cached
/// window is hidden for the next Open of its type, any other is destroyed.
/// </summary>
public class NUIWindow : NUIElement
{
	private UITexture _back;

	/// <summary>
	/// Windows are stacked by priority first, then by opening order.
	/// </summary>
	public enum DepthOrderPriority
	{
		Screen,
		Normal,
		Popup,
		Top
	}

	public static T Open<T>() where T : NUIWindow
	{
		return Singleton.nui.windowManager.Open<T>();
	}

	public void Close()
	{
		Singleton.nui.windowManager.Close(this);
	}

	public virtual DepthOrderPriority GetDepthOrderPriority()
	{
		return DepthOrderPriority.Normal;
	}

	/// <summary>
	/// A blocking window catches touches over the whole screen, so nothing under it gets them.
	/// </summary>
	public virtual bool IsBlockingInput()
	{
		return true;
	}

	/// <summary>
	/// How dark the screen behind the window is made, 0 for not at all.
	/// </summary>
	public virtual float GetFadeAlpha()
	{
		return 0f;
	}

	public virtual bool IsCached()
	{
		return true;
	}

	/// <summary>
	/// Places the parts for the current screen size; runs after each activation.
	/// </summary>
	protected virtual void OnLayout()
	{
	}

	public override void Activate()
	{
		base.Activate();
		UpdateBackground();
		OnLayout();
	}

	/// <summary>
	/// The input catcher and fade: a screen-sized widget just behind the window's own parts.
	/// </summary>
	private void UpdateBackground()
	{
		float fadeAlpha = GetFadeAlpha();
		if (_back == null)
		{
			if (!IsBlockingInput() && fadeAlpha <= 0f)
				return;

			GameObject go = new GameObject("WindowBack");
			go.layer = gameObject.layer;
			Util.SetParentAndReset(go.transform, cachedTransform);
			Util.SetLocalZ(go.transform, 1f);
			_back = go.AddComponent<UITexture>();
			go.AddComponent<BoxCollider>().size = new Vector3(1f, 1f, 0f);
		}

		UIUtil.SetSize(_back, UIUtil.ScreenWidth(), UIUtil.ScreenHeight());
		_back.color = new Color(0f, 0f, 0f, fadeAlpha);
		_back.GetComponent<BoxCollider>().enabled = IsBlockingInput();
	}

	public void GetComponent<T>(out T component, string path) where T : Component
	{
		Transform child = cachedTransform.Find(path);
		component = child != null ? child.GetComponent<T>() : null;
	}
}
