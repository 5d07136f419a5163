/*
 * Keeps a centred row of page dots. The dotsCount setter clones or destroys copies of the view's
 * dot and spaces them evenly. The currentDot setter picks the lit one. Both setters end in
 * Refresh, which sets every dot's alpha.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A centred row of dots, one lit: the page marker. The view's dot is copied for the others.
/// </summary>
public class UIDotsIndicator : MonoBehaviour
{
	public UISprite dot;
	public float spacing = 40f;
	public float dimAlpha = 0.3f;

	private List<UISprite> _dots;
	private int _currentDot;

	public int dotsCount
	{
		set
		{
			List<UISprite> dots = Dots;
			while (dots.Count < value)
			{
				UISprite copy = (Instantiate(dot.gameObject) as GameObject).GetComponent<UISprite>();
				Util.SetParentAndReset(copy.cachedTransform, dot.cachedTransform.parent);
				copy.cachedTransform.localScale = dot.cachedTransform.localScale;
				dots.Add(copy);
			}
			// The list is trimmed to no fewer than one, so the view's own dot stays even when the
			// count is zero.
			while (dots.Count > Mathf.Max(value, 1))
			{
				Destroy(dots[dots.Count - 1].gameObject);
				dots.RemoveAt(dots.Count - 1);
			}
			for (int i = 0; i < dots.Count; i++)
				Util.SetLocalX(dots[i].cachedTransform, (i - (dots.Count - 1) / 2f) * spacing);
			Refresh();
		}
	}

	public int currentDot
	{
		set
		{
			_currentDot = value;
			Refresh();
		}
	}

	private List<UISprite> Dots
	{
		get
		{
			if (_dots == null)
				_dots = new List<UISprite> { dot };
			return _dots;
		}
	}

	private void Refresh()
	{
		for (int i = 0; i < Dots.Count; i++)
			Dots[i].alpha = i == _currentDot ? 1f : dimAlpha;
	}
}
