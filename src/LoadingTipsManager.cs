using System.Linq;
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Hands out the tips shown in the loading window, in the order of their index and round again.
/// </summary>
public class LoadingTipsManager : MonoBehaviour
{
	private int _next;

	/// <summary>
	/// The next tip's text, localised, with its parameters (a human list) filled in; empty when
	/// the data holds no tips.
	/// </summary>
	public string GetNextTip()
	{
		var tips = Singleton.data.loadingTips.Values.OrderBy(t => t.tipIndex).ToList();
		if (tips.Count == 0)
			return string.Empty;

		var tip = tips[_next % tips.Count];
		_next++;
		var args = string.IsNullOrEmpty(tip.tipTextParams) ? new object[0] : Util.HumanListToList(tip.tipTextParams).Cast<object>().ToArray();
		return Strings.GetStringFormat(tip.tipTextId, args);
	}
}
