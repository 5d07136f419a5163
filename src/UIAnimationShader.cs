/*
 * Base for UI animations that drive shader properties. OnPlay gathers every material using the
 * subclass's shader, from the widgets, or from the children when animateChildren is set. Widgets
 * on other shaders are switched through NUIChangeShader, and OnStop reverts those switches.
 * Subclasses write properties to `materials` in OnUpdate.
 */
using UnityEngine;
using System.Collections.Generic;

public abstract class UIAnimationShader : UIAnimation
{
	protected abstract string GetShaderName();

	private Shader _cachedShader;
	/// <summary>
	/// Found once by name and cached. It stays null, and is searched again, while the shader is
	/// missing.
	/// </summary>
	protected Shader shader
	{
		get
		{
			if (_cachedShader == null)
				_cachedShader = Shader.Find(GetShaderName());

			return _cachedShader;
		}
	}

	protected HashSet<Material> materials { get; private set;}

	public bool animateChildren = true;
    public Material specifiedMaterial;
	
	private List<NUIChangeShader> _changeShaders;
	
	/// <summary>
	/// Rejects null and materials on another shader. Adding an existing material is a no-op because
	/// `materials` is a set.
	/// </summary>
	public void AddMaterial(Material m)
	{
		if(m != null && m.shader == shader)
			materials.Add(m);
	}

	protected UIAnimationShader()
	{
		
	}
	
	protected override void OnPlay()
	{
		if(shader != null)
		{
			// One material of the shader is made for the widgets that need the swap; each takes
			// a copy of it (kept in materials), so it is destroyed once they all have.
			Material replaceMaterial = new Material(shader);

			// Inactive children are skipped. With animateChildren off, only widgets on this object
			// count.
			UIWidget[] widgets = animateChildren ? GetComponentsInChildren<UIWidget>(false) : GetComponents<UIWidget>();
			_changeShaders = new List<NUIChangeShader>(widgets.Length);
			
			materials = new HashSet<Material>();

			foreach(UIWidget w in widgets)
			{
				if(w.material == null) continue;
				
				if(w.material.shader != shader)
				{
					NUIChangeShader changeShader = NUIChangeShader.Apply(w, replaceMaterial);
					_changeShaders.Add(changeShader);
					
					if(changeShader.material != null)
						materials.Add(changeShader.material);
				}
				else
				{
					materials.Add(w.material);
				}
			}

			AddMaterial(specifiedMaterial);
			Destroy(replaceMaterial);
		}
		else
		{
			// Empty collections keep subclass loops and OnStop working when the shader is missing.
			_changeShaders = new List<NUIChangeShader>();
			materials = new HashSet<Material>();
		}
	}
	
	protected override void OnStop()
	{
		foreach(NUIChangeShader changeShader in _changeShaders)
			changeShader.Revert();

		// After stop, `materials` is null, so subclasses must touch it before calling base.OnStop.
		materials = null;
		_changeShaders = null;
	}

	protected override void OnUpdate(float factor)
	{
		
	}

	// ---------------------------------------------------------------------

	void OnApplicationQuit()
	{
		// Stops a running animation on quit so the switched widgets are reverted.
		if(isPlaying)
			Stop();
	}
}
