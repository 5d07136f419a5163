using UnityEngine;

/// <summary>
/// Work done while a level loads, so the first frames of the new scene do not stall.
/// </summary>
public static class ShaderWarmUp
{
	public static void DoTheJob(bool warmUpShaders, bool unloadUnusedAssets)
	{
		if (warmUpShaders)
		{
			Shader.WarmupAllShaders();
		}
		if (unloadUnusedAssets)
		{
			Resources.UnloadUnusedAssets();
		}
	}
}
