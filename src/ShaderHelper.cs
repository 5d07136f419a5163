/*
 * Gathers materials from all child renderers, inactive included, whose shader name is in the
 * subclass's shaderNames; Start builds the list, RefreshMaterialsList rebuilds it from scratch.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public abstract class ShaderHelper : MonoBehaviour
{
	protected List<Material> _materials = new List<Material>();
	
	protected abstract string[] shaderNames { get; }
	
	protected virtual void Start()
	{
		RefreshMaterialsList();
	}
	
	public void RefreshMaterialsList()
	{
		_materials.Clear();
		foreach (Renderer r in GetComponentsInChildren<Renderer>(true))
			foreach (Material p in r.materials)
				if (shaderNames.Contains(p.shader.name))
					_materials.Add(p);
	}
}
