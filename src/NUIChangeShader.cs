using UnityEngine;

/// <summary>
/// Puts a widget on a copy of a material (keeping the widget's own texture) until Revert gives it
/// back its previous material. With no material given the widget is left alone.
/// </summary>
public class NUIChangeShader
{
	private UIWidget _widget;
	private Material _previousMaterial;

	public Material material { get; private set; }

	public static NUIChangeShader Apply(UIWidget widget, Material material)
	{
		NUIChangeShader change = new NUIChangeShader();
		change._widget = widget;
		change._previousMaterial = widget.material;

		if (material != null)
		{
			change.material = new Material(material);
			if (change._previousMaterial != null)
				change.material.mainTexture = change._previousMaterial.mainTexture;
			widget.material = change.material;
		}
		return change;
	}

	public void Revert()
	{
		if (material != null && _widget != null)
			_widget.material = _previousMaterial;
	}
}
