// Stand-in for UnityEngine.Debug and LogType: messages go to standard output and raise Application.logMessageReceived.
using System;
using System.Diagnostics;

namespace UnityEngine
{
    public enum LogType
    {
        Error = 0,
        Assert = 1,
        Warning = 2,
        Log = 3,
        Exception = 4
    }

    public static class Debug
    {
        private static readonly object sLock = new object();
        [ThreadStatic]
        private static bool sInLog;

        public static void Log(object message)
        {
            Write(LogType.Log, message, null);
        }

        public static void Log(object message, Object context)
        {
            // The context object is dropped, as in each overload taking one; Unity uses it to link
            // the message to that object in the Console.
            Write(LogType.Log, message, null);
        }

        public static void LogWarning(object message)
        {
            Write(LogType.Warning, message, null);
        }

        public static void LogWarning(object message, Object context)
        {
            Write(LogType.Warning, message, null);
        }

        public static void LogError(object message)
        {
            Write(LogType.Error, message, null);
        }

        public static void LogError(object message, Object context)
        {
            Write(LogType.Error, message, null);
        }

        public static void LogException(Exception exception)
        {
            LogException(exception, null);
        }

        public static void LogException(Exception exception, Object context)
        {
            Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? "");
        }

        private static void Write(LogType type, object message, string stackTrace)
        {
            string text = message == null ? "Null" : message.ToString();
            if (stackTrace == null)
            {
                stackTrace = type == LogType.Log ? "" : new StackTrace(2, false).ToString();
            }
            lock (sLock)
            {
                string prefix = type == LogType.Log ? "" : "[" + type + "] ";
                Console.Out.WriteLine(prefix + text);
                if (type == LogType.Exception && stackTrace.Length > 0)
                {
                    Console.Out.WriteLine(stackTrace);
                }
                Console.Out.Flush();
            }
            if (sInLog)
            {
                return;
            }
            sInLog = true;
            try
            {
                Application.RaiseLog(text, stackTrace, type);
            }
            finally
            {
                sInLog = false;
            }
        }
    }
}
