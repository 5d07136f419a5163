using System;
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
		Button("RepairButton").onClick = OnRepairButtonClick;
		Button("DroneButton").onClick = OnDroneButtonClick;
		Button("PulseWallButton").onClick = OnPulseWallButtonClick;
		Button("DefenseFieldButton").onClick = OnDefenseFieldButtonClick;
		Button("HostileResponseButton").onClick = OnHostileResponseButtonClick;
		Button("RocketStrikeButton").onClick = OnRocketStrikeButtonClick;
		Button("GoldenDronesButton").onClick = OnGoldenDronesButtonClick;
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
		ShowConsumables();
		ShowSuitAbilities();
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

	// switching a mode on uses up one of its consumable
	private void OnScanButtonClick()
	{
		if (hudScan.isActive || Consume("scan"))
		{
			hudScan.Switch();
		}
	}

	private void OnPointShootingButtonClick()
	{
		if (hudPointShooting.isMarking || Consume("pointShooting"))
		{
			hudPointShooting.Switch();
		}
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
	// the player's covers are sorted left to right. The defense field holds the player in place,
	// as it hides the cover buttons.
	public void ChangeCover(int step)
	{
		if (player == null || player.IsDefenseFieldActive())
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

	// consumables and the suit's abilities

	// the consumable each button uses up; the button's "Count" label shows how many are left
	private static readonly Dictionary<string, string> _consumableButtons = new Dictionary<string, string>
	{
		{ "RepairButton", "medkit" },
		{ "DroneButton", "drone" },
		{ "ScanButton", "scan" },
		{ "PointShootingButton", "pointShooting" },
	};

	// the pulse wall's reach: it starts at the camera and runs past the farthest covers
	private const float PulseWallBaseRadius = 1;
	private const float PulseWallMaxRadius = 40;

	private readonly Dictionary<string, CountdownTimer> _cooldowns = new Dictionary<string, CountdownTimer>();

	private void OnRepairButtonClick()
	{
		Consume("medkit");
	}

	private void OnDroneButtonClick()
	{
		Consume("drone");
	}

	// Uses one of the item; none left (or no player), it is refused.
	private bool Consume(string item)
	{
		bool used = player != null && player.Consume(item);
		ShowConsumables();
		return used;
	}

	private void ShowConsumables()
	{
		foreach (var button in _consumableButtons)
		{
			GameObject go = Util.FindChildInHierarchy(gameObject, button.Key);
			Transform count = go ? go.transform.Find("Count") : null;
			if (count)
			{
				count.GetComponent<UILabel>().text = Singleton.playerInfo.consumables.GetConsumableCount(button.Value).ToString();
			}
		}
	}

	private void ShowSuitAbilities()
	{
		var suit = player.costumeData.upgradeSumNode;
		_cooldowns.Clear();
		SetVisible("PulseWallButton", suit.pulseWallUnlock > 0);
		SetVisible("DefenseFieldButton", suit.defenseField > 0);
		SetVisible("HostileResponseButton", suit.hostileResponse > 0);
		SetVisible("RocketStrikeButton", suit.rocketStrikeUnlock > 0);
		SetVisible("GoldenDronesButton", suit.goldenDrones > 0);
	}

	private void OnPulseWallButtonClick()
	{
		var suit = player.costumeData.upgradeSumNode;
		Activate("PulseWallButton", suit.pulseWallCooldown, () => player.ActivatePulseWall(PulseWallBaseRadius, suit.pulseWallMovingSpeed, PulseWallMaxRadius,
			suit.pulseWallCoversDamage, suit.pulseWallEnemiesDamage, suit.pulseWallDestructiblesDamage, suit.pulseWallColorIndex));
	}

	private void OnDefenseFieldButtonClick()
	{
		var suit = player.costumeData.upgradeSumNode;
		Activate("DefenseFieldButton", suit.defenseFieldCooldown, () => player.ActivateDefenseField(suit.defenseFieldDuration, suit.defenseFieldHP));
	}

	private void OnHostileResponseButtonClick()
	{
		var suit = player.costumeData.upgradeSumNode;
		Activate("HostileResponseButton", suit.hostileResponseCooldown, () => player.ActivateHostileResponse(suit.hostileResponseDuration,
			suit.hostileResponseDamageVsEnemies, suit.hostileResponseDamageVsCovers));
	}

	// the launcher's damage, plus the suit's, per rocket; the suit's rockets are shared out over its targets
	private void OnRocketStrikeButtonClick()
	{
		var suit = player.costumeData.upgradeSumNode;
		var launcher = Singleton.data.weapons["RocketStrikeLauncher"] as LauncherData;
		Activate("RocketStrikeButton", suit.rocketStrikeCooldown, () => player.ActivateRocketStrike(launcher.damage,
			Mathf.Max(1, suit.rocketStrikeRocketsCount / Mathf.Max(1, suit.rocketStrikeTargetsCount))));
	}

	// a golden drone: the player's drone with the suit's damage bonus (a percentage) and its ammo, if any
	private void OnGoldenDronesButtonClick()
	{
		var suit = player.costumeData.upgradeSumNode;
		Activate("GoldenDronesButton", suit.goldenDronesCooldown, () => Drone.Launch(1 + suit.goldenDronesDamageMod / 100,
			suit.goldenDronesAmmoType > 0 ? (WeaponData.AmmoType?)suit.goldenDronesAmmoType : null));
	}

	// An ability is refused while its cooldown runs; activated, its cooldown starts.
	private void Activate(string button, float cooldown, Action activate)
	{
		CountdownTimer timer;
		if (player == null || !player.IsAlive() || (_cooldowns.TryGetValue(button, out timer) && timer.IsRunning()))
		{
			return;
		}
		activate();
		_cooldowns[button] = new CountdownTimer(cooldown);
	}

	// an ability button's "Cooldown" label shows the seconds of its cooldown left
	void Update()
	{
		foreach (var cooldown in _cooldowns)
		{
			Transform label = Util.FindChildInHierarchy(gameObject, cooldown.Key).transform.Find("Cooldown");
			label.GetComponent<UILabel>().text = cooldown.Value.IsRunning() ? Mathf.CeilToInt(cooldown.Value.TimeLeft()).ToString() : string.Empty;
		}
	}
}
