using UnityEngine;

/// <summary>
/// Added to the UI camera on a screen switch: the camera takes no touches for a few updates, so a
/// tap does not carry over to the new screen, then this component removes itself.
/// </summary>
public class UICameraInputDisableOnFewUpdates : MonoBehaviour
{
	public int updates = 3;

	private UICamera _uiCamera;

	void Awake()
	{
		_uiCamera = GetComponent<UICamera>();
		_uiCamera.enabled = false;
	}

	void Update()
	{
		if (--updates > 0)
			return;

		// Another switch during the wait added its own component; the last to finish turns input
		// back on.
		if (System.Array.TrueForAll(GetComponents<UICameraInputDisableOnFewUpdates>(), c => c.updates <= 0))
			_uiCamera.enabled = true;
		Destroy(this);
	}
}
