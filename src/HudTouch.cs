using UnityEngine;

// The HUD's touch zones: the left one moves between covers (a swipe to the left or the right),
// the right one aims (the player aims while a touch is on it, and its drag moves the sight); the
// tutorial switches them off.
public class HudTouch : MonoBehaviour
{
	public bool isLeftZoneEnabled = true;
	public bool isRightZoneEnabled = true;

	public bool isRightZonePressed { get; private set; }

	private HudScreen _hud;
	private float _leftDragX;

	void Awake()
	{
		_hud = GetComponent<HudScreen>();
	}

	public void OnRightZonePress(bool pressed)
	{
		bool lifted = isRightZonePressed && !pressed;
		isRightZonePressed = pressed;
		if (lifted && isRightZoneEnabled)
		{
			_hud.hudPointShooting.MarkPoint();
		}
	}

	// The sight moves by the drag's share of the screen, times the sensitivity of the settings.
	public void OnRightZoneDrag(Vector2 delta)
	{
		if (!isRightZoneEnabled || !isRightZonePressed)
		{
			return;
		}
		float sensitivity = Singleton.settings.GetCameraSensitivity();
		Vector3 sight = _hud.sightViewportPosition;
		sight.x = Mathf.Clamp01(sight.x + delta.x / Screen.width * sensitivity);
		sight.y = Mathf.Clamp01(sight.y + delta.y / Screen.height * sensitivity);
		_hud.sightViewportPosition = sight;
	}

	public void OnLeftZonePress(bool pressed)
	{
		if (!pressed && isLeftZoneEnabled && _leftDragX != 0)
		{
			_hud.ChangeCover(_leftDragX < 0 ? -1 : 1);
		}
		_leftDragX = 0;
	}

	public void OnLeftZoneDrag(Vector2 delta)
	{
		_leftDragX += delta.x;
	}
}
