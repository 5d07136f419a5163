/*
 * Start button whose arrow, built from child sprites, ripples in a repeating wave. SetText moves
 * the label left, puts the arrow after it and disables the collider. Update enables the collider
 * again once IsPlaying is false and animates each arrow part every frame.
 */
using System;
using UnityEngine;

public class MissionStartButton : UIMainButton {
	public Transform arrow;
	public float animDelay;
	
	public bool arrowEnabled = true;
	
	public float animDuration = 1f;
	public float animAlphaFrom = 0.5f;
	public float animAlphaFromPressed = 0.75f;
	public float animShiftX = 20f;
	public float animAlphaTo = 1f;
	public float animBlobSize = 100f;
	public float animBlobDistance = 200f;

	private UISprite[] _arrowParts;
	
	protected override void Awake() {
		base.Awake();

		_arrowParts = arrow.gameObject.GetComponentsInChildren<UISprite>();
		// sort parts by transform position
		Array.Sort(_arrowParts, (UISprite b1, UISprite b2) => {
			Vector3 x = b1.transform.localPosition;
			return x.x.CompareTo(b2.transform.localPosition.x);
		});
	}

	public override void SetText(string text1, string text2) {
		base.SetText(text1, text2);

		if (arrowEnabled) {
			label1.cachedTransform.SetLocalX(label1.cachedTransform.localPosition.x - 40);
			arrow.SetLocalX(label1.cachedTransform.localPosition.x + UIUtil.GetTextSize(label1).x / 2f + 30);
		}
		
		arrow.gameObject.SetActive(arrowEnabled);
		boxCollider.enabled = false;
	}

	protected void Update() {
		boxCollider.enabled = !IsPlaying();

		if (!arrow.gameObject.activeSelf)
			return;

		var t = TimeControl.realTime;
		// One cycle lasts animDuration plus animDelay; the delay is dropped while the button is
		// pressed, so the wave then repeats without pause.
		t = Mathf.Repeat(t, animDuration + (isPressed ? 0 : animDelay));

		// The blob sweeps from -animBlobDistance/2 to +animBlobDistance/2 and sits at infinity
		// during the delay, which leaves every part at rest. With the defaults it runs from -100
		// to 100.
		var blob = t < animDuration ? Mathf.Lerp(-animBlobDistance*0.5f, animBlobDistance*0.5f, t / animDuration) : float.PositiveInfinity;

		for (int i = 0; i < _arrowParts.Length; i++) {
			var part = _arrowParts[i];

			const int dist = 14;
			float pos = i*dist;

			// Parts sit 14 apart. A part at the blob's centre gets inBlob 1, fading to 0 at
			// animBlobSize away. For example, with part 2 at 28 and the blob at 28, alpha becomes
			// animAlphaFrom and x moves to 28 + 20 = 48.
			var inBlob = 1 - Mathf.Clamp01(Mathf.Abs(pos - blob)/animBlobSize);
			part.alpha = Mathf.Lerp(animAlphaTo, isPressed ? animAlphaFromPressed : animAlphaFrom, inBlob)*(isDisabled ? 0.33f : 1f);
			part.cachedTransform.SetLocalX(pos + animShiftX*inBlob);
		}
	}
}
