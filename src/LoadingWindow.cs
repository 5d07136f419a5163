/// <summary>
/// The loading screen, shown above everything else until closed.
/// </summary>
public class LoadingWindow : NUIWindow
{
	public static LoadingWindow Open()
	{
		return NUIWindow.Open<LoadingWindow>();
	}

	public override DepthOrderPriority GetDepthOrderPriority()
	{
		return DepthOrderPriority.Top;
	}
}
