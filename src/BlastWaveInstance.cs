/*
 * Adds a blast to the scene post effects on start and removes it on destroy.
 */
using UnityEngine;

public class BlastWaveInstance : MonoBehaviour
{
	void Start()
	{
        Scene.PostEffects.AddBlast();
	}

	void OnDestroy()
	{
        if (Scene.Exists() && Scene.PostEffects != null)
        {
            Scene.PostEffects.RemoveBlast();
        }
	}
}
