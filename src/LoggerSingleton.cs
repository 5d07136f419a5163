/// <summary>
/// A log channel with one shared instance per logger class; the subclass names it and sets its
/// level in its constructor.
/// </summary>
public class LoggerSingleton<T> : MonoBehaviourExt.Logger where T : LoggerSingleton<T>, new()
{
	private static T _instance;

	public static T Instance
	{
		get { return _instance ?? (_instance = new T()); }
	}
}
