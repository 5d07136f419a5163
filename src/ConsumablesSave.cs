/*
 * Keeps the player's count of each consumable by id; the controller reads, adds to and repairs the
 * counts, and sets flush after each change.
 */
using System.Collections.Generic;
using System.Linq;

public class ConsumablesSave : BaseSave<ConsumablesSave, ConsumablesSave.Controller>
{
	public class Controller : BaseController
	{
		public int GetConsumableCount(string id)
		{
			int count = 0;
			// An id never added leaves count at 0, so unknown consumables read as none owned.
			_save.consumables.TryGetValue(id, out count);
			return count;
		}

		public void AddConsumable(string id, int count)
		{
			_save.consumables[id] = GetConsumableCount(id) + count;
			flush = true;
		}

		/// <summary>
		/// A count below zero left by an older save is raised to zero.
		/// </summary>
		public void CheckSavePersistence()
		{
			// The negative keys are copied to a list first, so the dictionary is not changed while
			// its keys are being enumerated.
			foreach (string key in _save.consumables.Keys.Where(k => _save.consumables[k] < 0).ToList())
			{
				_save.consumables[key] = 0;
				flush = true;
			}
		}
	}

	public XmlDictionary<string, int> consumables = new XmlDictionary<string, int>();
}
