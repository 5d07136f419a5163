/*
 * Loads shared outline and force-field materials, dissolve shaders and a noise texture once, and
 * exposes them to other components. Color correction is global shader state. Enable switches the
 * keywords on and resets a blend factor; each Update then ramps the factor over real time, sends a
 * curved value to shaders and tints the player's grid. Disable either fades the effect down over
 * later updates or forces it off at once. Outlines are added as per-renderer material instances
 * and later found and removed by name, and static helpers create, draw and destroy a line-renderer
 * laser sight.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Encapsulates a set of various visual effects.
/// At start, loads standard effects (materials, shaders, etc) and keeps them
/// as fields to be accessed by other components. Provides methods for some
/// utility features, such as color correction, outlines, etc.
/// </summary>
public class Visual : MonoBehaviourExt
{
    // Animation time in seconds.
    const float CCFadeInTime = 1.0f;
    const float CCFadeOutTime = 0.5f;
    /// <summary>
    /// Exponents on the blend factor: 1.5 for the shader value and 6 for the grid tint, so the grid
    /// reaches GridColor1 only near full correction. CreateLaser reuses 1.5 as a color boost.
    /// </summary>
    const float CCFactorPower = 1.5f;
    const float GridFactorPower = 6f;

    // Externally accessible assests:
    Material _outlineZAlways;
    Material _outlineZGreater;
    Material _blueForceField;
    Material _redForceField;
    Shader _characterDissolveShader;
    Shader _diffuseDissolveShader;
    Texture2D _noiseTexture;

    // Color correction fields
    bool _ccEnabled;
    float _ccFactor;
    /// <summary>
    /// Real time of the last color-correction update; each update measures elapsed time from here
    /// and then moves it forward.
    /// </summary>
    float _ccRealTime0;
    Texture2D _lastColorRamp;
    /// <summary>
    /// Ramp textures by resource name. A failed load is cached as null as well, so it is never
    /// retried.
    /// </summary>
    Dictionary<string, Texture2D> _ccRampCache = new Dictionary<string, Texture2D>();

    // Grid theme color
    readonly Color GridColor0 = Color.black;
    readonly Color GridColor1 = Util.ColorFromBytes(255, 144, 0, 255);


    void Awake()
    {
        // The DisableColorCorrection(false) call at the end forces the shader keywords into the
        // off state and turns the player's grid off when a player exists.
        LogTo("Other.Visual");

        // load outlines
        _outlineZAlways = Resources.Load("RedOutline", typeof(Material)) as Material;
        _outlineZGreater = Resources.Load("YellowOutline", typeof(Material)) as Material;

        _blueForceField = Resources.Load("BlueForceField", typeof(Material)) as Material;
        _redForceField = Resources.Load("RedForceField", typeof(Material)) as Material;

        // shaders
        _characterDissolveShader = Resources.Load("Shaders/CKZ2-Bump-Specular-BRDF-ColorMask-TransparentNoise-CG-Android", typeof(Shader)) as Shader;
        _diffuseDissolveShader = Resources.Load("Shaders/CKZ2-Diffuse-TransparentNoise-CG", typeof(Shader)) as Shader;

        // dissolve noise texture
        _noiseTexture = Resources.Load("Noise01", typeof(Texture2D)) as Texture2D;

        // color correction
        DisableColorCorrection(false);
    }

    void Start()
    {
    }

    void Update()
    {
        // Runs every frame so fade-in and fade-out advance; with correction off and the factor at
        // 0, it does nothing.
        UpdateColorCorrection(false);
    }

    void OnDestroy()
    {
        // Puts the global shader keywords back to off, since they outlive this component.
        DisableColorCorrection(false);
    }

    #region Properties

    public Material blueForceField
    {
        get { return _blueForceField; }
    }

    public Material redForceField
    {
        get { return _redForceField; }
    }

    public Shader characterDissolveShader
    {
        get { return _characterDissolveShader; }
    }

    public Shader diffuseDissolveShader
    {
        get { return _diffuseDissolveShader; }
    }

    public Texture2D noiseTexture
    {
        get { return _noiseTexture; }
    }

    #endregion

    #region Materials and Color Ramps

    /// <summary>
    /// Matches by name rather than by reference, so instances named after a template count as that
    /// template.
    /// </summary>
    public bool HasMaterial(Renderer r, Material m)
    {
        for (int i = 0; i < r.sharedMaterials.Length; ++i)
            if (r.sharedMaterials[i] != null && r.sharedMaterials[i].name == m.name)
                return true;
        return false;
    }

    /// <summary>
    /// Uses the same name match as HasMaterial; the callback receives the renderer's own material.
    /// </summary>
    public void ForEachMaterial(Renderer r, Material m, Action<Material> callback)
    {
        for (int i = 0; i < r.sharedMaterials.Length; ++i)
            if (r.sharedMaterials[i] != null && r.sharedMaterials[i].name == m.name)
                callback(r.sharedMaterials[i]);
    }

    /// <summary>
    /// Appends m as an extra slot, and the longer array is assigned back so the renderer uses it.
    /// </summary>
    public void AddMaterial(Renderer r, Material m)
    {
        Material[] materials = r.sharedMaterials;
        Material[] newMaterials = new Material[materials.Length + 1];

        for (int i = 0; i < materials.Length; ++i)
            newMaterials[i] = materials[i];
        newMaterials[newMaterials.Length - 1] = m;
        r.sharedMaterials = newMaterials;
    }

    public void RemoveMaterial(Renderer r, Material m)
    {
        if (!HasMaterial(r, m))
            return;

        Material[] materials = r.sharedMaterials;
        // HasMaterial has already confirmed at least one slot, so the new array's length can't go
        // below zero.
        if (materials.Length > 0)
        {
            Material[] newMaterials = new Material[materials.Length - 1];
            int n = 0;
            bool found = false;
            // Copies every slot except the first name match; for example, [A, Outline, B, Outline]
            // becomes [A, B, Outline].
            for (int i = 0; i < materials.Length; ++i)
                if (materials[i] == null || materials[i].name != m.name || found)
                {
                    newMaterials[n] = materials[i];
                    n++;
                }
                else if (!found)
                {
                    found = true;
                }
            r.sharedMaterials = newMaterials;
        }
    }

    /// <summary>
    /// Repeats single removals until no name match is left, rescanning from the start each pass.
    /// </summary>
    public void RemoveMaterials(Renderer r, Material m)
    {
        while (HasMaterial(r, m))
            RemoveMaterial(r, m);
    }

    public void SetColorRamp(GameObject obj, Texture2D colorRamp)
    {
    }

    #endregion
    #region Color Correction

    /// <summary>
    /// Restarts the fade-in from factor 0 even if correction was already on or fading out; later
    /// updates raise it over CCFadeInTime.
    /// </summary>
    public void EnableColorCorrection(string colorRampName)
    {
        _ccEnabled = true;
        _ccFactor = 0;
        _ccRealTime0 = TimeControl.realTime;
        Shader.EnableKeyword("COLOR_CORRECTION_ON");
        Shader.DisableKeyword("COLOR_CORRECTION_OFF");
        Shader.SetGlobalFloat("_CCFactor", _ccFactor);
        Shader.SetGlobalFloat("_CCAnimation", 0);
        Shader.SetGlobalFloat("_CCDistance", 0);

        _lastColorRamp = null;
        // On a miss, TryGetValue leaves _lastColorRamp null, and the load result, null or not, is
        // then cached.
        if (!_ccRampCache.TryGetValue(colorRampName, out _lastColorRamp))
        {
            _lastColorRamp = Resources.Load(colorRampName, typeof(Texture2D)) as Texture2D;
            _ccRampCache.Add(colorRampName, _lastColorRamp);
        }

        if (_lastColorRamp != null)
        {
            Shader.SetGlobalTexture("_ColorRamp", _lastColorRamp);
        }

        // The grid starts at black, which is GridColor0, and later updates tint it.
        if (Scene.Exists() && Scene.Player)
        {
            Scene.Player.IsGridEnabled = true;
            Scene.Player.GridColor = Color.black;
        }
    }

    /// <summary>
    /// With fadeOut, the factor jumps to 1, and later updates bring it to 0 over CCFadeOutTime
    /// before switching the keywords off. Without it, the factor is zeroed and one forced update
    /// applies the off state now.
    /// </summary>
    public void DisableColorCorrection(bool fadeOut)
    {
        if (fadeOut)
        {
            _ccEnabled = false;
            _ccFactor = 1;
            _ccRealTime0 = TimeControl.realTime;
        }
        else
        {
            _ccEnabled = false;
            _ccFactor = 0;
            _ccRealTime0 = TimeControl.realTime;
            UpdateColorCorrection(true);
        }
    }

    public void SetColorCorrectionAnimation(float animation)
    {
        Shader.SetGlobalFloat("_CCAnimation", animation);
    }

    public void SetColorCorrectionDistance(float distance)
    {
        Shader.SetGlobalFloat("_CCDistance", distance);
    }

    void UpdateColorCorrection(bool forceFadeOutUpdate)
    {
        var currentRealTime = TimeControl.realTime;

        if (_ccEnabled)
        {
            // Fade-in is linear in real time, so 0.25 s adds 0.25 to the factor. For example,
            // factor 0.5 sends 0.5^1.5 ≈ 0.354 to shaders and blends the grid by 0.5^6 ≈ 0.016.
            var deltaRealTime = currentRealTime - _ccRealTime0;
            _ccFactor = Mathf.Clamp01(_ccFactor + deltaRealTime / CCFadeInTime);
            Shader.SetGlobalFloat("_CCFactor", Mathf.Pow(_ccFactor, CCFactorPower));

            if (_lastColorRamp != null)
            {
                Shader.SetGlobalTexture("_ColorRamp", _lastColorRamp);
            }

            if (Scene.Exists() && Scene.Player)
            {
                var lerpP = Mathf.Pow(_ccFactor, GridFactorPower);
                // Linear blend between the two grid colors, weighted by lerpP.
                Scene.Player.GridColor = (GridColor0 * (1 - lerpP)) + (GridColor1 * lerpP);
            }

            // Moving the reference time forward makes the next deltaRealTime the time since this
            // call.
            _ccRealTime0 = currentRealTime;
        }
        else if (_ccFactor > 0 || forceFadeOutUpdate)
        {
            // Runs while the factor is positive, or once when forced at factor 0; for example,
            // starting from 1, the factor is 0.5 after 0.25 s.
            var deltaRealTime = currentRealTime - _ccRealTime0;
            _ccFactor = Mathf.Clamp01(_ccFactor - deltaRealTime / CCFadeOutTime);
            Shader.SetGlobalFloat("_CCFactor", Mathf.Pow(_ccFactor, CCFactorPower));
            if (Scene.Exists() && Scene.Player)
            {
                var lerpP = Mathf.Pow(_ccFactor, GridFactorPower);
                Scene.Player.GridColor = (GridColor0 * (1 - lerpP)) + (GridColor1 * lerpP);
            }

            // The keywords switch and the grid turns off only at zero, so a forced update at
            // factor 0 does both immediately.
            if (_ccFactor <= float.Epsilon)
            {
                _ccFactor = 0;
                Shader.DisableKeyword("COLOR_CORRECTION_ON");
                Shader.EnableKeyword("COLOR_CORRECTION_OFF");
                if (Scene.Exists() && Scene.Player)
                {
                    Scene.Player.IsGridEnabled = false;
                }
            }

            _ccRealTime0 = currentRealTime;
        }
    }

    #endregion
    #region Outlines

    /// <summary>
    /// zAlways selects the RedOutline material, otherwise YellowOutline. Each call adds one more
    /// outline material per renderer, so repeated calls stack.
    /// </summary>
    public void ShowOutline(GameObject obj, Color color, bool zAlways)
    {
        log.Debug(obj, "showing outline for '{0}'", obj.name);
        ShowOutlineInternal(obj, color, zAlways);
    }

    public void SetOutlineColor(GameObject obj, Color color)
    {
        log.Debug(obj, "setting outline color for '{0}'", obj.name);
        SetOutlineColorInternal(obj, color);
    }

    /// <summary>
    /// Removes every outline of both kinds from all child renderers, inactive ones included.
    /// </summary>
    public void HideOverlays(GameObject obj)
    {
        log.Debug(obj, "hiding outline for '{0}'", obj.name);
        HideOutlineInternal(obj);
    }

    /// <summary>
    /// Inactive children are included. Skinned meshes face only the per-renderer TransparentFX
    /// check, while mesh renderers on TransparentFX or Gui3d are skipped here.
    /// </summary>
    void ShowOutlineInternal(GameObject obj, Color color, bool zAlways)
    {
        SkinnedMeshRenderer[] skinnedMeshes = obj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        foreach (SkinnedMeshRenderer mesh in skinnedMeshes)
            ShowOutline(mesh, color, zAlways);

        MeshRenderer[] meshes = obj.GetComponentsInChildren<MeshRenderer>(true);
        foreach (MeshRenderer mesh in meshes)
        {
            if (mesh.gameObject.layer != Const.LayerTransparentFX && mesh.gameObject.layer != Const.LayerGui3d)
            {
                ShowOutline(mesh, color, zAlways);
            }
        }
    }

    void SetOutlineColorInternal(GameObject obj, Color color)
    {
        SkinnedMeshRenderer[] skinnedMeshes = obj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        foreach (SkinnedMeshRenderer mesh in skinnedMeshes)
            SetOutlineColor(mesh, color);

        MeshRenderer[] meshes = obj.GetComponentsInChildren<MeshRenderer>(true);
        foreach (MeshRenderer mesh in meshes)
        {
            if (mesh.gameObject.layer != Const.LayerTransparentFX && mesh.gameObject.layer != Const.LayerGui3d)
            {
                SetOutlineColor(mesh, color);
            }
        }
    }

    void HideOutlineInternal(GameObject obj)
    {
        var skinnedMeshes = obj.GetComponentsInChildren<SkinnedMeshRenderer>(true);
        foreach (SkinnedMeshRenderer mesh in skinnedMeshes)
            HideOutline(mesh);

        var meshes = obj.GetComponentsInChildren<MeshRenderer>(true);
        foreach (MeshRenderer mesh in meshes)
        {
            // HideOutline itself checks no layer, so this filter is the only one on the hide path.
            if (mesh.gameObject.layer != Const.LayerTransparentFX && mesh.gameObject.layer != Const.LayerGui3d)
            {
                HideOutline(mesh);
            }
        }
    }

    void ShowOutline(Renderer mesh, Color color, bool zAlways)
    {
        if (mesh.gameObject.layer == Const.LayerTransparentFX)
            return;
        // Each renderer gets its own instance so it can carry its own color. The name is set back
        // to the template's because Instantiate renames the copy, and lookup and removal go by
        // name.
        Material m = Instantiate(zAlways ? _outlineZAlways : _outlineZGreater) as Material;
        m.name = zAlways ? _outlineZAlways.name : _outlineZGreater.name;
        m.SetColor("_OutlineColor", color);
        AddMaterial(mesh, m);
    }

    void SetOutlineColor(Renderer mesh, Color color)
    {
        if (mesh.gameObject.layer == Const.LayerTransparentFX)
            return;

        // The same closure recolors every instance of either outline kind on this renderer.
        Action<Material> miterate = (m) =>
            {
                m.SetColor("_OutlineColor", color);
            };
        ForEachMaterial(mesh, _outlineZAlways, miterate);
        ForEachMaterial(mesh, _outlineZGreater, miterate);
    }

    void HideOutline(Renderer mesh)
    {
        RemoveMaterials(mesh, _outlineZAlways);
        RemoveMaterials(mesh, _outlineZGreater);
    }

    #endregion
    #region Material Changing

    /// <summary>
    /// Changes one material to another. This should be considered a
    /// temporary hack to add material for animated dissolves and outlines.
    /// Searches child renderers of type RendererType that are in layerMask
    /// and replaces all their materials with the one loaded from resources.
    /// </summary>
    /// <param name='obj'></param>
    /// <param name='layerMask'></param>
    /// <param name='resourceName'></param>
    /// <typeparam name='RendererType'></typeparam>
    public void ChangeMaterials<RendererType>(GameObject obj, int layerMask, string resourceName)
        where RendererType : Renderer
    {
        Material material = Util.LoadFromResourcesOrBundles<Material>("Assets/Characters/Models/Materials/Bundles", resourceName);
        foreach (RendererType mesh in obj.GetComponentsInChildren<RendererType>())
        {
            // Tests the renderer's layer bit in the mask; for example, layer 8 matches when bit
            // 256 is set.
            if ((layerMask & (1 << mesh.gameObject.layer)) != 0)
            {
                // Puts the same material into every slot and keeps the slot count.
                mesh.materials = Enumerable.Repeat(material, mesh.sharedMaterials.Length).ToArray();
            }
        }
    }

    #endregion
    #region Lasers

    /// <summary>
    /// Handles owned by one laser sight; the caller must set barrel before UpdateLaser draws with
    /// show true.
    /// </summary>
    public class Laser
    {
        public LineRenderer renderer = null;
        public LensFlare flare = null;
        public Color color;
        public Transform barrel;
    }

    public static Laser CreateLaser(GameObject parent)
    {
        return CreateLaser(parent, Color.white, true);
    }

    public static Laser CreateLaser(GameObject parent, Color color, bool needFlare)
    {
        // The stored color is boosted ×1.5 and is later scaled by progress when drawn.
        var laser = new Laser { color = color * CCFactorPower };
        var obj = Resources.Load("LaserSight") as GameObject;
        obj = Instantiate(obj) as GameObject;
        Util.SetParent(obj, parent);
        laser.renderer = obj.GetComponent<LineRenderer>();
        // Zero vertices keep the line hidden until UpdateLaser shows it, and the flare likewise
        // starts dark.
        laser.renderer.SetVertexCount(0);
        if (needFlare)
        {
            laser.flare = obj.GetComponent<LensFlare>();
            laser.flare.brightness = 0;
        }
        else
        {
            laser.flare = null;
        }
        return laser;
    }

    public static void UpdateLaser(Laser laser, bool show, float progress, Vector3 to)
    {
        if (show)
        {
            // With t fixed at 1, tp is 1 and mid equals end, so the line runs from the offset
            // barrel point to `to`.
            float t = 1.0f;
            float tp = Mathf.Pow(t, 4);
            var barrel = laser.barrel;
            // Shifts the start 0.0125 units against the barrel's right and forward axes.
            Vector3 diff = barrel.right * -0.0125f + barrel.forward * -0.0125f;

            Vector3 start = barrel.position + diff;
            Vector3 from = barrel.position - barrel.up * (barrel.position - to).magnitude;
            Vector3 end = to;

            Vector3 mid = from * (1 - tp) + end * tp;
            laser.renderer.SetVertexCount(2);
            laser.renderer.SetPosition(0, start);
            laser.renderer.SetPosition(1, mid);
            // Accessing material gives the renderer its own instance, which DestroyLaser later
            // destroys.
            laser.renderer.material.SetColor("_Color", laser.color * progress);

            if (laser.flare)
            {
                // Compares the direction back toward the barrel with the camera's forward axis.
                // The fifth power makes the flare bright only near alignment; for example, 0.9
                // gives 10 × 0.59 ≈ 5.9.
                float angleX = Vector3.Dot((start - to).normalized, Scene.Camera.transform.forward);
                laser.flare.brightness = 10 * Mathf.Pow(angleX, 5);
                laser.flare.transform.position = barrel.transform.position + diff;
                laser.flare.color = laser.color * progress;
            }
        }
        else
        {
            // The null checks let a laser be hidden even after its parts were destroyed.
            if (laser.renderer != null)
            {
                laser.renderer.SetVertexCount(0);
            }
            if (laser.flare != null)
            {
                laser.flare.brightness = 0;
            }
        }
    }

    /// <summary>
    /// Destroys the flare component, the line's material instance and the laser object; the Laser
    /// instance still keeps its color and barrel afterwards.
    /// </summary>
    public static void DestroyLaser(Laser laser)
    {
        if (laser.flare)
        {
            Destroy(laser.flare);
        }
        if (laser.renderer)
        {
            Destroy(laser.renderer.material);
            Destroy(laser.renderer.gameObject);
            laser.renderer = null;
        }
    }
    #endregion // Lasers
}
