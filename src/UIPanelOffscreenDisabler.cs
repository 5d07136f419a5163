using UnityEngine;

/// <summary>
/// On a clipping panel: widgets taken by Init are switched off while they lie outside the clip
/// area and back on when they scroll into it. Clear switches them all back on and forgets them.
/// </summary>
public class UIPanelOffscreenDisabler : MonoBehaviour
{
	private UIPanel _panel;
	private UIWidget[] _widgets = new UIWidget[0];

	public void Init()
	{
		Clear();
		_panel = GetComponent<UIPanel>();
		_widgets = GetComponentsInChildren<UIWidget>();
		LateUpdate();
	}

	public void Clear()
	{
		foreach (UIWidget widget in _widgets)
		{
			if (widget != null)
				widget.enabled = true;
		}
		_widgets = new UIWidget[0];
	}

	void LateUpdate()
	{
		if (_widgets.Length == 0)
			return;

		// clipRange is the visible area in the panel's space: centre (x, y), size (z, w).
		Vector4 clip = _panel.clipRange;
		Transform panelTransform = _panel.transform;
		foreach (UIWidget widget in _widgets)
		{
			if (widget == null)
				continue;
			Vector3 position = panelTransform.InverseTransformPoint(widget.cachedTransform.position);
			// A widget's local scale is its size, so its unit corner gives half its extent.
			Vector3 halfSize = panelTransform.InverseTransformPoint(widget.cachedTransform.TransformPoint(new Vector3(0.5f, 0.5f, 0f))) - position;
			widget.enabled = Mathf.Abs(position.x - clip.x) <= clip.z / 2f + Mathf.Abs(halfSize.x)
				&& Mathf.Abs(position.y - clip.y) <= clip.w / 2f + Mathf.Abs(halfSize.y);
		}
	}
}
