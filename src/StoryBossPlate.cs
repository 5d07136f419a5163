using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Card of a storyline boss: portrait from "Bosses/{image}", name, and a stamp once defeated.
/// </summary>
public class StoryBossPlate : NUIElement
{
	private UITexture _portrait;
	private UILabel _nameLabel;
	private GameObject _defeatedStamp;

	public static StoryBossPlate Create()
	{
		return NUIElement.Create<StoryBossPlate>();
	}

	void Awake()
	{
		GetComponent(ref _portrait, "Portrait");
		GetComponent(ref _nameLabel, "NameLabel");
		_defeatedStamp = Util.FindChild(this, "Defeated");
	}

	public void Init(BossData boss, bool defeated)
	{
		_portrait.mainTexture = Resources.Load(string.Format("Bosses/{0}", boss.image), typeof(Texture)) as Texture;
		_nameLabel.text = Strings.GetString(boss.name);
		_defeatedStamp.SetActive(defeated);
	}
}
