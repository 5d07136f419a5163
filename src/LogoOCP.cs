using UnityEngine;

/// <summary>
/// The 3D company logo on the shop's welcome block, seen by its own camera. PlayRotation spins it
/// rotatesCount full turns at rotateAnimSpeed turns a second, again and again while rotaionLoop
/// is set; the smoke under it can be switched on and off.
/// </summary>
public class LogoOCP : NUIElement
{
	public float rotateAnimSpeed = 1f;
	public int rotatesCount = 1;
	public bool rotaionLoop;

	private Camera _logoCamera;
	private Transform _logo;
	private GameObject _smoke;
	private float _turnsLeft;

	public Camera logoCamera
	{
		get { return _logoCamera; }
	}

	void Awake()
	{
		GetComponent(ref _logoCamera, "Camera");
		GetComponent(ref _logo, "Camera/Logo");
		_smoke = Util.FindChild(this, "Camera/Smoke");
	}

	/// <summary>
	/// Places the logo in front of its camera.
	/// </summary>
	public void SetLogoPos(float x, float y, float z)
	{
		_logo.localPosition = new Vector3(x, y, z);
	}

	public void ToggleSmoke(bool on)
	{
		_smoke.SetActive(on);
	}

	public void PlayRotation()
	{
		_turnsLeft = rotatesCount;
		_logo.localRotation = Quaternion.identity;
	}

	void Update()
	{
		if (_turnsLeft <= 0f)
		{
			return;
		}
		float turns = Mathf.Min(_turnsLeft, rotateAnimSpeed * Time.deltaTime);
		_logo.Rotate(0f, turns * 360f, 0f);
		_turnsLeft -= turns;
		if (_turnsLeft <= 0f && rotaionLoop)
		{
			PlayRotation();
		}
	}
}
