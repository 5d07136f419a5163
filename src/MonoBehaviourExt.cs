using UnityEngine;

/// <summary>
/// Base behaviour with a named logger.
/// </summary>
public class MonoBehaviourExt : MonoBehaviour
{
	/// <summary>
	/// A named log channel. Messages below its level are dropped (10 debug, 20 info).
	/// </summary>
	public class Logger
	{
		public const int LevelDebug = 10;
		public const int LevelInfo = 20;

		public string name { get; private set; }
		public int level { get; private set; }

		public Logger()
		{
			name = string.Empty;
			level = LevelInfo;
		}

		public void SetLoggerName(string loggerName)
		{
			name = loggerName;
		}

		public void SetLevel(int newLevel)
		{
			level = newLevel;
		}

		public void Debug(Object context, string format, params object[] args)
		{
			Write(LevelDebug, context, format, args);
		}

		private void Write(int messageLevel, Object context, string format, object[] args)
		{
			if (messageLevel < level)
				return;
			UnityEngine.Debug.Log("[" + name + "] " + (args != null && args.Length > 0 ? string.Format(format, args) : format), context);
		}
	}

	private Logger _log;

	public Logger log
	{
		get { return _log ?? (_log = new Logger()); }
	}

	/// <summary>
	/// Names this behaviour's log channel, e.g. "Char.Player".
	/// </summary>
	protected void LogTo(string loggerName)
	{
		log.SetLoggerName(loggerName);
	}
}
