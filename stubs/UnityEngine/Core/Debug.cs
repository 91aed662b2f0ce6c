// Stand-in for UnityEngine.Debug (Unity engine): log calls write one line to Console.Out and raise
// Application.logMessageReceived; drawing calls do nothing.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        public static void Log(object message) => Write(message?.ToString() ?? "Null", "", LogType.Log);

        public static void LogWarning(object message) => Write(message?.ToString() ?? "Null", "", LogType.Warning);

        public static void LogError(object message) => Write(message?.ToString() ?? "Null", "", LogType.Error);

        public static void LogException(Exception exception)
            => Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);

        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

        private static void Write(string condition, string stackTrace, LogType type)
        {
            string prefix = type == LogType.Log ? "" : type + ": ";
            Console.Out.WriteLine(prefix + condition.Replace('\n', ' ').Replace("\r", ""));
            Application.RaiseLog(condition, stackTrace, type);
        }
    }
}
