// Stands in for UnityEngine.Debug and LogType: log lines go to standard output.
using System;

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
        static readonly object s_Lock = new object();

        public static void Log(object message) => Write(LogType.Log, message);

        /// <summary>
        /// The context object is ignored here; Unity links the log entry to it.
        /// </summary>
        public static void Log(object message, Object context) => Write(LogType.Log, message);

        public static void LogWarning(object message) => Write(LogType.Warning, message);

        public static void LogWarning(object message, Object context) => Write(LogType.Warning, message);

        public static void LogError(object message) => Write(LogType.Error, message);

        public static void LogError(object message, Object context) => Write(LogType.Error, message);

        public static void LogException(Exception exception) => Write(LogType.Exception, exception);

        static void Write(LogType type, object message)
        {
            string text = message == null ? "Null" : message.ToString();
            string prefix = type switch
            {
                LogType.Warning => "Warning: ",
                LogType.Error => "Error: ",
                LogType.Exception => "Exception: ",
                _ => "",
            };
            lock (s_Lock) Console.Out.WriteLine(prefix + text);
            Engine.RaiseLogged(type, text);
        }
    }
}
