// Stand-in for UnityEngine.Debug (Unity is not available here): messages go to standard error.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>Stand-in only: raised for every message, with its type (the tests read it).</summary>
        public static event Action<string, LogType> MessageLogged;

        private static void Write(LogType type, object message)
        {
            string text = message?.ToString() ?? "Null";
            Console.Error.WriteLine(type == LogType.Log ? text : $"{type}: {text}");
            MessageLogged?.Invoke(text, type);
        }

        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        public static void DrawLine(Vector3 start, Vector3 end, Color color = default, float duration = 0f, bool depthTest = true)
        {
        }
    }

    public enum LogType { Error, Assert, Warning, Log, Exception }
}
