using UnityEngine;

/// <summary>
/// Keeps this object at a side (or corner, or the centre) of a widget, shifted by offset; it
/// follows the widget every frame as it moves or resizes.
/// </summary>
public class UIAnchorCustom : MonoBehaviour
{
	public enum Side
	{
		BottomLeft,
		Left,
		TopLeft,
		Top,
		TopRight,
		Right,
		BottomRight,
		Bottom,
		Center
	}

	public Side side = Side.Center;
	public UIWidget widgetContainer;
	public Vector2 offset;

	protected void Update()
	{
		Apply();
	}

	public void Apply()
	{
		if (widgetContainer == null)
			return;

		// A widget's size is its local scale; its pivot says where its position lies on it.
		Transform container = widgetContainer.cachedTransform;
		Vector2 size = container.localScale;
		Vector2 pivot = PivotPoint(widgetContainer.pivot);
		Vector2 point = SidePoint(side);
		Vector3 local = container.localPosition + new Vector3((point.x - pivot.x) * size.x, (point.y - pivot.y) * size.y, 0f);
		Vector3 world = container.parent != null ? container.parent.TransformPoint(local) : local;

		Vector3 position = transform.parent != null ? transform.parent.InverseTransformPoint(world) : world;
		position.x += offset.x;
		position.y += offset.y;
		position.z = transform.localPosition.z;
		transform.localPosition = position;
	}

	// Points on a unit box centred at 0: x and y from -0.5 to 0.5.
	private static Vector2 SidePoint(Side side)
	{
		switch (side)
		{
			case Side.BottomLeft: return new Vector2(-0.5f, -0.5f);
			case Side.Left: return new Vector2(-0.5f, 0f);
			case Side.TopLeft: return new Vector2(-0.5f, 0.5f);
			case Side.Top: return new Vector2(0f, 0.5f);
			case Side.TopRight: return new Vector2(0.5f, 0.5f);
			case Side.Right: return new Vector2(0.5f, 0f);
			case Side.BottomRight: return new Vector2(0.5f, -0.5f);
			case Side.Bottom: return new Vector2(0f, -0.5f);
			default: return Vector2.zero;
		}
	}

	private static Vector2 PivotPoint(UIWidget.Pivot pivot)
	{
		switch (pivot)
		{
			case UIWidget.Pivot.TopLeft: return SidePoint(Side.TopLeft);
			case UIWidget.Pivot.Top: return SidePoint(Side.Top);
			case UIWidget.Pivot.TopRight: return SidePoint(Side.TopRight);
			case UIWidget.Pivot.Left: return SidePoint(Side.Left);
			case UIWidget.Pivot.Right: return SidePoint(Side.Right);
			case UIWidget.Pivot.BottomLeft: return SidePoint(Side.BottomLeft);
			case UIWidget.Pivot.Bottom: return SidePoint(Side.Bottom);
			case UIWidget.Pivot.BottomRight: return SidePoint(Side.BottomRight);
			default: return Vector2.zero;
		}
	}
}
