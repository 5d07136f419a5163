// Stand-in for NGUI's UIPanel: a group of widgets with an alpha and a clipping rectangle
// (clipRange = centre x, centre y, width, height in the panel's local space; clipSoftness at the edges).
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public enum Clipping { None, SoftClip }

	[SerializeField] float mAlpha = 1f;
	[SerializeField] Clipping mClipping = Clipping.None;
	[SerializeField] Vector4 mClipRange = Vector4.zero;
	[SerializeField] Vector2 mClipSoftness = new Vector2(40f, 40f);

	public float alpha { get { return mAlpha; } set { mAlpha = Mathf.Clamp01(value); } }
	public Clipping clipping { get { return mClipping; } set { mClipping = value; } }
	public Vector4 clipRange { get { return mClipRange; } set { mClipRange = value; } }
	public Vector2 clipSoftness { get { return mClipSoftness; } set { mClipSoftness = value; } }

	// A drawing library would rebuild its draw calls here; nothing is drawn.
	public void Refresh() { }

	// The offset that moves the rectangle min..max (panel space) inside the clipping area.
	public Vector3 CalculateConstrainOffset(Vector2 min, Vector2 max)
	{
		float hx = mClipRange.z * 0.5f, hy = mClipRange.w * 0.5f;
		Vector2 minArea = new Vector2(mClipRange.x - hx, mClipRange.y - hy);
		Vector2 maxArea = new Vector2(mClipRange.x + hx, mClipRange.y + hy);
		if (mClipping == Clipping.SoftClip)
		{
			minArea.x += mClipSoftness.x; minArea.y += mClipSoftness.y;
			maxArea.x -= mClipSoftness.x; maxArea.y -= mClipSoftness.y;
		}
		float contentX = max.x - min.x, contentY = max.y - min.y;
		float areaX = maxArea.x - minArea.x, areaY = maxArea.y - minArea.y;
		if (contentX > areaX) { float d = contentX - areaX; minArea.x -= d; maxArea.x += d; }
		if (contentY > areaY) { float d = contentY - areaY; minArea.y -= d; maxArea.y += d; }
		Vector3 offset = Vector3.zero;
		if (min.x < minArea.x) offset.x += minArea.x - min.x;
		if (max.x > maxArea.x) offset.x -= max.x - maxArea.x;
		if (min.y < minArea.y) offset.y += minArea.y - min.y;
		if (max.y > maxArea.y) offset.y -= max.y - maxArea.y;
		return offset;
	}
}
