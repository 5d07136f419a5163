using UnityEngine;

// Frost: a pale blue shock.
public class CryoShock : AnimatedCharacterElementalShock
{
	protected override Color GetDynamicLightingColor()
	{
		return Util.ColorFromBytes(140, 210, 255, 255);
	}
}
