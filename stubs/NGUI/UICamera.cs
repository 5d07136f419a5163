// Stand-in for NGUI's UICamera: the UI's input dispatcher. No screen is read; the host and tests
// deliver touches with Tap(go) (OnPress(true), OnPress(false), OnClick, as a touch on the object would),
// Press(go, down) (a touch held on the object and lifted later, no click) and Drag(go, delta) (a held
// touch moves; one not held is put down, moved and lifted). Events also go to genericEventHandler.
// Touches are ignored while no enabled UICamera has useTouch on.
using System.Collections.Generic;
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
	}

	static readonly List<UICamera> mList = new List<UICamera>();

	public static MouseOrTouch currentTouch;
	public static Camera currentCamera;
	public static GameObject genericEventHandler;

	public bool useTouch = true;

	Camera mCam;

	public Camera cachedCamera
	{
		get { if (mCam == null) mCam = GetComponent<Camera>(); return mCam; }
	}

	void Awake() { mList.Add(this); }
	void OnDestroy() { mList.Remove(this); }

	static UICamera Receiver()
	{
		foreach (UICamera c in mList)
			if (c != null && c.enabled && c.gameObject.activeInHierarchy && c.useTouch) return c;
		return null;
	}

	// Sends the message to the object and to the generic event handler, as NGUI does.
	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
		if (genericEventHandler != null && genericEventHandler != go)
			genericEventHandler.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}

	static bool CanReceive(GameObject go)
	{
		if (go == null || !go.activeInHierarchy) return false;
		Collider col = go.GetComponent<Collider>();
		return col == null || col.enabled;
	}

	static bool Begin(GameObject go, Vector2 screenPos)
	{
		UICamera cam = Receiver();
		if (cam == null || !CanReceive(go)) return false;
		currentCamera = cam.cachedCamera;
		currentTouch = new MouseOrTouch { pos = screenPos };
		return true;
	}

	// The object's position on screen, where a finger touching it would be.
	static Vector2 ScreenPos(GameObject go)
	{
		UICamera cam = Receiver();
		if (cam == null || cam.cachedCamera == null || go == null) return Vector2.zero;
		Vector3 p = cam.cachedCamera.WorldToScreenPoint(go.transform.position);
		return new Vector2(p.x, p.y);
	}

	// Host/test helper: taps the object. Returns false when UI input is off or the object cannot be hit.
	public static bool Tap(GameObject go) { return Tap(go, ScreenPos(go)); }

	// Host/test helper: a touch put down on the object (down) or lifted from it (no click).
	public static bool Press(GameObject go, bool down)
	{
		Vector2 pos;
		if (!mHeld.TryGetValue(go, out pos)) pos = ScreenPos(go);
		if (down == mHeld.ContainsKey(go)) return false;
		// a touch held on an object hidden since is lifted all the same, with nothing told
		if (!down) mHeld.Remove(go);
		if (!Begin(go, pos)) return !down;
		if (down) mHeld[go] = pos;
		Notify(go, "OnPress", down);
		currentTouch = null;
		return true;
	}

	static readonly Dictionary<GameObject, Vector2> mHeld = new Dictionary<GameObject, Vector2>();

	static bool Tap(GameObject go, Vector2 screenPos)
	{
		if (!Begin(go, screenPos)) return false;
		Notify(go, "OnPress", true);
		Notify(go, "OnPress", false);
		Notify(go, "OnClick", null);
		currentTouch = null;
		return true;
	}

	// Host/test helper: a touch held on the object moves by delta (screen pixels); one not held is put
	// down on it, moved and lifted.
	public static bool Drag(GameObject go, Vector2 delta)
	{
		Vector2 pos;
		if (!mHeld.TryGetValue(go, out pos)) return Drag(go, ScreenPos(go), delta);
		if (!Begin(go, pos + delta)) return false;
		mHeld[go] = pos + delta;
		Notify(go, "OnDrag", delta);
		currentTouch = null;
		return true;
	}

	static bool Drag(GameObject go, Vector2 screenPos, Vector2 delta)
	{
		if (!Begin(go, screenPos)) return false;
		Notify(go, "OnPress", true);
		currentTouch.pos = screenPos + delta;
		Notify(go, "OnDrag", delta);
		Notify(go, "OnPress", false);
		currentTouch = null;
		return true;
	}
}
