using System.Collections.Generic;

public class CostumesSave : BaseSave<CostumesSave, CostumesSave.Controller>
{
	public class Controller : BaseController
	{
		/// <summary>
		/// Drops costumes that are no longer in the data and makes sure the start costume is owned
		/// and something owned is equipped.
		/// </summary>
		public void CheckPersistence()
		{
			Data data = Singleton.data;
			if (_save.costumes.RemoveAll(c => !data.costumes.ContainsKey(c)) > 0)
				flush = true;

			AddCostume(data.common.startCostume);

			if (string.IsNullOrEmpty(_save.equippedCostume) || !HasCostume(_save.equippedCostume))
				EquipCostume(data.common.startCostume);
		}

		public bool HasCostume(string costume)
		{
			return _save.costumes.Contains(costume);
		}

		public void AddCostume(string costume)
		{
			if (!HasCostume(costume))
			{
				_save.costumes.Add(costume);
				flush = true;
			}
		}

		/// <summary>
		/// Costumes that are not owned are ignored.
		/// </summary>
		public void EquipCostume(string costume)
		{
			if (!HasCostume(costume)) return;
			_save.equippedCostume = costume;
			flush = true;
		}

		public bool IsEquipped(string costume)
		{
			return _save.equippedCostume == costume;
		}

		public string GetEquippedCostume()
		{
			return _save.equippedCostume;
		}

		public CostumeData GetEquippedCostumeData()
		{
			return Singleton.data.costumes[GetEquippedCostume()];
		}
	}

	public string equippedCostume;
	public List<string> costumes = new List<string>();
}
