// The cheat that keeps a weapon from heating up.
public class OverheatDisabledModifier : WeaponModifier
{
	public override float GetHeatPerShotModifier() { return 0; }
}
