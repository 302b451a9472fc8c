// Stand-in for Unity's UnityEngine (the engine API this project calls), written for this build.
// Debug writes to the console and raises Application's log events with the stack of the call; Gizmos and
// ScreenCapture do nothing.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Write(message, LogType.Log);
        public static void LogWarning(object message) => Write(message, LogType.Warning);
        public static void LogError(object message) => Write(message, LogType.Error);
        public static void LogException(Exception exception)
        {
            if (exception == null) return;
            Emit(exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "", LogType.Exception);
        }
        public static void Break() { }
        public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration = 0) { }

        static void Write(object message, LogType type) => Emit(message?.ToString() ?? "Null", new System.Diagnostics.StackTrace(2, true).ToString(), type);

        static bool inHandler;
        static void Emit(string text, string stack, LogType type)
        {
            if (EngineLoop.LogToConsole)
            {
                var w = type == LogType.Log ? Console.Out : Console.Error;
                w.WriteLine(type == LogType.Log ? text : type + ": " + text + (stack.Length > 0 ? "\n" + stack : ""));
            }
            if (inHandler) return; // a handler that logs does not recurse
            inHandler = true;
            try { Application.RaiseLog(text, stack, type); }
            finally { inHandler = false; }
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; }
        public static void DrawLine(Vector3 from, Vector3 to) { }
        public static void DrawSphere(Vector3 center, float radius) { }
        public static void DrawWireSphere(Vector3 center, float radius) { }
        public static void DrawCube(Vector3 center, Vector3 size) { }
    }

    public static class ScreenCapture
    {
        public static void CaptureScreenshot(string filename) { }
    }
}
