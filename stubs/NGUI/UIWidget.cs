// Stand-in for NGUI's UIWidget (the UI library's base drawable): keeps colour/alpha, depth, pivot and
// material. Its size is its transform's local scale, as in the NGUI version the game uses. Nothing is drawn.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

	[SerializeField] protected Color mColor = Color.white;
	[SerializeField] protected Pivot mPivot = Pivot.Center;
	[SerializeField] protected int mDepth = 0;
	[SerializeField] protected Material mMat;

	Transform mTrans;

	public Color color
	{
		get { return mColor; }
		set { if (mColor != value) { mColor = value; MarkAsChanged(); } }
	}

	public float alpha
	{
		get { return mColor.a; }
		set { Color c = mColor; c.a = value; color = c; }
	}

	public Pivot pivot
	{
		get { return mPivot; }
		set { if (mPivot != value) { mPivot = value; MarkAsChanged(); } }
	}

	public int depth
	{
		get { return mDepth; }
		set { if (mDepth != value) { mDepth = value; MarkAsChanged(); } }
	}

	public virtual Material material
	{
		get { return mMat; }
		set { if (mMat != value) { mMat = value; MarkAsChanged(); } }
	}

	public Transform cachedTransform
	{
		get { if (mTrans == null) mTrans = transform; return mTrans; }
	}

	// A drawing library would rebuild the geometry here; nothing is drawn.
	public virtual void MarkAsChanged() { }

	// The widget's size in its own units before its transform scale (one unit square by default).
	public virtual Vector2 relativeSize { get { return Vector2.one; } }

	// Where the widget's top-left corner lies from its pivot, in relative units (x 0..-1, y 0..1).
	public Vector2 pivotOffset
	{
		get
		{
			Vector2 v = Vector2.zero;
			if (mPivot == Pivot.Top || mPivot == Pivot.Center || mPivot == Pivot.Bottom) v.x = -0.5f;
			else if (mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight) v.x = -1f;
			if (mPivot == Pivot.Left || mPivot == Pivot.Center || mPivot == Pivot.Right) v.y = 0.5f;
			else if (mPivot == Pivot.BottomLeft || mPivot == Pivot.Bottom || mPivot == Pivot.BottomRight) v.y = 1f;
			return v;
		}
	}

	// The four corners in the widget's local space: bottom-left, top-left, top-right, bottom-right.
	public Vector3[] localCorners
	{
		get
		{
			Vector2 size = relativeSize;
			Vector2 po = pivotOffset;
			float x0 = po.x * size.x, y1 = po.y * size.y;
			float x1 = x0 + size.x, y0 = y1 - size.y;
			return new Vector3[] { new Vector3(x0, y0, 0f), new Vector3(x0, y1, 0f), new Vector3(x1, y1, 0f), new Vector3(x1, y0, 0f) };
		}
	}

	// The corners in world space.
	public Vector3[] worldCorners
	{
		get
		{
			Vector3[] c = localCorners;
			for (int i = 0; i < 4; i++) c[i] = cachedTransform.TransformPoint(c[i]);
			return c;
		}
	}
}
