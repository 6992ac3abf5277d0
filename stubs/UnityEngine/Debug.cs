// Stand-in of the Unity engine (not the engine): Debug, logging to the console with a level prefix.
using System;
using System.Globalization;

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

    /// <summary>
    /// Logging. Log and warnings go to stdout, errors and exceptions to stderr, each line prefixed with its level;
    /// every message is also passed to Application.logMessageReceived.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message) => Write(LogType.Log, message);
        public static void LogFormat(string format, params object[] args) => Write(LogType.Log, Format(format, args));

        public static void LogWarning(object message) => Write(LogType.Warning, message);
        public static void LogWarningFormat(string format, params object[] args) => Write(LogType.Warning, Format(format, args));

        public static void LogError(object message) => Write(LogType.Error, message);
        public static void LogErrorFormat(string format, params object[] args) => Write(LogType.Error, Format(format, args));

        public static void LogException(Exception exception) => LogException(exception, null);

        /// <summary>
        /// The context argument is ignored here; in Unity it only picks the object that the Editor
        /// console highlights for the message.
        /// </summary>
        public static void LogException(Exception exception, Object context)
        {
            string text = $"{exception.GetType().FullName}: {exception.Message}";
            Emit(LogType.Exception, text, exception.StackTrace ?? "");
        }

        private static string Format(string format, object[] args) => string.Format(CultureInfo.InvariantCulture, format, args);

        private static void Write(LogType type, object message)
        {
            // Plain Log messages get an empty stack trace here, and other levels get
            // Environment.StackTrace, whereas Unity by default gives Log messages a script stack
            // trace too.
            string stackTrace = type == LogType.Log ? "" : Environment.StackTrace;
            Emit(type, message == null ? "Null" : message.ToString(), stackTrace);
        }

        private static void Emit(LogType type, string text, string stackTrace)
        {
            switch (type)
            {
                case LogType.Log:
                    Console.Out.WriteLine("[Log] " + text);
                    break;
                case LogType.Warning:
                    Console.Out.WriteLine("[Warning] " + text);
                    break;
                case LogType.Error:
                case LogType.Assert:
                    Console.Error.WriteLine("[Error] " + text);
                    break;
                case LogType.Exception:
                    Console.Error.WriteLine("[Exception] " + text + Environment.NewLine + stackTrace);
                    break;
            }
            Application.RaiseLogMessage(text, stackTrace, type);
        }
    }
}
