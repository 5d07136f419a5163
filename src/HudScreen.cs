using System.Collections.Generic;
using UnityEngine;

// The in-mission HUD. It holds what the player reads each frame (fire button, aiming, the sight,
// point shooting and scan modes), and shows the cursor info, score and tip texts and the buttons.
// Texts go to the labels of the same names when the view has them ("CursorInfo", "Score",
// "LeftTip", "RightTip", "CenterTip"); each flag shows or hides the child object of its name.
// Hiding is asked for by owners (popups, cut-scene cameras): it shows again once all have let go.
// The window is cached, so opening it again (as the loader does after the scene has started)
// gives the same HUD the player already holds.
public class HudScreen : NUIScreen
{
	// held by the fire button of the view; the space key works too
	[System.NonSerialized]
	public bool firePressed;

	public Vector3 sightViewportPosition = new Vector3(0.5f, 0.5f, 0);

	public HudScan hudScan { get; private set; }
	public HudPointShooting hudPointShooting { get; private set; }
	public HudTouch hudTouch { get; private set; }

	public Player player { get; private set; }

	private readonly HashSet<object> _hiders = new HashSet<object>();

	public static HudScreen Open()
	{
		return NUIWindow.Open<HudScreen>();
	}

	public void Init()
	{
		hudScan = Util.GetOrAddComponent<HudScan>(gameObject);
		hudPointShooting = Util.GetOrAddComponent<HudPointShooting>(gameObject);
		hudTouch = Util.GetOrAddComponent<HudTouch>(gameObject);
		Util.FindChildInHierarchy(gameObject, "FireButton").GetComponent<UIBaseButton>().onPress = pressed => firePressed = pressed;
		_hiders.Clear();
		gameObject.SetActive(true);
	}

	public void Show(bool show, object owner)
	{
		if (show) _hiders.Remove(owner); else _hiders.Add(owner);
		gameObject.SetActive(_hiders.Count == 0);
	}

	public void RegisterPlayer(Player player)
	{
		this.player = player;
	}

	public void UnregisterPlayer()
	{
		player = null;
	}

	// input

	public bool IsFireButtonPressed()
	{
		return firePressed || Input.GetKey(KeyCode.Space);
	}

	// aiming is holding fire, or touching the enabled right zone
	public bool IsPlayerAiming()
	{
		return IsFireButtonPressed() || (hudTouch.isRightZoneEnabled && Input.touchCount > 0);
	}

	public Vector3 GetSightViewportPosition()
	{
		return sightViewportPosition;
	}

	public HudPointShooting.ShootingPoint GetCurrentShootingPoint()
	{
		return hudPointShooting.GetCurrentShootingPoint();
	}

	public bool IsPlayerShootingWithPointShooting()
	{
		return hudPointShooting.IsActive();
	}

	public bool IsScanModeActive()
	{
		return hudScan.isActive;
	}

	// texts

	public void ShowCursorInfo(string text) { SetLabel("CursorInfo", text); }
	public void ClearCursorInfo() { ShowCursorInfo(string.Empty); }
	public void ShowScore(string text) { SetLabel("Score", text); }
	public void ShowLeftTip(string text) { SetLabel("LeftTip", text); }
	public void ShowRightTip(string text) { SetLabel("RightTip", text); }
	public void ShowCenterTip(string text) { SetLabel("CenterTip", text); }

	private void SetLabel(string name, string text)
	{
		GameObject go = Util.FindChildInHierarchy(gameObject, name);
		UILabel label = go ? go.GetComponent<UILabel>() : null;
		if (label)
		{
			label.text = text;
		}
	}

	// buttons and tips shown

	public bool isDroneButtonVisible { set { SetVisible("DroneButton", value); } }
	public bool isRepairButtonVisible { set { SetVisible("RepairButton", value); } }
	public bool isPointShootingButtonVisible { set { SetVisible("PointShootingButton", value); } }
	public bool isScanButtonVisible { set { SetVisible("ScanButton", value); } }
	public bool isChangeCoverLeftButtonVisible { set { SetVisible("ChangeCoverLeftButton", value); } }
	public bool isChangeCoverRightButtonVisible { set { SetVisible("ChangeCoverRightButton", value); } }
	public bool isLeftTouchZoneTipVisible { set { SetVisible("LeftTouchZoneTip", value); } }
	public bool isRightTouchZoneTipVisible { set { SetVisible("RightTouchZoneTip", value); } }

	private void SetVisible(string name, bool visible)
	{
		GameObject go = Util.FindChildInHierarchy(gameObject, name);
		if (go)
		{
			go.SetActive(visible);
		}
	}
}
