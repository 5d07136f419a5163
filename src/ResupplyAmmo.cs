// Refills the ammunition of a character's weapons.
public static class ResupplyAmmo
{
	public static void ResupplyAll(HumanInventory inventory)
	{
		foreach (var weapon in inventory.weapons)
		{
			weapon.AddAmmo(weapon.GetAmmoClipSize() - weapon.GetAmmoInClip());
			weapon.AddTotalAmmo(weapon.GetMaxAmmo() - weapon.GetAmmoInBackpack());
		}
	}
}
