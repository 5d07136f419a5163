using System.Collections.Generic;
using UnityEngine;

// The weapons a human carries. startWeapons (a list of weapon names, from the character's data)
// are added when it starts unless cleared first, as the player does; the first weapon added is
// the one held.
public class HumanInventory : MonoBehaviour
{
	public string startWeapons;

	public List<Weapon> weapons = new List<Weapon>();

	public Weapon weapon { get; private set; }

	private Human _owner;

	void Awake()
	{
		_owner = GetComponent<Human>();
	}

	void Start()
	{
		if (!string.IsNullOrEmpty(startWeapons))
		{
			foreach (var name in Util.HumanListToList(startWeapons))
			{
				if (Singleton.data.weapons.ContainsKey(name))
				{
					AddWeapon(name);
				}
			}
		}
	}

	public Weapon AddWeapon(string name)
	{
		Weapon added = Singleton.data.weapons[name].Create();
		added.transform.parent = transform;
		added.transform.localPosition = Vector3.zero;
		added.SetOwner(_owner);
		weapons.Add(added);

		if (weapon == null)
		{
			Equip(added);
		}
		return added;
	}

	public void Equip(Weapon newWeapon)
	{
		weapon = newWeapon;
		_owner.humanWeapon.Attach(newWeapon);
	}
}
