using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

public class WeaponsSave : BaseSave<WeaponsSave, WeaponsSave.Controller>
{
	public class Controller : BaseSave<WeaponsSave, Controller>.BaseController
	{
		public Action<string> onWeaponEquipped = a => {};
		
		public Controller() : base() {}

		// helpers
		
		public void CheckPersistence()
		{
			// clean unrelevant entries
			Data data = Singleton.data;
			foreach (string key in new List<string>(_save.weapons.Keys))
			{
				if (!data.weapons.ContainsKey(key))
					_save.weapons.Remove(key);
			}
			
			if (!_save.weapons.ContainsKey(Singleton.data.common.startWeapon))
				AddWeapon(Singleton.data.common.startWeapon);

			// pick weapon if invalid

			if (String.IsNullOrEmpty(_save.equippedWeapon) || !data.weapons.ContainsKey(_save.equippedWeapon)) {
				// Relies on the start weapon having been added above, so that First() always has
				// an entry to return.
				_save.equippedWeapon = _save.weapons.First().Key;
			}
            
			if (!_save.weapons.ContainsKey(_save.equippedWeapon))
				AddWeapon(_save.equippedWeapon);
			
			//Make sure, the equipped weapon is only that one, that is + available (guaranteed 'standard' weapon).
			MakeSureEquippedWeaponAvailableByDLC();
		}
		
		public void MakeSureEquippedWeaponAvailableByDLC()
		{
			Data data = Singleton.data;
			if (data.weapons[_save.equippedWeapon].IsLockedByDLC())
			{
				// If every owned weapon is locked by DLC, the equipped weapon is left unchanged.
				foreach(var key in _save.weapons.Keys)
				{
					//If the current player weapon is in possession, but locked by DLC, switch to another one.
					if (data.weapons.ContainsKey(key) && !data.weapons[key].IsLockedByDLC())
					{
						EquipWeapon(key);
						break;
					}
				}
			}
		}
		
		public bool HasWeapon(string item)
		{
			return _save.weapons.ContainsKey(item);
		}

		public void AddWeapon(string item)
		{
			if (_save.weapons.ContainsKey(item)) {
			} else {
				// Ownership is a set; the value is always 1 and a duplicate add leaves it as it
				// is.
				_save.weapons.Add(item, 1); // count must be 1
			}
			flush = true;
		}
		
		public void EquipWeapon(string weapon)
		{
			// Weapons that are not owned are silently ignored.
			if (!HasWeapon(weapon)) return;
			_save.equippedWeapon = weapon;
			
			//this line of beauty will start downloading the AssetBundle for the equipped weapon,
			//whether that be an internal or external weapon bundle.
			if (Singleton.data.weapons[_save.equippedWeapon].IsLockedByDLC())
				Singleton.data.weapons[_save.equippedWeapon].DownloadDLC();
            
			onWeaponEquipped(weapon);
			flush = true;
		}
		
		public bool IsEquipped(string weapon)
		{
			return _save.equippedWeapon == weapon;
		}
	
		public string GetEquippedWeapon()
		{
			return _save.equippedWeapon;
		}

		public WeaponData GetEquippedWeaponData()
		{
			return Singleton.data.weapons[GetEquippedWeapon()];
		}

		public string[] EnumerateWeapons()
		{
			return _save.weapons.Keys.ToArray();
		}
		
	}
	
	// save file
	
	public string equippedWeapon;
	public XmlDictionary<string, int> weapons = new XmlDictionary<string, int>();
}
