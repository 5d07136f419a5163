// A used-up item that causes damage, like a thrown grenade; projectiles and blasts carry it along
// with their source.
public class Consumable : Item
{
}
