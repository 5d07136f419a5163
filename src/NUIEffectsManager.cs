/*
 * Looks up the UI shaders by name once in Awake. Shader.Find gives null for a shader not included
 * in the build. Materials and the home distortion ramp are assigned in the inspector.
 */
using UnityEngine;

public class NUIEffectsManager : MonoBehaviour
{
    public Shader coloredShader { get; private set; }
    public Shader coloredGrayScaleShader { get; private set; }

    public Shader selfLumShader { get; private set; }

    public Shader outlinedShader { get; private set; }

    public Material fontDistortion;

    public Material atlasHomeDistortion;

    public Texture distortionRampHome;

    void Awake()
    {
        coloredShader = Shader.Find("RBC/UI/UI-Colored");
        coloredGrayScaleShader = Shader.Find("RBC/UI/UI-Colored-GrayScale");
        
        selfLumShader = Shader.Find("RBC/UI/UI-Colored-Selflum");

        outlinedShader = Shader.Find("RBC/UI/UI-Colored-Outlined");  
    }
}
