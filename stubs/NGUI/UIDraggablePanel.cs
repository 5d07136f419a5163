// Stand-in for NGUI's UIDraggablePanel: scrolls a clipped UIPanel on the same object by moving the
// panel's transform and shifting its clipping rectangle the other way. No momentum or springs run.
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public class UIDraggablePanel : MonoBehaviour
{
	public Vector3 scale = new Vector3(1f, 0f, 0f);
	public Vector2 relativePositionOnReset = Vector2.zero;
	// Dragging does nothing while the content fits inside the clipping area.
	public bool disableDragIfFits = false;
	public Vector3 currentMomentum = Vector3.zero;

	UIPanel mPanel;

	UIPanel panel
	{
		get { if (mPanel == null) mPanel = GetComponent<UIPanel>(); return mPanel; }
	}

	// Bounds of all widgets under the panel, in the panel's local space.
	public Bounds bounds
	{
		get
		{
			Transform root = transform;
			bool any = false;
			Vector3 min = Vector3.zero, max = Vector3.zero;
			foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
			{
				foreach (Vector3 wc in w.worldCorners)
				{
					Vector3 p = root.InverseTransformPoint(wc);
					if (!any) { min = max = p; any = true; }
					else { min = Vector3.Min(min, p); max = Vector3.Max(max, p); }
				}
			}
			Bounds b = new Bounds(min, Vector3.zero);
			b.Encapsulate(max);
			return b;
		}
	}

	public void DisableSpring() { }

	public bool shouldMove
	{
		get
		{
			if (!disableDragIfFits) return true;
			Bounds b = bounds;
			Vector4 cr = panel.clipRange;
			return (scale.x != 0f && b.size.x > cr.z) || (scale.y != 0f && b.size.y > cr.w);
		}
	}

	public void MoveRelative(Vector3 relative)
	{
		transform.localPosition += relative;
		Vector4 cr = panel.clipRange;
		cr.x -= relative.x;
		cr.y -= relative.y;
		panel.clipRange = cr;
	}

	// Scrolls to a relative position: 0,0 shows the top-left of the content, 1,1 the bottom-right.
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		Bounds b = bounds;
		if (b.min.x == b.max.x || b.min.y == b.max.y) return;
		Vector4 cr = panel.clipRange;
		float hx = cr.z * 0.5f, hy = cr.w * 0.5f;
		float left = b.min.x + hx, right = b.max.x - hx;
		float bottom = b.min.y + hy, top = b.max.y - hy;
		if (panel.clipping == UIPanel.Clipping.SoftClip)
		{
			left -= panel.clipSoftness.x; right += panel.clipSoftness.x;
			bottom -= panel.clipSoftness.y; top += panel.clipSoftness.y;
		}
		float ox = Mathf.Lerp(left, right, x);
		float oy = Mathf.Lerp(top, bottom, y);
		if (!updateScrollbars)
		{
			Vector3 pos = transform.localPosition;
			if (scale.x != 0f) pos.x += cr.x - ox;
			if (scale.y != 0f) pos.y += cr.y - oy;
			transform.localPosition = pos;
		}
		if (scale.x != 0f) cr.x = ox;
		if (scale.y != 0f) cr.y = oy;
		panel.clipRange = cr;
	}

	public void ResetPosition()
	{
		currentMomentum = Vector3.zero;
		SetDragAmount(relativePositionOnReset.x, relativePositionOnReset.y, false);
	}
}
