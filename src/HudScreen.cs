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
	// held by the fire button of the view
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
		// a mission starts with fire let go and the modes off
		firePressed = false;
		hudScan.isActive = false;
		hudPointShooting.isMarking = false;
		Button("FireButton").onPress = pressed => firePressed = pressed;
		Button("ScanButton").onClick = OnScanButtonClick;
		Button("PointShootingButton").onClick = OnPointShootingButtonClick;
		Button("ChangeCoverLeftButton").onClick = OnChangeCoverLeftButtonClick;
		Button("ChangeCoverRightButton").onClick = OnChangeCoverRightButtonClick;
		Button("LeftTouchZone").onPress = hudTouch.OnLeftZonePress;
		Button("LeftTouchZone").onDrag = hudTouch.OnLeftZoneDrag;
		Button("RightTouchZone").onPress = hudTouch.OnRightZonePress;
		Button("RightTouchZone").onDrag = hudTouch.OnRightZoneDrag;
		_hiders.Clear();
		gameObject.SetActive(true);
	}

	private UIBaseButton Button(string name)
	{
		return Util.FindChildInHierarchy(gameObject, name).GetComponent<UIBaseButton>();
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
		return firePressed;
	}

	// aiming is holding fire, or touching the enabled right zone
	public bool IsPlayerAiming()
	{
		return IsFireButtonPressed() || (hudTouch.isRightZoneEnabled && hudTouch.isRightZonePressed);
	}

	public Vector3 GetSightViewportPosition()
	{
		return sightViewportPosition;
	}

	// The living enemy that the sight ray meets first (past the player), and where.
	public Character EnemyUnderSight(out RaycastHit hit)
	{
		Ray ray = Scene.Camera.camera.ViewportPointToRay(sightViewportPosition);
		hit = new RaycastHit();
		hit.distance = Mathf.Infinity;
		foreach (RaycastHit h in Physics.RaycastAll(ray.origin, ray.direction, Scene.MainCamera.far, Const.MaskHitByProjectile))
		{
			if (h.distance < hit.distance && Util.FindComponentUpwards<Player>(h.collider.gameObject) == null)
			{
				hit = h;
			}
		}
		Character enemy = hit.collider ? Util.FindComponentUpwards<Character>(hit.collider.gameObject) : null;
		return enemy != null && enemy.IsEnemy() && enemy.IsAlive() ? enemy : null;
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

	// buttons

	private void OnScanButtonClick()
	{
		hudScan.Switch();
	}

	private void OnPointShootingButtonClick()
	{
		hudPointShooting.Switch();
	}

	private void OnChangeCoverLeftButtonClick()
	{
		ChangeCover(-1);
	}

	private void OnChangeCoverRightButtonClick()
	{
		ChangeCover(1);
	}

	// Moves the player to the next cover on the left (-1) or the right (1) of the one it is in;
	// the player's covers are sorted left to right.
	public void ChangeCover(int step)
	{
		if (player == null)
		{
			return;
		}
		int index = player.covers.IndexOf(player.GetCoverAny());
		if (index >= 0 && index + step >= 0 && index + step < player.covers.Count)
		{
			player.MoveToCover(player.covers[index + step]);
		}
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
