// Stand-in for Unity's Debug (engine not rebuilt): messages go to standard error.
using System;

namespace UnityEngine
{
	public static class Debug
	{
		static void Write(string kind, object message, Object context)
		{
			Console.Error.WriteLine(kind + (message == null ? "Null" : message.ToString()) + (context == null ? "" : " [" + context.name + "]"));
		}
		public static void Log(object message, Object context = null) { Write("", message, context); }
		public static void LogWarning(object message, Object context = null) { Write("Warning: ", message, context); }
		public static void LogError(object message, Object context = null) { Write("Error: ", message, context); }
		public static void LogException(Exception exception, Object context = null) { Write("Exception: ", exception, context); }
		/// <summary>
		/// DrawLine draws nothing in this stub, where Unity draws the line in the Scene view.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f, bool depthTest = true) { }
	}
}
