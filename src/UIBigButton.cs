/// <summary>
/// The large offer button: action and price on top, a description, and the old price beside.
/// </summary>
public class UIBigButton : UIMainButton
{
	public UILabel label3;
	public UILabel label4;

	public void SetText(string text1, string text2, string text3, string text4)
	{
		SetText(text1, text2);
		label3.text = text3;
		label4.text = text4;
	}
}
