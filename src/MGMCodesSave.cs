using System.Collections.Generic;

/// <summary>
/// Save part of the invite codes the player has entered; each code is taken only once.
/// </summary>
public class MGMCodesSave : BaseSave<MGMCodesSave, MGMCodesSave.Controller>
{
	public class Controller : BaseController
	{
		/// <summary>
		/// Records the code and returns true, or returns false for a code entered before.
		/// </summary>
		public bool UseCode(string code)
		{
			if (_save.usedCodes.Contains(code))
				return false;
			_save.usedCodes.Add(code);
			flush = true;
			return true;
		}
	}

	public List<string> usedCodes = new List<string>();
}
