/// <summary>
/// A button with a label and a background sprite, both set on its view.
/// </summary>
public class UISimpleButton : UIBaseButton
{
	public UILabel textLabel;
	public UISprite background;

	public void SetText(string text)
	{
		textLabel.text = text;
	}
}
