/*
 * Shows a two-word mission complete or failed banner, coloured positive or negative, and plays
 * both words from one shared animation list. Each word fades in and gets a glow and a distortion.
 * After 1.8 seconds it slides off, the first word to the left and the second to the right, and it
 * fades out from 2 seconds. IsAnimationPlaying lets callers wait for the whole sequence.
 */
using UnityEngine;
using Zenmetor;

public class MissionResultPopup : NUIPopup
{
	public UILabel label1;
	public UILabel label2;

	private UIAnimationList _anims = new UIAnimationList(16);

	public static MissionResultPopup Open()
	{
		return NUIWindow.Open<MissionResultPopup>();
	}

	public override bool IsCached()
	{
		return false;
	}

	public override float GetFadeAlpha()
	{
		return Scene.Player.missionFinalFade;
	}

	public void Init(bool fail)
	{
		label1.text = Localization.Strings.GetParticularString("Result screen", "MISSION");
		label2.text = fail ? Localization.Strings.GetString("FAILED") : Localization.Strings.GetString("COMPLETE");

		label1.color = fail ? Singleton.nui.colors.statsNegative : Singleton.nui.colors.statsPositive;
		label2.color = label1.color;

		SetupAnim(label1, true);
		SetupAnim(label2, false);

		_anims.Play();
	}

	private void SetupAnim(UILabel label, bool left)
	{
		var obj = label.gameObject;
		_anims.Add(obj.AddComponent<UIAnimationAlpha>().Setup(0f, 1f, 0.2f, 0.3f, Interpolators.EasingType.Linear));

		var rfx = obj.AddComponent<UIAnimationRewardFx>();
		rfx.shift = new Vector3(0f, 0f, 0f);
		rfx.scale.y = 2.4f;
		rfx.delayBeforeStart = 0f;
		_anims.Add(rfx);

		var td = AnimationPresets.SetupPresetForText(obj.AddComponent<UIAnimationShaderDistortionTextureLabel>()).Setup(0f, 0.2f, Interpolators.EasingType.Linear);
		td.delayBeforeStart = 0.35f;
		_anims.Add(td);

		// Slides 1600 units along x, using the left flag to pick the direction.
		var mdel = obj.AddComponent<UIAnimationMoveDelta>().Setup(left ? -1600f : 1600f, 0f, 0f, 0.5f, Interpolators.EasingType.ExponentialIn);
		mdel.delayBeforeStart = 1.8f;
		_anims.Add(mdel);

		var ad  = obj.AddComponent<UIAnimationAlpha>().Setup(1f, 0f, 0f, 0.3f, Interpolators.EasingType.Linear);
		ad.delayBeforeStart = 2f;
		ad.multiplyOriginal = false;
		ad.animateChildren = false;
		_anims.Add(ad);

		// Runs over the whole shared list on each call, so every animation added so far ends up
		// with destroyOnFinish set to false.
		_anims.ForEach(a => a.destroyOnFinish = false);
	}

	public bool IsAnimationPlaying()
	{
		return _anims.IsPlaying();
	}
}
