/*
 * Holds the map camera and replays the UI animations when enabled and on every tier switch. It
 * turns the camera off while any popup-priority window is active, recounting on each window open
 * or close. SwitchTier finds the child named Tier plus the number, then its Camera child, which
 * becomes the camera's anchor.
 */
using UnityEngine;

public class HomeMapView : MonoBehaviour
{
	public HomeMapCamera mapCamera;

	void Awake()
	{
	}

	public void PlayAppearAnimation() {
		UIAnimationUtil.StopAllUIAnimations(this);
		UIAnimationUtil.PlayAllUIAnimations(this);
	}
	
	void OnEnable() {
		mapCamera.GetComponent<Camera>().DoClear();

		PlayAppearAnimation();
		
		Singleton.nui.windowManager.onWindowOpen += OnWindowOpen;
		Singleton.nui.windowManager.onWindowClose += OnWindowClose;
	}
	
	void OnDisable() {
		// Skips unsubscription when the Singleton no longer exists.
		if(Singleton.Exists())
		{
			Singleton.nui.windowManager.onWindowOpen -= OnWindowOpen;
			Singleton.nui.windowManager.onWindowClose -= OnWindowClose;
		}
	}
	
	void OnWindowOpen(NUIWindow win) {
		RefreshModality();
	}
	
	void OnWindowClose(NUIWindow win) {
		RefreshModality();
	}
	
	void RefreshModality() {
		// The camera stays enabled only while zero popup-priority windows are active.
		mapCamera.enabled = Singleton.nui.windowManager.GetActiveWindowsCount(
			w => w.GetDepthOrderPriority() == NUIWindow.DepthOrderPriority.Popup
		) == 0;
	}

	public void SwitchTier(int tier)
	{
		GameObject tempTransform = null;
		SwitchTier(tier, ref tempTransform);
	}

	public void SwitchTier(int tier, ref GameObject tierContainer)
	{
		// Tier 2 looks up the child named Tier2.
		string tierName = "Tier" + tier;
		tierContainer = gameObject.QuickFindChild(tierName);
		
		Transform anchor = tierContainer.QuickFindChild("Camera").transform;
		
		mapCamera.SetAnchor(anchor);

		PlayAppearAnimation();
	}
	
	
}
