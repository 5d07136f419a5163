/*
 * Swaps the texture's material for a private copy of setMaterial while playing. Each update lerps
 * _Threshold, so 0 to 100 at factor 0.25 gives 25. On stop it destroys the copy and restores the
 * previous material.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Animation/Branch Fill")]
public class UIAnimationShaderBranchFill : UIAnimation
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
		
		_texture.material = new Material(setMaterial);
	}
	
	protected override void OnUpdate(float factor)
	{
		_texture.material.SetFloat("_Threshold", Mathf.Lerp(thresholdFrom, thresholdTo, factor));
	}
	
	protected override void OnStop()
	{
		Destroy(_texture.material);
		_texture.material = _prevMaterial;
	}
}
