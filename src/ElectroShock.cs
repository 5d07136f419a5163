/*
 * Overrides only the dynamic lighting colour, fixed from byte values.
 */
using UnityEngine;

// Electricity: a violet-white shock.
public class ElectroShock : AnimatedCharacterElementalShock
{
	protected override Color GetDynamicLightingColor()
	{
		return Util.ColorFromBytes(200, 170, 255, 255);
	}
}
