using UnityEngine;

/// <summary>
/// Drives "_Threshold" on a copy of setMaterial so the shared asset is left unchanged; needs a
/// UITexture on the same object.
/// </summary>
[AddComponentMenu("NGUI/Animation/BT Fill")]
public class UIAnimationShaderBTFill : UIAnimation
{
	public Material setMaterial;
	public float thresholdFrom;
	public float thresholdTo = 100f;

	private UITexture _texture;
	private Material _prevMaterial;

	protected override void OnPlay()
	{
		_texture = GetComponent<UITexture>();
		
		_prevMaterial = _texture.material;

		// The copy is owned by the texture while playing; on stop it is destroyed and the previous
		// material comes back.
		_texture.material = new Material(setMaterial);
	}
	
	protected override void OnUpdate(float factor)
	{
		// With the defaults, factor 0.5 gives a threshold of 50.
		_texture.material.SetFloat("_Threshold", Mathf.Lerp(thresholdFrom, thresholdTo, factor));
	}
	
	protected override void OnStop()
	{
		Destroy(_texture.material);
		_texture.material = _prevMaterial;
	}
}
