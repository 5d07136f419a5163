/// <summary>
/// A main button with a corner badge that shows only while it has text.
/// </summary>
public class UIMainButtonWithBadge : UIMainButton
{
	public UILabel badgeLabel;

	public void SetBadgeText(string text)
	{
		badgeLabel.text = text;
		badgeLabel.transform.parent.gameObject.SetActive(!string.IsNullOrEmpty(text));
	}
}
