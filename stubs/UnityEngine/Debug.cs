// Stand-in for UnityEngine.Debug (Unity is absent): logs are kept for the host to read and raise Application.logMessageReceived.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }

    public static class Debug
    {
        public struct Entry
        {
            public LogType type;
            public string message;

            public override string ToString()
            {
                return type + ": " + message;
            }
        }

        /// <summary>Every message logged so far, for the host to read.</summary>
        public static readonly List<Entry> Logs = new List<Entry>();

        private static void Write(LogType type, string message)
        {
            Logs.Add(new Entry { type = type, message = message });
            Application.RaiseLog(message, type);
        }

        private static string Format(string format, object[] args)
        {
            // With no arguments the format string is logged as it stands, braces and all; Unity
            // passes it to string.Format anyway, which throws on a placeholder with no argument.
            return args == null || args.Length == 0 ? format : string.Format(format, args);
        }

        public static void Log(object message) { Write(LogType.Log, message == null ? "Null" : message.ToString()); }
        public static void Log(object message, Object context) { Log(message); }
        public static void LogFormat(string format, params object[] args) { Write(LogType.Log, Format(format, args)); }
        public static void LogWarning(object message) { Write(LogType.Warning, message == null ? "Null" : message.ToString()); }
        public static void LogWarning(object message, Object context) { LogWarning(message); }
        public static void LogWarningFormat(string format, params object[] args) { Write(LogType.Warning, Format(format, args)); }
        public static void LogError(object message) { Write(LogType.Error, message == null ? "Null" : message.ToString()); }
        public static void LogError(object message, Object context) { LogError(message); }
        public static void LogErrorFormat(string format, params object[] args) { Write(LogType.Error, Format(format, args)); }
        public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message); }
        public static void LogException(Exception exception, Object context) { LogException(exception); }

        public static void Assert(bool condition)
        {
            if (!condition)
            {
                Write(LogType.Assert, "Assertion failed");
            }
        }

        public static void Assert(bool condition, object message)
        {
            if (!condition)
            {
                Write(LogType.Assert, message == null ? "Assertion failed" : message.ToString());
            }
        }

        /// <summary>
        /// Draws nothing in this stub; Unity shows these lines in the Scene view.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end) { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0.0f, bool depthTest = true) { }
        public static void DrawRay(Vector3 start, Vector3 dir) { }
        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration = 0.0f, bool depthTest = true) { }
    }
}
