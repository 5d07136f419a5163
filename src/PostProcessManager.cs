using UnityEngine;

/// <summary>
/// Full-screen effects of a camera (the mission's main camera, the map camera): blast-wave
/// distortion while any blast lives, short aberration and noise bursts fading out over their
/// duration, two colour corrections (low health, boss cutscene; a negative factor switches the
/// latter off) and the depth texture that the pulse wall samples while shouldRenderDepth is set.
/// Disabling the component switches the effects off; it keeps the values, drawing is the camera's.
/// </summary>
public class PostProcessManager : MonoBehaviour
{
	public bool shouldRenderDepth;

	private int _blastsCount;
	private float _aberrationUntil;
	private float _aberrationDuration;
	private float _noiseUntil;
	private float _noiseDuration;
	private float _lowHealthColorCorrectionFactor;
	private float _bossCutsceneColorCorrectionFactor = -1f;
	private RenderTexture _depthTexture;

	public Texture DepthTexture
	{
		get
		{
			if (_depthTexture == null && shouldRenderDepth)
			{
				_depthTexture = new RenderTexture(Screen.width, Screen.height, 24);
			}
			return _depthTexture;
		}
	}

	public void AddBlast()
	{
		_blastsCount++;
	}

	public void RemoveBlast()
	{
		_blastsCount--;
	}

	public void PlayAberration(float duration)
	{
		_aberrationDuration = duration;
		_aberrationUntil = Time.time + duration;
	}

	public void PlayNoise(float duration)
	{
		_noiseDuration = duration;
		_noiseUntil = Time.time + duration;
	}

	public void SetLowHealthColorCorrectionFactor(float factor)
	{
		_lowHealthColorCorrectionFactor = factor;
	}

	public void SetBossCutsceneColorCorrectionFactor(float factor)
	{
		_bossCutsceneColorCorrectionFactor = factor;
	}
}
