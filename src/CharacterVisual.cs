using System.Linq;
using UnityEngine;

// How a character looks beyond its animation: a timed outline, the dissolve it fades out with
// when it dies, and its blob shadows (the character's shadowAnchors).
public class CharacterVisual : MonoBehaviour
{
	private Character _character;
	private float _outlineUntil = -1;

	private Renderer[] _dissolving;
	private float _dissolveStart;
	private float _dissolveTime;
	private bool _dissolveStarted;
	private Color _dissolveColor;

	private bool _shadowAdaptive;
	private Transform _hip;

	void Awake()
	{
		_character = GetComponent<Character>();
	}

	public void Outline(float duration, Color color, bool zAlways)
	{
		Singleton.visual.ShowOutline(gameObject, color, zAlways);
		_outlineUntil = Time.time + duration;
	}

	public void Dissolve(float disappearanceTime, float delay, Color color)
	{
		Dissolve<Renderer>(disappearanceTime, delay, color);
	}

	// After the delay, the renderers of type R switch to the dissolve shader and dissolve over
	// disappearanceTime.
	public void Dissolve<R>(float disappearanceTime, float delay, Color color) where R : Renderer
	{
		_dissolving = GetComponentsInChildren<R>().Cast<Renderer>().ToArray();
		_dissolveStart = Time.time + delay;
		_dissolveTime = Mathf.Max(disappearanceTime, 0.01f);
		_dissolveColor = color;
		_dissolveStarted = false;
	}

	// In adaptive mode the shadows follow the hips (of a falling body) instead of the root.
	public void SetShadowAdaptiveMode(bool flag)
	{
		_shadowAdaptive = flag;
		GameObject hip = Util.FindChildInHierarchy(gameObject, "HIP_Bone");
		_hip = hip ? hip.transform : null;
	}

	public void ShowShadow(bool show)
	{
		if (_character == null) return;
		foreach (var anchor in _character.shadowAnchors)
		{
			if (anchor) anchor.SetActive(show);
		}
	}

	void Update()
	{
		if (_outlineUntil >= 0 && Time.time > _outlineUntil)
		{
			_outlineUntil = -1;
			Singleton.visual.HideOverlays(gameObject);
		}

		if (_dissolving != null && Time.time >= _dissolveStart)
		{
			float k = Mathf.Clamp01((Time.time - _dissolveStart) / _dissolveTime);
			foreach (var r in _dissolving)
			{
				if (!r) continue;
				if (!_dissolveStarted)
				{
					r.material.shader = Singleton.visual.characterDissolveShader;
					r.material.SetTexture("_NoiseTex", Singleton.visual.noiseTexture);
					r.material.SetColor("_DissolveColor", _dissolveColor);
				}
				r.material.SetFloat("_Dissolve", k);
			}
			_dissolveStarted = true;
			if (k >= 1)
			{
				foreach (var r in _dissolving) if (r) r.enabled = false;
				_dissolving = null;
			}
		}
	}

	void LateUpdate()
	{
		if (_shadowAdaptive && _hip != null && _character != null)
		{
			foreach (var anchor in _character.shadowAnchors)
			{
				if (anchor)
				{
					Vector3 p = _hip.position;
					p.y = anchor.transform.position.y;
					anchor.transform.position = p;
				}
			}
		}
	}
}
