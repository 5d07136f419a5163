using UnityEngine;

/// <summary>
/// The shop's 3D preview: a camera looking at the "Model" child, where the selected item's model is
/// put. Dragging over its collider turns the model.
/// </summary>
public class ShopModelCamera : MonoBehaviour
{
	public float rotateSpeed = 0.5f;

	private Transform _modelRoot;
	private GameObject _model;

	public new Camera camera
	{
		get { return GetComponent<Camera>(); }
	}

	public new Collider collider
	{
		get { return GetComponent<Collider>(); }
	}

	void Awake()
	{
		// Without a "Model" child the model goes under the camera itself.
		_modelRoot = transform.Find("Model");
		if (_modelRoot == null)
		{
			_modelRoot = transform;
		}
	}

	public void EnableCollider(bool on)
	{
		collider.enabled = on;
	}

	/// <summary>
	/// Null clears the preview.
	/// </summary>
	public void SetModel(WeaponData data)
	{
		SetModel(data != null ? Util.LoadFromResourcesOrBundles<GameObject>("Assets/Weapons/Models/Bundles", data.modelPath) : null);
	}

	public void SetModel(CostumeData data)
	{
		SetModel(data != null ? Util.LoadFromResourcesOrBundles<GameObject>("Assets/Costumes/Models/Bundles", data.id) : null);
	}

	/// <summary>
	/// An empty path clears the preview; the model is placed, turned and tinted as given.
	/// </summary>
	public void SetModelFromResource(string path, Vector3 pos, Vector3 rot, Color color)
	{
		SetModel(string.IsNullOrEmpty(path) ? null : Resources.Load(path) as GameObject);
		if (_model == null)
		{
			return;
		}
		_model.transform.localPosition = pos;
		_model.transform.localEulerAngles = rot;
		foreach (var r in _model.GetComponentsInChildren<Renderer>(true))
		{
			r.material.color = color;
		}
	}

	private void SetModel(GameObject prefab)
	{
		if (_model != null)
		{
			Destroy(_model);
			_model = null;
		}
		if (prefab == null)
		{
			return;
		}
		_model = Instantiate(prefab) as GameObject;
		Util.SetParentAndReset(_model.transform, _modelRoot);
		Util.SetLayer(_model, gameObject.layer);
	}

	void OnDrag(Vector2 delta)
	{
		if (_model != null)
		{
			_model.transform.Rotate(0f, -delta.x * rotateSpeed, 0f, Space.World);
		}
	}
}
