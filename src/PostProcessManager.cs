using UnityEngine;

/// <summary>
/// Full-screen effects of a camera (the mission's main camera, the map camera): blast-wave
/// distortion while any blast lives, short aberration and noise bursts fading out over their
/// duration, two colour corrections (low health, boss cutscene; a negative factor switches the
/// latter off) and the depth texture that the pulse wall samples while shouldRenderDepth is set.
/// Disabling the component switches the effects off; it holds the values, drawing is the camera's.
/// </summary>
public class PostProcessManager : MonoBehaviour
{
	public bool shouldRenderDepth;

	public int blastsCount { get; private set; }
	public float aberration { get; private set; }
	public float noise { get; private set; }
	public float lowHealthColorCorrectionFactor { get; private set; }
	public float bossCutsceneColorCorrectionFactor { get; private set; }

	private float _aberrationTime;
	private float _aberrationDuration;
	private float _noiseTime;
	private float _noiseDuration;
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

	void Awake()
	{
		bossCutsceneColorCorrectionFactor = -1f;
	}

	public void AddBlast()
	{
		blastsCount++;
	}

	public void RemoveBlast()
	{
		blastsCount--;
	}

	public void PlayAberration(float duration)
	{
		_aberrationTime = _aberrationDuration = duration;
		aberration = 1f;
	}

	public void PlayNoise(float duration)
	{
		_noiseTime = _noiseDuration = duration;
		noise = 1f;
	}

	public void SetLowHealthColorCorrectionFactor(float factor)
	{
		lowHealthColorCorrectionFactor = factor;
	}

	public void SetBossCutsceneColorCorrectionFactor(float factor)
	{
		bossCutsceneColorCorrectionFactor = factor;
	}

	void Update()
	{
		_aberrationTime = Mathf.Max(0f, _aberrationTime - Time.deltaTime);
		aberration = _aberrationDuration > 0f ? _aberrationTime / _aberrationDuration : 0f;
		_noiseTime = Mathf.Max(0f, _noiseTime - Time.deltaTime);
		noise = _noiseDuration > 0f ? _noiseTime / _noiseDuration : 0f;
	}
}
