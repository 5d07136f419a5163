/*
 * Drives an expanding spherical damage front that grows from a base radius toward a maximum,
 * hurting enemies and scene destructibles as the front sweeps past them. Init stores the numbers,
 * and Run rewinds state and works out which destructibles belong to enemy covers and which stand
 * alone. While running, each frame advances speed and radius, damages whatever the front crossed,
 * refreshes the visual and material, and calls Stop at the maximum radius. Run and Stop also
 * toggle the GameObject and the post-effects depth rendering that the material samples.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class PulseWall : MonoBehaviourExt
{
    /// <summary>
    /// Added to the current speed every second, so the front keeps speeding up as it grows.
    /// </summary>
    public float Acceleration = 10.0f;
    /// <summary>
    /// When set, texture tiling grows in proportion to the radius, so the pattern repeats more as
    /// the wall grows.
    /// </summary>
    public bool RecalculateUVs = true;
    public Transform visualTransform;
    public float DisappearDistanceFactor = 0.9f; // % of max radius at which alpha will start interpolation
    public Color[] Colors = new Color[0];
    /// <summary>
    /// Scale of the push vector handed to each hit; see the division in UpdateRunning.
    /// </summary>
    private const float MOMENTUM = 50.0f;
    private Vector3 _initialScale = Vector3.one;
    /// <summary>
    /// _speed is the starting speed that Reset restores, and the damage values are per hit, chosen
    /// by target kind.
    /// </summary>
    private float _baseRadius = 0, _speed = 0, _maxRadius = 0, _damageToCovers = 0, _damageToEnemies = 0, _damageToLoneDestructibles = 0;
    private int _colorIndex;
    private bool _isRunning;
    private float _currentRadius;
    private float _currentSpeed;
    private Material _activeMaterial;
    private Vector2 _originalUVScale;
    private Transform _mainCameraTransform;
    /// <summary>
    /// Run fills these with enemy-cover destructibles and with scene destructibles that belong to
    /// no cover. Player-cover destructibles are in neither list, so the wall never damages them.
    /// </summary>
    private List<Destructible> _coversDestructibles = new List<Destructible>();
    private List<Destructible> _nonCoverDestructibles = new List<Destructible>();
    public bool isRunning
    {
        get { return _isRunning; }
    }

    /// <summary>
    /// Caches the initial scale, the first child MeshRenderer's material instance and its UV
    /// tiling, and the camera transform. Without a MeshRenderer, _activeMaterial stays null and
    /// UpdateMaterial does nothing.
    /// </summary>
    void Awake()
    {
        _initialScale = transform.localScale;
        var renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
        if (renderers != null && renderers.Length > 0)
        {
            _activeMaterial = renderers[0].material;
            _originalUVScale = _activeMaterial.mainTextureScale;
        }
        _mainCameraTransform = Scene.MainCamera.transform;
    }

    /// <summary>
    /// Hides the wall until Run activates it.
    /// </summary>
    void Start()
    {
        if (gameObject.activeSelf)
            gameObject.SetActive(false);
    }

    /// <summary>
    /// Only stores values and starts nothing; the new base radius and speed take effect when Run
    /// calls Reset.
    /// </summary>
    public void Init(float baseRadius, float speed, float maxRadius, float damageToCovers, float damageToEnemies, float damageToLoneDestructibles, int colorIndex)
    {
        _baseRadius = baseRadius;
        _speed = speed;
        _damageToCovers = damageToCovers;
        _damageToEnemies = damageToEnemies;
        _damageToLoneDestructibles = damageToLoneDestructibles;
        _maxRadius = maxRadius;
        _colorIndex = colorIndex;
    }

    /// <summary>
    /// Reset first halts any running pulse and restarts from the base radius and speed, before the
    /// target lists are rebuilt.
    /// </summary>
    public void Run()
    {
        Reset();
        _isRunning = true;
        var covers = Scene.Mission.GetCovers(Mission.CoverFilter.Enemy);
        var coversCount = covers.Count;
        for (int i = 0; i < coversCount; i++)
        {
            var c = covers[i];
            _coversDestructibles.AddRange(c.GetDestructibles());
        }

        // Player-cover destructibles are gathered only so they can be removed from the lone list
        // below; the capacity guesses two per cover.
        var playerCovers = Scene.Mission.GetCovers(Mission.CoverFilter.Player);
        coversCount = playerCovers.Count;
        var playerCoversDestructibles = new List<Destructible>(coversCount * 2);
        for (int i = 0; i < coversCount; i++)
        {
            var c = playerCovers[i];
            playerCoversDestructibles.AddRange(c.GetDestructibles());
        }

        // Starts from a copy of every scene destructible and removes both cover groups, which
        // leaves the lone ones. Each removal scans the cover lists.
        _nonCoverDestructibles = new List<Destructible>(Scene.Destructibles);
        _nonCoverDestructibles.RemoveAll(d => _coversDestructibles.Contains(d));
        _nonCoverDestructibles.RemoveAll(d => playerCoversDestructibles.Contains(d));

        // Depth rendering is switched on because UpdateMaterial feeds the post-effect depth
        // texture into the material every frame.
        Scene.PostEffects.shouldRenderDepth = true;
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Also reached through Reset, and from UpdateRunning at the maximum radius; the deactivated
    /// object gets no further Update calls.
    /// </summary>
    public void Stop()
    {
        _isRunning = false;
        gameObject.SetActive(false);
        Scene.PostEffects.shouldRenderDepth = false;
    }

    /// <summary>
    /// Stop runs first, so a pulse in progress is halted and depth rendering is released before the
    /// state is rewound.
    /// </summary>
    public void Reset()
    {
        Stop();
        _nonCoverDestructibles.Clear();
        _coversDestructibles.Clear();
        _currentRadius = _baseRadius;
        _currentSpeed = _speed;
    }

    /// <summary>
    /// Builds a hit credited to the player as plasma bullet damage at the destructible's center,
    /// using the cover or the lone damage value.
    /// </summary>
    void DealDamage(Destructible destructible, Vector3 momentum, bool isCover)
    {
        var info = new HitInfo(
            isCover ? _damageToCovers : _damageToLoneDestructibles,
            DamageInfo.Type.Bullet,
            WeaponData.AmmoType.Plasma,
            Scene.Player,
            momentum,
            0, 0, 0, 0,
            destructible.center,
            null,
            0, 0);
        destructible.OnDamage(info);
    }

    void DealDamage(Character character, Vector3 momentum)
    {
        var info = new HitInfo(
            _damageToEnemies,
            DamageInfo.Type.Bullet,
            WeaponData.AmmoType.Plasma,
            Scene.Player,
            momentum,
            0, 0, 0, 0,
            character.Center(),
            null,
            0, 0);
        character.OnDamage(info);
    }

    /// <summary>
    /// Scales the visual to the full maximum diameter and slides it back along local z by maxRadius
    /// - newRadius, so the sphere's far side sits at the current radius. For example, max 20 and
    /// radius 5 give scale 40 and z -15.
    /// </summary>
    void UpdateForm(float oldRadius, float newRadius)
    {
        float size = _maxRadius * 2.0f;
        float z = newRadius - _maxRadius;
        if (visualTransform != null)
        {
            visualTransform.localScale = new Vector3(size, size, size);
            visualTransform.localPosition = new Vector3(0, 0, z);
        }
    }
    void UpdateMaterial()
    {
        if (_activeMaterial == null)
            return;

        if (RecalculateUVs)
        {
            // Tiling follows the radius ratio; for example, base 2 and radius 6 triple the
            // original tiling.
            _activeMaterial.mainTextureScale = _originalUVScale * _currentRadius / _baseRadius;
        }
        _activeMaterial.SetTexture("_DepthTex", Scene.PostEffects.DepthTexture);

        // Alpha stays 1 until the radius comes within one unit of the fade point and is 0 beyond
        // it. For example, max 20 with factor 0.9 puts the fade point at 18, so radius 17.5 gives
        // 0.5.
        var alpha = Mathf.Clamp01((_maxRadius * DisappearDistanceFactor) - _currentRadius);
        _activeMaterial.SetFloat("_Alpha", alpha);
    }

    void UpdateRunning()
    {
        if (!_isRunning)
            return;
        // Fetches the camera again if the cached transform is missing or destroyed.
        if (_mainCameraTransform == null)
        {
            _mainCameraTransform = Scene.MainCamera.transform;
        }

        var oldRadius = _currentRadius;
        // Speed is updated first and the radius then moves with the new speed. For example, speed
        // 5, acceleration 10 and dt 0.1 give speed 6 and a radius gain of 0.6.
        _currentSpeed += Acceleration * Time.deltaTime;
        _currentRadius += _currentSpeed * Time.deltaTime;
        UpdateForm(oldRadius, _currentRadius);

        // Cover Side, Lone Destructible Collision
        var currentRadiusSqr = _currentRadius * _currentRadius;
        // Squared distances are compared with the squared old and new radii, which avoids square
        // roots. A target is hit in the frame in which the front moves past its center.
        var oldRadiusSqr = oldRadius * oldRadius;
        var selfPos = transform.position;
        for (int ci = _coversDestructibles.Count, i = 0; i < ci; ++i)
        {
            var d = _coversDestructibles[i];
            // Despite its name, this is the offset vector from the wall's center, not a squared
            // distance.
            var sqrDist = (d.center - selfPos);
            if (sqrDist.sqrMagnitude.InRange(oldRadiusSqr, currentRadiusSqr))
            {
                // The push points outward with size offsetLength / radius² × 50; for example, a
                // target 5 units away at radius 5 gets 5 / 25 × 50 = 10.
                DealDamage(d, sqrDist / currentRadiusSqr * MOMENTUM, true);
            }
        }

        for (int ci = _nonCoverDestructibles.Count, i = 0; i < ci; ++i)
        {
            var d = _nonCoverDestructibles[i];
            var sqrDist = (d.center - selfPos);
            if (sqrDist.sqrMagnitude.InRange(oldRadiusSqr, currentRadiusSqr))
            {
                DealDamage(d, sqrDist / currentRadiusSqr * MOMENTUM, false);
            }
        }

        // Enemy Collision
        var enemies = Scene.Enemies;
        for (int ci = enemies.Count, i = 0; i < ci; ++i)
        {
            var e = enemies[i];
            var sqrDist = (e.Center() - selfPos);
            if (sqrDist.sqrMagnitude.InRange(oldRadiusSqr, currentRadiusSqr))
            {
                DealDamage(e, sqrDist / currentRadiusSqr * MOMENTUM);
            }
        }

        UpdateMaterial();

        // The frame that reaches the maximum still deals its damage before the wall stops.
        if (_currentRadius >= _maxRadius)
        {
            Stop();
        }
    }

    /// <summary>
    /// Unity calls this only while the object is active, and UpdateRunning also returns early when
    /// the wall isn't running.
    /// </summary>
    void Update()
    {
        UpdateRunning();
    }

}
