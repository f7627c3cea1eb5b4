// Stand-in for UnityEngine (core module): Debug. Logs are printed; drawing does nothing.
using System;
using UnityStandIn;

namespace UnityEngine
{
    public enum LogType { Error, Assert, Warning, Log, Exception }

    public static class Debug
    {
        public static bool isDebugBuild => Engine.DebugBuild;
        public static bool developerConsoleVisible { get; set; }

        private static void Print(LogType type, object message)
        {
            Engine.Output?.Invoke($"[{type}] {message}");
            // Handlers of the log event get an empty stack trace here, where Unity passes the
            // trace it captured for the message when stack trace logging is on.
            Application.RaiseLog(message?.ToString() ?? "Null", "", type);
        }

        public static void Log(object message) => Print(LogType.Log, message);
        /// <summary>
        /// The context object is ignored here; in Unity it ties the console entry to that object so
        /// the editor can highlight it.
        /// </summary>
        public static void Log(object message, Object context) => Print(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Print(LogType.Log, string.Format(format, args));
        public static void LogFormat(Object context, string format, params object[] args) => Print(LogType.Log, string.Format(format, args));
        public static void LogWarning(object message) => Print(LogType.Warning, message);
        public static void LogWarning(object message, Object context) => Print(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Print(LogType.Warning, string.Format(format, args));
        public static void LogWarningFormat(Object context, string format, params object[] args) => Print(LogType.Warning, string.Format(format, args));
        public static void LogError(object message) => Print(LogType.Error, message);
        public static void LogError(object message, Object context) => Print(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Print(LogType.Error, string.Format(format, args));
        public static void LogErrorFormat(Object context, string format, params object[] args) => Print(LogType.Error, string.Format(format, args));
        // A script's own LogException is a log line, not an exception escaping into the engine.
        public static void LogException(Exception exception) => Print(LogType.Exception, exception);
        public static void LogException(Exception exception, Object context) => Print(LogType.Exception, exception);
        public static void Assert(bool condition) { if (!condition) Print(LogType.Assert, "Assertion failed"); }
        public static void Assert(bool condition, object message) { if (!condition) Print(LogType.Assert, message); }
        public static void Assert(bool condition, string message) { if (!condition) Print(LogType.Assert, message); }
        public static void Assert(bool condition, object message, Object context) { if (!condition) Print(LogType.Assert, message); }

        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration, bool depthTest) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration, bool depthTest) { }
        /// <summary>
        /// Does nothing here, where Unity pauses play mode in the editor.
        /// </summary>
        public static void Break() { }
    }
}
