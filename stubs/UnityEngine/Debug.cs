// Stand-in for Unity's Debug and its logger (UnityEngine); written for this project, not Unity's code.
// Every log raises Debug.Logged(type, text); with no listener it goes to standard error instead.
using System;

namespace UnityEngine
{
    public interface ILogger
    {
        bool logEnabled { get; set; }
    }

    public class Logger : ILogger
    {
        public bool logEnabled { get; set; } = true;
    }

    public static class Debug
    {
        /// <summary>Raised for each log with its type ("Log", "Warning", "Error", "Exception") and text.</summary>
        public static event Action<string, string> Logged;

        /// <summary>Switching it off silences Log, LogWarning and LogError (not exceptions).</summary>
        public static ILogger unityLogger { get; } = new Logger();

        public static void Log(object message) => Write("Log", message);
        public static void LogWarning(object message) => Write("Warning", message);
        public static void LogError(object message) => Write("Error", message);
        public static void LogException(Exception exception) => Emit("Exception", exception.ToString());

        static void Write(string type, object message)
        {
            if (unityLogger.logEnabled)
            {
                Emit(type, message == null ? "Null" : message.ToString());
            }
        }

        static void Emit(string type, string text)
        {
            var handler = Logged;
            if (handler != null)
            {
                handler(type, text);
            }
            else
            {
                Console.Error.WriteLine("[Unity " + type + "] " + text);
            }
        }
    }
}
