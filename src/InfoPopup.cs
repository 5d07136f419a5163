using System;
using UnityEngine;

/// <summary>
/// Message popup built in code: a title, a text and a row of buttons added by the caller. Every
/// button runs its action and then closes the popup. The close button starts hidden.
/// </summary>
public class InfoPopup : BasePopup
{
	private UIPopupTitle _title;
	private UILabel _textLabel;
	private UIGridLayout _buttons;
	private bool _centerButtons;

	public static InfoPopup Open()
	{
		return NUIWindow.Open<InfoPopup>();
	}

	// Callers rename the popup and add buttons to it, so a reused instance would keep both.
	public override bool IsCached()
	{
		return false;
	}

	protected override void OnActivate()
	{
		base.OnActivate();
		closeButtonEnabled = false;

		_title = AttachElement<UIPopupTitle>("PopupTitle");
		SetZOrder(_title, -1);

		_textLabel = AttachLabel(34, 900);
		SetZOrder(_textLabel, -1);

		_buttons = (new GameObject("Buttons")).AddComponent<UIGridLayout>();
		Util.SetParentAndReset(_buttons.transform, transform);
		_buttons.Width = 1000;
		SetZOrder(_buttons, -1);

		Layout();
	}

	public void Init(string title, string text)
	{
		SetTitle(title);
		SetText(text);
	}

	public void SetTitle(string title)
	{
		_title.SetText(title);
	}

	public void SetText(string text)
	{
		_textLabel.text = text;
	}

	public void SetTitleActive(bool active)
	{
		_title.gameObject.SetActive(active);
	}

	public void SetHeight(float value)
	{
		height = value;
		Layout();
	}

	/// <summary>
	/// Stacks the buttons in one column in the middle of the popup instead of a row at the bottom.
	/// Call it before adding buttons.
	/// </summary>
	public void CenterButtons()
	{
		_centerButtons = true;
		Layout();
	}

	public UIMainButton AddButton(string text)
	{
		return AddButton(text, UIMainButton.Style.Normal, null);
	}

	public UIMainButton AddButton(string text, UIMainButton.Style style)
	{
		return AddButton(text, style, null);
	}

	public UIMainButton AddButton(string text, UIMainButton.Style style, Action onClick)
	{
		var button = AttachPrefab<UIMainButton>("MainButton", _buttons.transform);
		button.SetText(text);
		button.SetStyle(style);
		button.onClick = () =>
		{
			if (onClick != null)
			{
				onClick();
			}
			Close();
		};
		if (_centerButtons)
		{
			_buttons.AddItemInCol(button.gameObject, 0);
		}
		else
		{
			_buttons.AddItemInRow(button.gameObject);
		}
		return button;
	}

	private void Layout()
	{
		LayoutAbsolute(_title, UIAnchorCustom.Side.Top, 0, -70, _background);
		LayoutAbsolute(_textLabel, UIAnchorCustom.Side.Center, 0, 30, _background);
		if (_centerButtons)
		{
			LayoutAbsolute(_buttons, UIAnchorCustom.Side.Center, 0, 0, _background);
		}
		else
		{
			LayoutAbsolute(_buttons, UIAnchorCustom.Side.Bottom, 0, 100, _background);
		}
	}
}
