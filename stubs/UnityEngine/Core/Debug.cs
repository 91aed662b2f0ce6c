// Stand-in for UnityEngine.Debug, ILogHandler and ILogger (Unity engine): log calls go through
// Debug.unityLogger.logHandler, which a host may replace to decide what is printed. The default
// handler writes one line to Console.Out and raises Application.logMessageReceived; drawing calls
// do nothing.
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

    public interface ILogHandler
    {
        void LogFormat(LogType logType, Object context, string format, params object[] args);

        void LogException(Exception exception, Object context);
    }

    public interface ILogger
    {
        ILogHandler logHandler { get; set; }
    }

    public static class Debug
    {
        private sealed class Logger : ILogger
        {
            public ILogHandler logHandler { get; set; } = new ConsoleLogHandler();
        }

        private sealed class ConsoleLogHandler : ILogHandler
        {
            public void LogFormat(LogType logType, Object context, string format, params object[] args)
                => Write(string.Format(format, args), "", logType);

            public void LogException(Exception exception, Object context)
                => Write(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }

        public static ILogger unityLogger { get; } = new Logger();

        public static void Log(object message) => unityLogger.logHandler.LogFormat(LogType.Log, null, "{0}", message?.ToString() ?? "Null");

        public static void LogWarning(object message) => unityLogger.logHandler.LogFormat(LogType.Warning, null, "{0}", message?.ToString() ?? "Null");

        public static void LogError(object message) => unityLogger.logHandler.LogFormat(LogType.Error, null, "{0}", message?.ToString() ?? "Null");

        public static void LogException(Exception exception) => unityLogger.logHandler.LogException(exception, null);

        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }

        private static void Write(string condition, string stackTrace, LogType type)
        {
            string prefix = type == LogType.Log ? "" : type + ": ";
            // Prints one line per message, with line breaks turned into spaces and no stack trace,
            // while Unity keeps the line breaks and can print the stack trace after the message.
            Console.Out.WriteLine(prefix + condition.Replace('\n', ' ').Replace("\r", ""));
            Application.RaiseLog(condition, stackTrace, type);
        }
    }
}
