// Stand-in for UnityEngine.Debug (Unity 6 engine API): log lines go to the host's output.
using System;
using StandIn;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Engine.Print($"[log] {message}");

        /// <summary>
        /// The context is dropped in this stub, whereas Unity keeps it to link the entry to that
        /// object.
        /// </summary>
        public static void Log(object message, Object context) => Log(message);

        public static void LogWarning(object message) => Engine.Print($"[warning] {message}");

        public static void LogWarning(object message, Object context) => LogWarning(message);

        public static void LogError(object message)
        {
            Engine.Errors.Add(message?.ToString());
            Engine.Print($"[error] {message}");
        }

        public static void LogError(object message, Object context) => LogError(message);

        public static void LogException(Exception exception)
        {
            Engine.Errors.Add(exception.ToString());
            Engine.Print($"[exception] {exception}");
        }
    }
}
