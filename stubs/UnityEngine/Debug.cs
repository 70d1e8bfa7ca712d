// Stand-in for the Unity engine's Debug: messages go to the console at once.
// Leaves out drawing (DrawLine, DrawRay), asserts and the context object.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void Log(object message, Object context) => Log(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
        public static void LogException(Exception exception, Object context) => LogException(exception);
    }
}
