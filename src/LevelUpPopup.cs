using UnityEngine;
using Zenmetor.Localization;
using Zenmetor.SoundManager;

/// <summary>
/// Level-up notice on the home screen: resolving the pending level up pays the level's rewards and
/// refills energy; the popup shows the new level and the nonzero rewards.
/// </summary>
public class LevelUpPopup : BasePopup
{
	public static LevelUpPopup Open()
	{
		return NUIWindow.Open<LevelUpPopup>();
	}

	public override bool IsCached()
	{
		return false;
	}

	protected override void OnActivate()
	{
		base.OnActivate();

		// Resolved first, so the level and rewards below are those of the new level, and the home
		// screen does not open this popup again.
		Singleton.playerInfo.stats.ResolveLevelUp();

		var title = AttachElement<UIPopupTitle>("PopupTitle");
		SetZOrder(title, -1);
		LayoutAbsolute(title, UIAnchorCustom.Side.Top, 0, -70, _background);
		title.SetText(Strings.GetString("LEVEL UP") + " " + Singleton.playerInfo.stats.level);

		LevelData ld = Singleton.data.GetCurrentLevelData();
		string info = Strings.GetString("Rewards") + "\n";
		info += ld.rewardSoft > 0 ? UIUtil.FormatScCurrencyString(ld.rewardSoft) + "  " : string.Empty;
		info += ld.rewardHard > 0 ? UIUtil.FormatHcCurrencyString(ld.rewardHard) + "  " : string.Empty;
		info += ld.rewardRp > 0 ? UIUtil.FormatRpCurrencyString(ld.rewardRp) + "  " : string.Empty;

		var text = AttachLabel(34, 900);
		SetZOrder(text, -1);
		LayoutAbsolute(text, UIAnchorCustom.Side.Center, 0, 30, _background);
		text.text = info;

		var button = AttachPrefab<UIMainButton>("MainButton", transform);
		SetZOrder(button, -1);
		LayoutAbsolute(button, UIAnchorCustom.Side.Bottom, 0, 100, _background);
		button.SetStyle(UIMainButton.Style.Positive);
		button.SetText(Strings.GetString("CONTINUE"));
		button.onClick = Close;

		var effect = SoundManager.Instance.GetEffect("STING_levelup");
		if (effect != null)
		{
			effect.Play();
			effect.Dispose();
		}
	}
}
