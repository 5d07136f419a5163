// The base of a named log channel: the subclass names it and sets its level in its constructor.
public class LoggerSingleton<T> : MonoBehaviourExt.Logger where T : LoggerSingleton<T>
{
}
