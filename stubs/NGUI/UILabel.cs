// Stand-in for NGUI's UILabel: keeps its text and the settings the game sets; its size is worked out
// roughly from the text (one unit per character, one per line) so layouts have something to measure.
using UnityEngine;

public class UILabel : UIWidget
{
	[SerializeField] UIFont mFont;
	[SerializeField] string mText = "";
	[SerializeField] int mMaxLineWidth = 0;
	[SerializeField] int mMaxLineCount = 0;
	[SerializeField] bool mShrinkToFit = false;

	public string text
	{
		get { return mText; }
		set { string v = value ?? ""; if (mText != v) { mText = v; MarkAsChanged(); } }
	}

	public UIFont font
	{
		get { return mFont; }
		set { if (mFont != value) { mFont = value; MarkAsChanged(); } }
	}

	public int lineWidth { get { return mMaxLineWidth; } set { mMaxLineWidth = value; MarkAsChanged(); } }
	public int maxLineCount { get { return mMaxLineCount; } set { mMaxLineCount = value; MarkAsChanged(); } }
	public bool shrinkToFit { get { return mShrinkToFit; } set { mShrinkToFit = value; MarkAsChanged(); } }

	public override Material material
	{
		get { return mMat != null ? mMat : (mFont != null ? mFont.material : null); }
		set { base.material = value; }
	}

	// Longest line in characters by the number of lines (before the transform scale, i.e. font size).
	public override Vector2 relativeSize
	{
		get
		{
			string[] lines = (mText ?? "").Split('\n');
			int longest = 0;
			foreach (string l in lines) if (l.Length > longest) longest = l.Length;
			float w = longest * 0.5f;
			if (mMaxLineWidth > 0)
			{
				float scale = cachedTransform.localScale.x;
				if (scale > 0f && w * scale > mMaxLineWidth) w = mMaxLineWidth / scale;
			}
			return new Vector2(Mathf.Max(w, 0.5f), Mathf.Max(lines.Length, 1));
		}
	}
}
