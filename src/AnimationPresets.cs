/*
 * Extension presets for the text distortion animation. The base overload fills in the home
 * distortion ramp from the effects manager, a fixed projection, rotation and scroll, a 0.3 second
 * linear run and keep-on-finish. The power overload applies that preset and then scales the
 * distortion factor, so power 2 gives (0.318, 0).
 */
using UnityEngine;

public static class AnimationPresets {
	public static UIAnimationShaderDistortionTextureLabel SetupPresetForText(this UIAnimationShaderDistortionTextureLabel anim)
	{
		anim.distortionTexture = Singleton.nui.effectsManager.distortionRampHome;

		anim.textureProjection = new Vector2(10f, 1f);
		anim.textureRotation = 90f;
		anim.distortionFactor = new Vector2(0.159f, 0f);
		anim.textureShiftFactor = 4f;
		anim.textureMoveDirection = new Vector2(1f, 0f);

		anim.delayBeforeStart = 0f;
		anim.duration = 0.3f;
        anim.destroyOnFinish = false;

        anim.easingType = Interpolators.EasingType.Linear;

		return anim;
	}

    public static UIAnimationShaderDistortionTextureLabel SetupPresetForText(this UIAnimationShaderDistortionTextureLabel anim, float power)
    {
        anim.SetupPresetForText();

        anim.distortionFactor *= power;
        
        return anim;
    }
}
