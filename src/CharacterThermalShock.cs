/*
 * Supplies a fixed byte-defined lighting color and the effects manager's thermal shock emitter to
 * the base character shock.
 */
using UnityEngine;

public class CharacterThermalShock : AnimatedCharacterElementalShock
{
    protected override Color GetDynamicLightingColor()
    {
        return Util.ColorFromBytes(254, 175, 120, 255);
    }

    protected override ParticleSystem GetAnimationEmitter()
    {
        return Scene.EffectsManager.characterThermalShock;
    }
}
