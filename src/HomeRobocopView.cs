using UnityEngine;

/// <summary>
/// The character view of the home scene: the character model, its camera and the back panel behind
/// it. The home screen slides its panels away by the shift vectors and moves the camera to the
/// full-view anchor after TimeBeforeHideAll idle seconds (when enabledFullRobocop is set).
/// </summary>
public class HomeRobocopView : MonoBehaviour
{
	/// <summary>
	/// The character camera; Toggle switches it on or off.
	/// </summary>
	public class RobocopCamera : MonoBehaviour
	{
		public void Toggle(bool on)
		{
			GetComponent<Camera>().enabled = on;
		}
	}

	public static bool enabledFullRobocop = true;

	public float TimeBeforeHideAll = 30f;
	public Vector2 leftShift = new Vector2(-800f, 0f);
	public Vector2 rightShift = new Vector2(800f, 0f);
	public Vector2 downShift = new Vector2(0f, -400f);
	public Vector2 upShift = new Vector2(0f, 300f);

	public RobocopCamera robocopCamera;
	public UIPanel backPanel;
	public GameObject model;
	public Transform normalCameraAnchor;
	public Transform fullCameraAnchor;

	public void ShowRobocop(bool show)
	{
		model.SetActive(show);
	}

	/// <summary>
	/// normal is the camera place beside the home panels; otherwise the full-view place.
	/// </summary>
	public void SetCameraPos(bool normal)
	{
		var anchor = normal ? normalCameraAnchor : fullCameraAnchor;
		robocopCamera.transform.position = anchor.position;
		robocopCamera.transform.rotation = anchor.rotation;
	}
}
