// Stand-in for Unity's Debug (headless): one line per log on standard output, and the Application.RegisterLogCallback handler.
using System;

namespace UnityEngine
{
    public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

    public class UnityException : Exception
    {
        public UnityException(string message) : base(message) { }
    }

    public sealed class Debug
    {
        static readonly object s_Lock = new object();
        [ThreadStatic] static int s_Depth;

        public static void Log(object message) { Write(LogType.Log, Text(message), ""); }
        public static void LogWarning(object message) { Write(LogType.Warning, Text(message), ""); }
        public static void LogError(object message) { Write(LogType.Error, Text(message), new System.Diagnostics.StackTrace(1, false).ToString()); }

        public static void LogException(Exception exception)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, GameFrames(exception.StackTrace));
        }

        // Without the frames of the engine stand-in's own dispatch (reflection, the player loop) below the game's code.
        static string GameFrames(string stackTrace)
        {
            if (stackTrace == null) return "";
            int cut = stackTrace.IndexOf("   at System.Reflection.MethodBaseInvoker", StringComparison.Ordinal);
            if (cut < 0) cut = stackTrace.IndexOf("   at UnityEngine.Engine.", StringComparison.Ordinal);
            return cut > 0 ? stackTrace.Substring(0, cut).TrimEnd() : stackTrace;
        }

        // Pauses the editor; a player build ignores it.
        public static void Break() { }

        static string Text(object message) { return message == null ? "Null" : message.ToString(); }

        static void Write(LogType type, string condition, string stackTrace)
        {
            string line;
            switch (type)
            {
                case LogType.Warning: line = "Warning: " + condition; break;
                case LogType.Error: case LogType.Assert: line = "Error: " + condition; break;
                case LogType.Exception: line = "Exception: " + condition + TopFrame(stackTrace); break;
                default: line = condition; break;
            }
            lock (s_Lock) Console.Out.WriteLine(line);
            // A handler that logs is heard, but a loop of handlers logging from handlers is cut short.
            if (s_Depth > 3) return;
            s_Depth++;
            try
            {
                Action<string, string, LogType> logged = EngineHost.s_Logged;
                if (logged != null) logged(condition, stackTrace, type);
                Application.LogCallback handler = Application.s_LogCallback;
                if (handler != null) handler(condition, stackTrace, type);
            }
            catch (Exception e)
            {
                lock (s_Lock) Console.Out.WriteLine("Exception: in a log handler: " + e.GetType().Name + ": " + e.Message + TopFrame(e.StackTrace));
            }
            finally { s_Depth--; }
        }

        // The innermost frame outside the runtime's own code.
        static string TopFrame(string stackTrace)
        {
            if (string.IsNullOrEmpty(stackTrace)) return "";
            string[] lines = stackTrace.Split('\n');
            foreach (string line in lines)
                if (!line.TrimStart().StartsWith("at System.")) return " | " + line.Trim();
            return " | " + lines[0].Trim();
        }
    }
}
