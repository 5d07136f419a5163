using System;
using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Icon of a mission class on the missions map (and in the mission info panel): the class sprite
/// from NUI's icon settings, the class name and the tier progress. A tap reports the icon through
/// onClick; the selection mark shows while it is selected.
/// </summary>
public class MapIcon : NUIElement
{
	public Action<MapIcon> onClick;

	private UISprite _icon;
	private UILabel _label;
	private UILabel _progressLabel;
	private Transform _selection;

	public string missionClass { get; private set; }

	/// <summary>
	/// The selection mark; MissionsScreen projects its position to place tutorial windows.
	/// </summary>
	public Transform selectionTransfrom
	{
		get { return _selection; }
	}

	public bool selected
	{
		set
		{
			_selection.gameObject.SetActive(value);
		}
	}

	void Awake()
	{
		GetComponent(ref _icon, "Icon");
		GetComponent(ref _label, "Label");
		GetComponent(ref _progressLabel, "ProgressLabel");
		GetComponent(ref _selection, "Selection");
		_selection.gameObject.SetActive(false);

		var button = GetComponent<UIBaseButton>();
		if (button != null)
		{
			button.onClick += () =>
			{
				if (onClick != null)
				{
					onClick(this);
				}
			};
		}
	}

	public void Init(string missionClass, int tier)
	{
		this.missionClass = missionClass;
		if (string.IsNullOrEmpty(missionClass))
		{
			return;
		}

		_icon.spriteName = Singleton.nui.iconsSetting.GetSpriteName(missionClass);
		_label.text = Strings.GetString(MissionData.GetPureMissionClass(missionClass));

		int current;
		int total;
		Singleton.playerInfo.missions.ProgressOf(missionClass, tier, out current, out total);
		_progressLabel.text = total > 0 ? string.Format("{0}/{1}", current, total) : string.Empty;
	}
}
