using UnityEngine;

// Base of everything a character can carry: weapons (through Equippable) and consumables.
public class Item : MonoBehaviour
{
}
