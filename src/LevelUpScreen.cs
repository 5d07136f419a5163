/*
 * A level-up popup. On activation it resolves the pending level-up in player stats, shows the new
 * level and the non-zero rewards of the current level data, plays the appear animations, and plays
 * a sting sound. Awake wires Continue to return home and Share to post the level to Facebook, and
 * Start sets the button texts.
 */
using UnityEngine;
using Zenmetor.SoundManager;

public sealed class LevelUpScreen : BaseHomeScreen
{
	public static LevelUpScreen Open() {
		return NUIWindow.Open<LevelUpScreen>();
	}
	
	private UILabel _titleLabel;
	private UILabel _infoLabel;
	private UIMainButton _okButton;
	private UIMainButton _shareButton;
	
	void Awake()
	{
		GetComponent(ref _okButton, "Center/OkButton");
		GetComponent(ref _shareButton, "Center/ShareButton");
		_titleLabel = transform.Find("Center/TitleLabel").GetComponent<UILabel>();
		_infoLabel = transform.Find("Center/InfoLabel").GetComponent<UILabel>();

		_okButton.onClick += () => Singleton.nui.OpenHomeScreen();
		_shareButton.onClick += () => OnShareButtonClick();
	}
	
	void Start()
	{
		_okButton.SetText("CONTINUE".Loc());
		_shareButton.SetText("SHARE".Loc());
	}
	
	protected override void OnActivate()
	{
		base.OnActivate();
		// The level-up is resolved before the title reads the level, so the title shows the
		// resolved level.
		Singleton.playerInfo.stats.ResolveLevelUp();

		SetBackButtonAction(null);
		
		_titleLabel.text = "LEVEL UP".Loc() + " " + Singleton.playerInfo.stats.level;
		
		LevelData ld = Singleton.data.GetCurrentLevelData();
		
		string info = "Rewards".Loc() + " ";
		// Only non-zero rewards are appended, each followed by two spaces. Soft 100, hard 0 and RP
		// 5 give "Rewards 100 SC  5 RP  ".
		info += ld.rewardSoft > 0 ? ld.rewardSoft + " " + "SC".Loc() + "  " : string.Empty;
		info += ld.rewardHard > 0 ? ld.rewardHard + " " + "HC".Loc() + "  " : string.Empty;
		info += ld.rewardRp > 0 ? ld.rewardRp + " " + "RP".Loc() + "  " : string.Empty;
		_infoLabel.text = info;
		
		_shareButton.PlayAppearAnimation(0);
		_okButton.PlayAppearAnimation(0.2f);
		
		_shareButton.gameObject.SetActive(Singleton.playerInfo.stats.tutorialState == Tutorial.FinalStateName);
		_shareButton.gameObject.SetActive(false);
		
		_homeOverlay.ShowBlackSuitInfo(true);

		// The effect is played and then disposed, and nothing plays when it is not found.
		var effect = SoundManager.Instance.GetEffect("STING_levelup");
		if(effect != null)
		{
			effect.Play();
			effect.Dispose();
		}
	}
	
	private void OnShareButtonClick()
	{
		if (!Util.DoRarelyReal(this, "fb_antispam", 1.5f))
			return;
				
		// After a successful post, the share button is destroyed so it cannot post again, and an
		// info popup confirms the post.
		if (FacebookManager.PostLevelUpMessageToWall(Singleton.playerInfo.stats.level)) {
			Destroy(_shareButton.gameObject);
			InfoPopup inp = InfoPopup.Open ();
			inp.Init ("Facebook".Loc (), "Level Up message was posted on the wall.".Loc ());
			inp.AddButton ("Ok");
		}
	}
}
