using UnityEngine;

/// <summary>
/// Progress shown as a row of dots (the sprites under this object) lit from the first one.
/// </summary>
public class UIDotsProgressBar : MonoBehaviour
{
	public float dimAlpha = 0.3f;

	private UISprite[] _dots;

	public float progressValue
	{
		set
		{
			if (_dots == null)
				_dots = GetComponentsInChildren<UISprite>(true);

			int lit = Mathf.RoundToInt(Mathf.Clamp01(value) * _dots.Length);
			for (int i = 0; i < _dots.Length; i++)
				_dots[i].alpha = i < lit ? 1f : dimAlpha;
		}
	}
}
