/*
 * Vertical list of stat rows drawn from a pool. Init grows the pool of StatsInfoElement rows to a
 * maximum and ClearStats hides them all. Each AddStat call shows and fills the next hidden row,
 * then spreads the visible rows over the fixed height. Call Init before adding and ClearStats
 * before refilling, because rows are handed out strictly in order.
 */
using System.Collections.Generic;
using UnityEngine;

public class StatsGrid : MonoBehaviour
{
	private UIGrid _grid;
	private int _statsCount;
	/// <summary>
	/// The pool only grows, and the first _statsCount entries are the rows in use.
	/// </summary>
	private List<StatsInfoElement> _statsInfoElements = new List<StatsInfoElement>();

	/// <summary>
	/// Total height shared by the visible rows.
	/// </summary>
	public float height = 200f;

	public void Init(int maxCount)
	{
		_grid = Util.GetOrAddComponent<UIGrid>(gameObject);
		_grid.arrangement = UIGrid.Arrangement.Vertical;
		// Creates only the missing rows, so calling Init again with the same or a smaller count
		// adds nothing.
		while (_statsInfoElements.Count < maxCount)
		{
			StatsInfoElement statsInfoElement = Util.CreateGameObject("StatsInfoElement").GetComponent<StatsInfoElement>();
			Util.SetParentAndReset(statsInfoElement.transform, _grid.transform);
			_statsInfoElements.Add(statsInfoElement);
		}
	}

	public void ClearStats()
	{
		_statsInfoElements.ForEach(delegate(StatsInfoElement e)
		{
			e.gameObject.SetActive(false);
		});
		_statsCount = 0;
	}

	public void AddStat(string name, float val, float alternativeVal, float maxVal, StatsInfoElement.Mode mode)
	{
		AddStat(name, val, alternativeVal, maxVal, mode, null, Color.white, false);
	}

	public void AddStat(string name, float val, float alternativeVal, float maxVal, StatsInfoElement.Mode mode, bool blueMinus)
	{
		AddStat(name, val, alternativeVal, maxVal, mode, null, Color.white, blueMinus);
	}

	public void AddStat(string name, float val, float alternativeVal, float maxVal, StatsInfoElement.Mode mode, string iconSprite, Color iconColor, bool blueMinus)
	{
		// Once every pooled row is in use, further stats are dropped without notice.
		if (_statsCount < _statsInfoElements.Count)
		{
			_statsInfoElements[_statsCount].gameObject.SetActive(true);
			// Zero substitutes turn substitution off in the row, clearing any range left over from
			// earlier use.
			_statsInfoElements[_statsCount].SetSubstituteValues(0f, 0f);
			_statsInfoElements[_statsCount].SetInfo(name, val, alternativeVal, maxVal, mode, iconSprite, iconColor, blueMinus);
			_statsCount++;
			Reposition();
		}
	}

	public void AddStatWithSubstitutions(string name, float val, float alternativeVal, float maxVal, float minSub, float maxSub, StatsInfoElement.Mode mode)
	{
		AddStatWithSubstitutions(name, val, alternativeVal, maxVal, minSub, maxSub, mode, null, Color.white, false);
	}

	public void AddStatWithSubstitutions(string name, float val, float alternativeVal, float maxVal, float minSub, float maxSub, StatsInfoElement.Mode mode, bool blueMinus)
	{
		AddStatWithSubstitutions(name, val, alternativeVal, maxVal, minSub, maxSub, mode, null, Color.white, blueMinus);
	}

	public void AddStatWithSubstitutions(string name, float val, float alternativeVal, float maxVal, float minSub, float maxSub, StatsInfoElement.Mode mode, string iconSprite, Color iconColor, bool blueMinus)
	{
		if (_statsCount < _statsInfoElements.Count)
		{
			_statsInfoElements[_statsCount].gameObject.SetActive(true);
			_statsInfoElements[_statsCount].SetSubstituteValues(minSub, maxSub);
			_statsInfoElements[_statsCount].SetInfo(name, val, alternativeVal, maxVal, mode, iconSprite, iconColor, blueMinus);
			_statsCount++;
			Reposition();
		}
	}

	private void Reposition()
	{
		// Each visible row gets an equal share: a height of 200 over 4 rows gives cells 50 high.
		float num = ((_statsCount > 0) ? (height / (float)_statsCount) : 1f);
		_grid.cellHeight = num;
		_grid.Reposition();
	}

	public void PlayAppearAnimation()
	{
		if (Singleton.quality.AdvancedUIAnimations)
		{
			float num = 0f;
			{
				foreach (StatsInfoElement statsInfoElement in _statsInfoElements)
				{
					if (statsInfoElement.gameObject.activeSelf)
					{
						statsInfoElement.PlayAppearAnimation(num);
						// Active rows start 0.15 apart, giving delays of 0, 0.15, 0.3 and so on.
						num += 0.15f;
					}
				}
				return;
			}
		}
	}

	private void Update()
	{
	}
}
