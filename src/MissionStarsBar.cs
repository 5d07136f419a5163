/*
 * Shows a mission's star rating on the sprites under this object, lit from the left. Awake gathers
 * the child sprites and orders them by local x, so SetStars(n) fills the first n and empties the
 * rest; an n of 0 or less empties all.
 */
using System;
using UnityEngine;
using Object = UnityEngine.Object;

public class MissionStarsBar : MonoBehaviour {
	private UISprite[] _stars;

	public Color colorEmpty;
	public Color colorFull;
	
	protected void Awake() {
		_stars = gameObject.GetComponentsInChildren<UISprite>();
		// sort stars by transform position
		Array.Sort(_stars, (UISprite b1, UISprite b2) => {
			Vector3 x = b1.transform.localPosition;
			return x.x.CompareTo(b2.transform.localPosition.x);
		});
	}

	public void SetStars(int count) {
		for (int i = 0; i < _stars.Length; ++i) {
			ToggleStar(_stars[i], i < count);
		}
	}

	private void ToggleStar(UISprite star, bool on) {
		star.spriteName = on ? "MissionStarFull" : "MissionStarEmpty";
		star.color = on ? colorFull : colorEmpty;
	}
}
