/*
 * Subclasses supply the colour and the emitter; Init applies both once the base shock is set up,
 * Update keeps the emitter on the target's centre, and OnFinish, which the base Update calls when
 * the time runs out, sets black and stops the emitter.
 */
using UnityEngine;

// A character shock that shows: the character's materials take the shock's light colour and the
// shock's emitter plays on the character while it lasts.
public class AnimatedCharacterElementalShock : CharacterElementalShock
{
	private ParticleSystem _emitter;

	protected virtual Color GetDynamicLightingColor()
	{
		return Color.white;
	}

	protected virtual ParticleSystem GetAnimationEmitter()
	{
		return null;
	}

	public override void Init(Vector3 position, float duration, float dpsHumans, float dpsRobots, float dpsCovers, WeaponData.AmmoType ammo, Character source)
	{
		base.Init(position, duration, dpsHumans, dpsRobots, dpsCovers, ammo, source);
		SetLighting(GetDynamicLightingColor());
		_emitter = GetAnimationEmitter();
		if (_emitter != null)
		{
			// With no Character on this object, the emitter stays at the hit position.
			_emitter.transform.position = _target != null ? _target.Center() : position;
			_emitter.Play(true);
		}
	}

	protected override void Update()
	{
		if (_emitter != null && _target != null)
		{
			_emitter.transform.position = _target.Center();
		}
		base.Update();
	}

	protected override void OnFinish()
	{
		SetLighting(Color.black);
		if (_emitter != null)
		{
			_emitter.Stop(true);
		}
	}

	private void SetLighting(Color color)
	{
		foreach (var r in GetComponentsInChildren<Renderer>())
		{
			// Renderer.material hands each renderer its own material instance, so only this
			// character is tinted.
			r.material.SetColor("_DynamicLightColor", color);
		}
	}
}
