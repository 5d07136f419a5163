/// <summary>
/// A full-screen window; NUI keeps one open at a time. Screens lie below all other windows.
/// </summary>
public class NUIScreen : NUIWindow
{
	public override DepthOrderPriority GetDepthOrderPriority()
	{
		return DepthOrderPriority.Screen;
	}
}
