/*
 * Drives the home map camera. Each LateUpdate eases a stored pose toward an anchor transform and
 * subtracts a smoothed drag offset. While enabled, its GameObject is NGUI's generic event handler,
 * so every press and drag reaches OnPress and OnDrag. ProcessTouch accumulates the drag delta, the
 * time and a mean speed. On release, a long, fast horizontal drag raises onChangeTier, and onPress
 * forwards every press state.
 */
using System;
using UnityEngine;

public class HomeMapCamera : MonoBehaviour
{
	public PostProcessManager postProcessManager { get; private set; }
	public float positionDamping = 10;
	public float rotationDamping = 10;
	public float shiftDamping = 10;
	public Action<bool> onPress;
	public Action<int> onChangeTier;
	
	public float changeTierDragThreshold = 0.1f;
	public float maxDrag = 1.0f;
	
	private const float minDragToChangeTier = 50f;
	
	public float dragSensitivity = 1.0f;
	public bool dragEnabled = true;
	
	private Transform _anchor;
	private Vector2 _screenPointToLocal;
	private float _lastTouchTime;
	private Vector2 _lastTouchPos;
	private float _dragTime;
	private Vector3 _shiftSmoothed;
	
	private Vector2 _dragSpeedMean;
	private int _dragSpeedN;
	private Vector2 _dragDelta;

	private Vector3 _position;
	private Quaternion _rotation;

	private bool _temp;

	void Awake()
	{
		// Both axes use the same pixel-to-local factor, applied with Vector2.Scale.
		_screenPointToLocal = new Vector2(UIUtil.PixelsToLocal(), UIUtil.PixelsToLocal());
		
		_position = transform.position;
		_rotation = transform.rotation;
		
		// The camera anchors to itself until SetAnchor is called, and after that the stored pose
		// chases the new anchor.
		_anchor = transform;
		
		postProcessManager = GetComponentInChildren<PostProcessManager>();
		postProcessManager.enabled = Singleton.quality.PostEffects;
	}

	public void SetAnchor(Transform anchor) {
		_anchor = anchor;
	}

	void LateUpdate() {
		// With damping 10 at 60 fps, each frame covers about one sixth of the remaining distance.
		// Lerp clamps the factor to 1.
		_position = Vector3.Lerp(_position, _anchor.position, Time.deltaTime * positionDamping);
		_rotation = Quaternion.Lerp(_rotation, _anchor.rotation, Time.deltaTime * rotationDamping);
			
		// The offset is clamped after sensitivity, so a drag of 3 with sensitivity 1 and maxDrag 1
		// gives 1.
		float deltaX = Mathf.Clamp(_dragDelta.x * dragSensitivity, -maxDrag, maxDrag);
		float deltaZ = Mathf.Clamp(_dragDelta.y * dragSensitivity, -maxDrag, maxDrag);
		
		Vector3 shift = transform.right * deltaX + transform.up * deltaZ;
		
		_shiftSmoothed = Vector3.Lerp(_shiftSmoothed, shift, Time.deltaTime * shiftDamping);
		
		// The offset is subtracted from the eased position, so the map moves opposite to the
		// camera shift.
		transform.position = _position - _shiftSmoothed;
		transform.rotation = _rotation;
	}
	
	public bool InMove()
	{
		return !Mathf.Approximately(_position.x, _anchor.position.x)
			|| !Mathf.Approximately(_position.y, _anchor.position.y)
			|| !Mathf.Approximately(_position.z, _anchor.position.z);
	}
	
	// UICamera Events

	void OnEnable()
	{
		UICamera.genericEventHandler = this.gameObject;
	}

	void OnDisable()
	{
		UICamera.genericEventHandler = null;
	}
	
	void OnPress(bool isPressed)
	{
		if (isPressed) {
			ProcessTouch(true);
		} else {
			float curSpeed = _dragDelta.magnitude / _dragTime;
			
			// A tier change needs three things: the mean horizontal speed over the threshold, a
			// drag longer than 50 local units, and a listener outside the tutorial. A rightward
			// drag gives -1 and a leftward drag gives +1.
			if (Mathf.Abs(_dragSpeedMean.x) > changeTierDragThreshold
				&& _dragDelta.magnitude > minDragToChangeTier
				&& onChangeTier != null && !Tutorial.IsRunning()) {
				onChangeTier(_dragSpeedMean.x > 0 ? -1 : 1);
			}
			
			// The accumulators are cleared on release, so LateUpdate eases the shift back to zero.
			_dragSpeedMean = Vector2.zero;
			_dragSpeedN = 0;
			_dragDelta = Vector2.zero;
		}
		
		if (onPress != null) {
			onPress(isPressed);
		}
	}

	void OnDrag(Vector2 drag) {
		ProcessTouch(false);
	}
	
	private void ProcessTouch(bool first)
	{
		UICamera.MouseOrTouch touch = UICamera.currentTouch;
		
		Vector2 touchPosLocal = Vector2.Scale(touch.pos, _screenPointToLocal);
		
		float time = TimeControl.realTime;
		float dt = time - _lastTouchTime;
		
		// A first touch, or any touch while dragging is disabled, clears the accumulators, so no
		// shift builds up.
		if (first || !dragEnabled) {
			_dragSpeedMean = Vector2.zero;
			_dragSpeedN = 0;
			_dragDelta = Vector2.zero;
			_dragTime = 0;
			
			_temp = false;
		} else {
			Vector2 deltaAbs = touchPosLocal - _lastTouchPos;
			Vector2 dragSpeed = deltaAbs / dt;
			
			// Running mean of speeds: a mean of (10,0) over 2 samples plus a new sample of (40,0)
			// gives (10*2+40)/3 = (20,0).
			_dragSpeedMean = (_dragSpeedMean * _dragSpeedN + dragSpeed) / (_dragSpeedN + 1);
			_dragSpeedN ++;
			_dragDelta += deltaAbs;
			_dragTime += dt;
		}
		
		_lastTouchPos = touchPosLocal;
		_lastTouchTime = time;
	}
}
