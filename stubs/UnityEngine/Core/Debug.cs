// Stand-in for UnityEngine.Debug: writes to the console and raises Application.logMessageReceived.
using System;

namespace UnityEngine
{
    public enum LogType
    {
        Error,
        Assert,
        Warning,
        Log,
        Exception
    }

    public static class Debug
    {
        public static bool isDebugBuild { get; set; } = true;

        public static void Log(object message)
        {
            Write(message, LogType.Log);
        }

        public static void Log(object message, Object context)
        {
            // The context object is ignored here; Unity uses it to highlight that object when the
            // Console entry is selected.
            Write(message, LogType.Log);
        }

        public static void LogFormat(string format, params object[] args)
        {
            Write(string.Format(format, args), LogType.Log);
        }

        public static void LogWarning(object message)
        {
            Write(message, LogType.Warning);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(message, LogType.Warning);
        }

        public static void LogWarningFormat(string format, params object[] args)
        {
            Write(string.Format(format, args), LogType.Warning);
        }

        public static void LogError(object message)
        {
            Write(message, LogType.Error);
        }

        public static void LogError(object message, Object context)
        {
            Write(message, LogType.Error);
        }

        public static void LogErrorFormat(string format, params object[] args)
        {
            Write(string.Format(format, args), LogType.Error);
        }

        public static void LogException(Exception exception)
        {
            Write(exception, LogType.Exception);
        }

        public static void Assert(bool condition, string message)
        {
            if (!condition)
            {
                Write(message, LogType.Assert);
            }
        }

        /// <summary>
        /// These Draw methods draw nothing in this stub, while Unity draws the line in the editor's
        /// Scene view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color, float duration)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration)
        {
        }

        private static void Write(object message, LogType type)
        {
            string text = message?.ToString() ?? "Null";
            if (type != LogType.Log || !Application.QuietLog)
            {
                Console.WriteLine(type == LogType.Log ? text : type + ": " + text);
            }
            Application.RaiseLog(text, message is Exception e ? e.StackTrace ?? string.Empty : string.Empty, type);
        }
    }
}
