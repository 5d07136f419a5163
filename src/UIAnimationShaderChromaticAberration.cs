/*
 * Scales `aberration` by the animation factor and writes it to _AberrationDirection of every
 * collected material. For example, (2, 1) at factor 0.5 gives (1, 0.5, 0, 0). The z and w
 * components stay zero.
 */
using UnityEngine;

[AddComponentMenu("NGUI/Animation/ChromaticAberration Shader")]
public class UIAnimationShaderChromaticAberration : UIAnimationShader
{
	[Compact]
	public Vector2 aberration;
	
	private Vector4 _aberration = Vector4.zero;
	
	protected override string GetShaderName()
	{
		return "RBC/UI/UI-Colored-ChromaticAberration";
	}
	
	protected override void OnUpdate(float factor)
	{
		_aberration.x = aberration.x * factor;
		_aberration.y = aberration.y * factor;
		
		foreach(Material material in materials)
			material.SetVector("_AberrationDirection", _aberration);
		
		base.OnUpdate(factor);
	}
}
