/*
 * Creates a second camera that renders only the "Displacement" layer, hides that layer from the
 * camera on this object, and recopies the main camera's settings onto the second camera every late
 * update. When Singleton exists, its onCameraLateUpdate event drives the recopy and LateUpdate
 * skips it; otherwise LateUpdate drives it.
 */
using UnityEngine;

public class DisplacementCameraController : MonoBehaviourExt
{
	
	private Camera _camera;
	private Transform _cameraTransform;
	
	[SerializeField]
	private float _cameraDepth = -10;
	
	public static readonly Color CLEAR_COLOR = new Color(0.5019608f, 0.5019608f, 1f, 0f);

    public Camera camera { get { return _camera; } }

    /// <summary>
    /// True when the event drives refreshes, so LateUpdate does not copy a second time each frame.
    /// </summary>
    bool _hasRegisteredInGameCamera;

    public float cameraDepth { 
        get { return _cameraDepth; } 
        set { 
            if (_camera != null) {
                _camera.depth = value;
            }

            _cameraDepth = value; 
        } 
    }

	void Awake() {
		// _layer holds a bitmask, not a layer index; layer 8 gives 256.
		_layer = 1 << LayerMask.NameToLayer("Displacement");
		base.camera.cullingMask &= ~_layer;
		
		GameObject g = new GameObject("DisplacementCamera");
		_cameraTransform = g.transform;
		
		_camera = g.AddComponent<Camera>();
		SetupCamera(base.camera, _camera);

        if (Singleton.Exists()) {
            Singleton.events.onCameraLateUpdate += OnLateUpdate;
            _hasRegisteredInGameCamera = true;
        }
	}

    void OnDestroy() {
        if (Singleton.Exists()) {
            Singleton.events.onCameraLateUpdate -= OnLateUpdate;
        }
    }

	void SetupCamera( Camera source, Camera dest ) {
		// CopyFrom overwrites every setting, so the overrides below are reapplied on each refresh.
		dest.CopyFrom(source);
		dest.clearFlags = CameraClearFlags.SolidColor;
		dest.backgroundColor = CLEAR_COLOR;
		dest.cullingMask = _layer;
		dest.depth = _cameraDepth;
		// During Awake this is still null; a texture from SetTarget takes effect at the next
		// refresh.
		dest.targetTexture = _targetTexture;
	}
	
	int _layer;
	RenderTexture _targetTexture;
    void OnLateUpdate() {
        SetupCamera(Scene.MainCamera, _camera);
    }

	void LateUpdate() {
        if (_hasRegisteredInGameCamera) {
            return;
        }

        OnLateUpdate();
	}
	
	public void SetTarget( RenderTexture rt ) {
		_targetTexture = rt;
	}
	
	public void SetActive(bool active) {
		if (_camera != null) {
			_camera.enabled = active;
		}
	}
	
}
