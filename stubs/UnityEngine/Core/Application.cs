// Stand-in for UnityEngine.Application (Unity engine): a server platform; the log event that Debug
// raises.
namespace UnityEngine
{
    public enum RuntimePlatform
    {
        LinuxServer,
        Switch
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static RuntimePlatform platform => RuntimePlatform.LinuxServer;

        public static int targetFrameRate { get; set; } = -1;

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
            => logMessageReceived?.Invoke(condition, stackTrace, type);
    }
}
