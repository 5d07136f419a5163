/// <summary>
/// Logger singleton named "Player.Save", set to level 10 when built.
/// </summary>
public class SaveLogger : LoggerSingleton<SaveLogger>
{
    public SaveLogger()
    {
        SetLoggerName("Player.Save");
        SetLevel(10);
    }
}
