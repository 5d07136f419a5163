using UnityEngine;
using Zenmetor.Localization;

/// <summary>
/// Invite-code entry from the pause menu: the player types a code and OK hands it to the invite
/// codes save, which tells whether it was taken; the answer is shown in an info popup.
/// </summary>
public class MGMCodePopup : BasePopup
{
	private UIInput _input;

	public static MGMCodePopup Open()
	{
		return NUIWindow.Open<MGMCodePopup>();
	}

	public override bool IsCached()
	{
		return false;
	}

	protected override void OnActivate()
	{
		base.OnActivate();

		var title = AttachElement<UIPopupTitle>("PopupTitle");
		SetZOrder(title, -1);
		LayoutAbsolute(title, UIAnchorCustom.Side.Top, 0, -70, _background);
		title.SetText(Strings.GetString("ENTER THE CODE"));

		_input = AttachPrefab<UIInput>("CodeInput", transform);
		SetZOrder(_input, -1);
		LayoutAbsolute(_input, UIAnchorCustom.Side.Center, 0, 30, _background);

		var button = AttachPrefab<UIMainButton>("MainButton", transform);
		SetZOrder(button, -1);
		LayoutAbsolute(button, UIAnchorCustom.Side.Bottom, 0, 100, _background);
		button.SetStyle(UIMainButton.Style.Positive);
		button.SetText(Strings.GetString("Ok"));
		button.onClick = Submit;
	}

	private void Submit()
	{
		var code = _input.text != null ? _input.text.Trim() : string.Empty;
		if (code.Length == 0)
		{
			return;
		}
		Close();
		bool accepted = Singleton.playerInfo.mgmCodes.UseCode(code);
		Singleton.playerInfo.Save();
		Singleton.nui.ShowInfoPopup(accepted ? Strings.GetString("The code was accepted.") : Strings.GetString("This code can not be used."));
	}
}
