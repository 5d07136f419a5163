/*
 * Stores unlocked ability ids in the save; AddAbility adds an id once and marks the part for
 * writing.
 */
using System.Collections.Generic;

public class AbilitiesSave : BaseSave<AbilitiesSave, AbilitiesSave.Controller>
{
	public class Controller : BaseController
	{
		public bool HasAbility(string id)
		{
			return _save.abilities.Contains(id);
		}

		public void AddAbility(string id)
		{
			if (!HasAbility(id))
			{
				_save.abilities.Add(id);
				flush = true;
			}
		}
	}

	public List<string> abilities = new List<string>();
}
