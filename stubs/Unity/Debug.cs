// Stand-in for UnityEngine.Debug: writes to the console (the player's log) and raises
// Application.logMessageReceived so that a host or test can read the log.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        private static readonly object Gate = new object();

        public static bool isDebugBuild => true;

        public static void Log(object message) => Write(LogType.Log, message);

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        /// <summary>
        /// The context is ignored here; Unity uses it to highlight that object in the Editor.
        /// </summary>
        public static void LogError(object message, Object context) => Write(LogType.Error, message);

        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        private static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            string stackTrace = message is Exception e ? e.StackTrace ?? "" : "";
            lock (Gate)
            {
                Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            }
            Application.RaiseLog(text, stackTrace, type);
        }
    }
}
