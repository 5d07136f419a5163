using UnityEngine;

/// <summary>
/// Lights of the shop's model preview, held as colours of the preview materials: setting a light's
/// colour writes it to every material of the listed shaders under the model camera.
/// </summary>
public class ShaderHelperShopScreen : ShaderHelper
{
	public class ShaderLight
	{
		private ShaderHelperShopScreen _owner;
		private string _property;

		public ShaderLight(ShaderHelperShopScreen owner, string property)
		{
			_owner = owner;
			_property = property;
		}

		public Color color
		{
			set
			{
				_owner.RefreshMaterialsList();
				foreach (var material in _owner._materials)
				{
					material.SetColor(_property, value);
				}
			}
		}
	}

	private static readonly string[] _shaderNames = { "RBC/Shop/Model", "RBC/Shop/ModelGlow" };

	public ShaderLight light02;

	protected override string[] shaderNames
	{
		get { return _shaderNames; }
	}

	void Awake()
	{
		light02 = new ShaderLight(this, "_Light02Color");
	}
}
