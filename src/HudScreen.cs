using System.Collections.Generic;
using UnityEngine;

// The in-mission HUD. It holds what the player reads each frame (fire button, aiming, the sight,
// point shooting and scan modes), the cursor info, score and tip texts, and which buttons show.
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
	public string cursorInfo { get; private set; }
	public string score { get; private set; }
	public string leftTip { get; private set; }
	public string rightTip { get; private set; }
	public string centerTip { get; private set; }

	private readonly HashSet<object> _hiders = new HashSet<object>();
	private readonly Dictionary<string, bool> _visible = new Dictionary<string, bool>();

	public static HudScreen Open()
	{
		return NUIWindow.Open<HudScreen>();
	}

	public void Init()
	{
		hudScan = Util.GetOrAddComponent<HudScan>(gameObject);
		hudPointShooting = Util.GetOrAddComponent<HudPointShooting>(gameObject);
		hudTouch = Util.GetOrAddComponent<HudTouch>(gameObject);
		cursorInfo = score = leftTip = rightTip = centerTip = string.Empty;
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

	public void ShowCursorInfo(string text) { cursorInfo = text; SetLabel("CursorInfo", text); }
	public void ClearCursorInfo() { ShowCursorInfo(string.Empty); }
	public void ShowScore(string text) { score = text; SetLabel("Score", text); }
	public void ShowLeftTip(string text) { leftTip = text; SetLabel("LeftTip", text); }
	public void ShowRightTip(string text) { rightTip = text; SetLabel("RightTip", text); }
	public void ShowCenterTip(string text) { centerTip = text; SetLabel("CenterTip", text); }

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

	public bool isDroneButtonVisible { get { return IsVisible("DroneButton"); } set { SetVisible("DroneButton", value); } }
	public bool isRepairButtonVisible { get { return IsVisible("RepairButton"); } set { SetVisible("RepairButton", value); } }
	public bool isPointShootingButtonVisible { get { return IsVisible("PointShootingButton"); } set { SetVisible("PointShootingButton", value); } }
	public bool isScanButtonVisible { get { return IsVisible("ScanButton"); } set { SetVisible("ScanButton", value); } }
	public bool isChangeCoverLeftButtonVisible { get { return IsVisible("ChangeCoverLeftButton"); } set { SetVisible("ChangeCoverLeftButton", value); } }
	public bool isChangeCoverRightButtonVisible { get { return IsVisible("ChangeCoverRightButton"); } set { SetVisible("ChangeCoverRightButton", value); } }
	public bool isLeftTouchZoneTipVisible { get { return IsVisible("LeftTouchZoneTip"); } set { SetVisible("LeftTouchZoneTip", value); } }
	public bool isRightTouchZoneTipVisible { get { return IsVisible("RightTouchZoneTip"); } set { SetVisible("RightTouchZoneTip", value); } }

	private bool IsVisible(string name)
	{
		bool visible;
		return !_visible.TryGetValue(name, out visible) || visible;
	}

	private void SetVisible(string name, bool visible)
	{
		_visible[name] = visible;
		GameObject go = Util.FindChildInHierarchy(gameObject, name);
		if (go)
		{
			go.SetActive(visible);
		}
	}
}
