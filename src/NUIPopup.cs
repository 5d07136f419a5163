/// <summary>
/// A dialog window: above screens, dims what lies behind it, and counts as a popup for NUI (which
/// pauses a mission while one is open).
/// </summary>
public class NUIPopup : NUIWindow
{
	public override DepthOrderPriority GetDepthOrderPriority()
	{
		return DepthOrderPriority.Popup;
	}

	public override float GetFadeAlpha()
	{
		return 0.5f;
	}
}
