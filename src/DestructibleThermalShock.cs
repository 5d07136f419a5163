/*
 * Adds no members, giving the destructible elemental shock its own thermal type.
 */
using UnityEngine;

public class DestructibleThermalShock : DestructibleElementalShock
{
}
