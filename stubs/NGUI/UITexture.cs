// Stand-in for NGUI's UITexture: keeps its texture, material and UV rectangle.
using UnityEngine;

public class UITexture : UIWidget
{
	[SerializeField] Texture mTexture;
	[SerializeField] Rect mRect = new Rect(0f, 0f, 1f, 1f);

	public Texture mainTexture
	{
		get { return mTexture; }
		set { if (mTexture != value) { mTexture = value; MarkAsChanged(); } }
	}

	public Rect uvRect
	{
		get { return mRect; }
		set { mRect = value; MarkAsChanged(); }
	}
}
