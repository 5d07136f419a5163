// Stand-in for NGUI's UISprite: keeps its atlas and sprite name.
using UnityEngine;

public class UISprite : UIWidget
{
	[SerializeField] UIAtlas mAtlas;
	[SerializeField] string mSpriteName = "";

	public UIAtlas atlas
	{
		get { return mAtlas; }
		set { if (mAtlas != value) { mAtlas = value; MarkAsChanged(); } }
	}

	public string spriteName
	{
		get { return mSpriteName; }
		set { if (mSpriteName != value) { mSpriteName = value; MarkAsChanged(); } }
	}

	public UIAtlas.Sprite GetAtlasSprite()
	{
		return mAtlas != null ? mAtlas.GetSprite(mSpriteName) : null;
	}

	// Sizes the sprite to its pixel size in the atlas.
	public void MakePixelPerfect()
	{
		UIAtlas.Sprite sp = GetAtlasSprite();
		if (sp == null) return;
		Vector3 scale = cachedTransform.localScale;
		scale.x = Mathf.RoundToInt(sp.outer.width);
		scale.y = Mathf.RoundToInt(sp.outer.height);
		scale.z = 1f;
		cachedTransform.localScale = scale;
	}

	public override Material material
	{
		get { return mAtlas != null ? mAtlas.spriteMaterial : mMat; }
		set { base.material = value; }
	}
}
