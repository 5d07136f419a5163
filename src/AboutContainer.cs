/*
 * Fills a pause popup container with the localized about text after its base setup.
 */
using Zenmetor.Localization;

public class AboutContainer : PausePopupContainerWithText
{
    public override void Init(PausePopup parentWindow, float width, float height)
    {
        base.Init(parentWindow, width, height);

        SetText(Strings.GetString("IDS_ABOUT_DIALOG_TEXT"));
    }
}
