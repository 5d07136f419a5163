/*
 * Every page switch destroys the button grid and builds a new one, so only one page's buttons are
 * shown at a time. Because the popup is not cached, each Open starts again from the two page
 * buttons, and each entry closes the popup before it acts.
 */
using System;
using System.Linq;
using UnityEngine;

/// <summary>
/// Debug popup: a column of buttons, either the two pages or one page's entries. An enemy entry
/// spawns that enemy in the running mission, a mission entry loads that mission.
/// </summary>
public class CheatsPopup : BasePopup
{
	private UIGridLayout _list;

	public static CheatsPopup Open()
	{
		return NUIWindow.Open<CheatsPopup>();
	}

	public override bool IsCached()
	{
		return false;
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		SetSize(1100f, 1000f);
		ShowPages();
	}

	private void ShowPages()
	{
		ClearList();
		AddEntry("ENEMIES", OpenEnemies);
		AddEntry("MISSIONS", OpenMissions);
	}

	public void OpenEnemies()
	{
		ClearList();
		// Enemies with the hostage mod are left out, and the ids follow the order of the enemies
		// dictionary.
		var ids = Singleton.data.enemies.Values.Where(e => !e.HasMod("hostage")).Select(e => e.id);
		foreach (var id in ids)
		{
			// Each entry's click handler keeps its own copy of the id.
			var enemyId = id;
			AddEntry(enemyId, () =>
			{
				Close();
				// With no running scene the click only closes the popup; otherwise the enemy
				// spawns under a found or created "/CheatsWave" object.
				if (Scene.Exists())
				{
					Scene.Hive.Spawn(enemyId, Util.FindOrCreate("/CheatsWave"));
				}
			});
		}
	}

	public void OpenMissions()
	{
		ClearList();
		foreach (var mission in Singleton.data.missions.Values)
		{
			var m = mission;
			AddEntry(m.id, () =>
			{
				Close();
				Singleton.game.GoToGameLevel(m);
			});
		}
	}

	private void ClearList()
	{
		if (_list != null)
		{
			Destroy(_list.gameObject);
		}
		// The new grid is parented and reset under the popup, is 900 high, and is drawn in front
		// of the background.
		_list = (new GameObject("List")).AddComponent<UIGridLayout>();
		Util.SetParentAndReset(_list.transform, transform);
		_list.Height = 900;
		SetZOrder(_list, -1);
		LayoutAbsolute(_list, UIAnchorCustom.Side.Center, 0, 0, _background);
	}

	private void AddEntry(string text, Action onClick)
	{
		var button = AttachPrefab<UIMainButton>("MainButton", _list.transform);
		button.SetText(text);
		button.onClick = onClick;
		_list.AddItemInCol(button.gameObject, 0);
	}
}
