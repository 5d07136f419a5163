using UnityEngine;

/// <summary>
/// A title label with an underline sized to its text (children "Label" and "Line").
/// </summary>
public class UIPopupTitle : NUIElement
{
	public UILabel label;
	public UISprite line;

	void Awake()
	{
		GetComponent(ref label, "Label");
		GetComponent(ref line, "Line");
	}

	public void SetText(string text)
	{
		label.text = text;
		UIUtil.SetWidth(line, UIUtil.GetTextSize(label).x + 40f);
	}

	public void SetText(string text, int fontSize)
	{
		UIUtil.SetFontSize(label, fontSize);
		SetText(text);
	}
}
