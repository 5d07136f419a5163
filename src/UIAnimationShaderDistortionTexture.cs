/*
 * Distortion animation that samples a scrolling texture. OnPlay binds the texture and switches the
 * distortion keyword on each collected material. Each update shapes the distortion strength and
 * texture scroll through curves and pushes all parameters. OnStop switches the keyword back.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Animation/Distortion Shader")]
public class UIAnimationShaderDistortionTexture : UIAnimationShader
{
	public Texture distortionTexture;
	public float textureRotation;
	public float textureShiftFactor;

	[Compact]
	public Vector2 textureMoveDirection;

	[Compact]
	public Vector2 textureProjection = Vector2.one;

	[Compact]
	public Vector2 distortionFactor = Vector2.one;

	/// <summary>
	/// The default X and Y curves stay at 1, so the distortion holds constant. The default shift
	/// curve ramps from 0 to 1, so the texture scrolls linearly.
	/// </summary>
	public AnimationCurve distortionFactorXCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
	public AnimationCurve distortionFactorYCurve = AnimationCurve.Linear(0f, 1f, 1f, 1f);
	public AnimationCurve textureShiftCurve = AnimationCurve.Linear(0f, 0f, 1f, 1f);

	private Vector4 _distortion = Vector4.zero;

	protected override string GetShaderName()
	{
		return "RBC/UI/UI-Colored-DistortionTexture";
	}

	protected override void OnPlay()
	{
		// Runs first because the base fills `materials`.
		base.OnPlay();

		foreach(Material material in materials)
		{
			material.SetTexture("_DistortionTex", distortionTexture);
            material.ToggleKeyword("DISTORTION_ON", "DISTORTION_OFF");
        }
	}

	protected override void OnUpdate(float factor)
	{
		_distortion.x = distortionFactorXCurve.Evaluate(factor) * distortionFactor.x;
		_distortion.y = distortionFactorYCurve.Evaluate(factor) * distortionFactor.y;

		// For direction (3, 0), shift factor 4 and factor 0.5 with the default curve, the result
		// is (1, 0) × 0.5 × 4 = (2, 0).
		var texuturePosShifted = textureMoveDirection.normalized * textureShiftCurve.Evaluate(factor) * textureShiftFactor;

		foreach(Material material in materials)
		{
			material.SetVector("_DistortionFactor", _distortion);
			material.SetVector("_TextureShift", texuturePosShifted);
			material.SetVector("_TextureProjection", textureProjection);
			material.SetFloat("_TextureRotation", textureRotation);
        }

		base.OnUpdate(factor);
	}

	protected override void OnStop()
	{
		foreach(Material material in materials)
		{
            // The keyword is reversed before base.OnStop, which reverts shaders and clears
            // `materials`.
            material.ToggleKeyword("DISTORTION_OFF", "DISTORTION_ON");
        }

		base.OnStop();
	}
}
