/// <summary>
/// The home screen's missions button: a simple button whose arrows are animated in its view.
/// </summary>
public class MissionArrowsButton : UISimpleButton
{
}
