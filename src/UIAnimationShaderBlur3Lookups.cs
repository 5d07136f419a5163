/*
 * Scales `blur` by the animation factor and writes it to _BlurDirection of every collected
 * material. For example, blur (4, 0) at factor 0.5 sends (2, 0, 0, 0).
 */
using UnityEngine;

[AddComponentMenu("NGUI/Animation/Blur3Lookups Shader")]
public class UIAnimationShaderBlur3Lookups : UIAnimationShader
{
	[Compact]
	public Vector2 blur;
	
	private Vector4 _blur = Vector4.zero;
	
	protected override string GetShaderName()
	{
		return "RBC/UI/UI-Colored-Blur3Lookups";
	}
	
	protected override void OnUpdate(float factor)
	{
		_blur.x = blur.x * factor;
		_blur.y = blur.y * factor;

		foreach(Material material in materials)
			material.SetVector("_BlurDirection", _blur);

		base.OnUpdate(factor);
	}
}
