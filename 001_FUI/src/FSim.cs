/*
 * Static hub for log output through pluggable handlers, plus path helpers for map data files. Each
 * log channel has its own delegate: general, file, AI, and warning and error variants. A message
 * goes to the delegate if one is assigned and is dropped silently if not. Each string-only method
 * has a format overload that builds the message with string.Format and then calls it. The host
 * assigns the handlers; nothing in this class sets them.
 */
using System;

public class FSim
{
    /// <summary>
    /// All handlers start null, so nothing is output until the host wires them up.
    /// </summary>
    public static Action<string> LogHandler;
    public static Action<string> LogWarningHandler;
    public static Action<string> LogErrorHandler;

    public static Action<string> LogFileHandler;
    public static Action<string> LogFileWarningHandler;
    public static Action<string> LogFileErrorHandler;

    public static Action<string> LogAIHandler;

    // *** METHODS ***
    public static void Init()
    {
    }

    /// <summary>
    /// Writes only start and end markers to the file log channel.
    /// </summary>
    public static void LoadData()
    {
        LogFile("FSim::LoadData: START.");

        LogFile("FSim::LoadData: END.");
    }

    public static Fix64 GetFix64()
    {
        return ((Fix64)666.0f);
    }

    // *** LOGS ***
    public static void Log(string msg)
    {
        if (LogHandler != null)
        {
            LogHandler(msg);
        }
    }

    /// <summary>
    /// The string is formatted even when no handler is set. A malformed format string throws from
    /// string.Format.
    /// </summary>
    public static void Log(string format, params object[] args)
    {
        string msg = string.Format(format, args);
        Log(msg);
    }

    public static void Warning(string msg)
    {
        if (LogWarningHandler != null)
        {
            LogWarningHandler(msg);
        }
    }

    public static void Warning(string format, params object[] args)
    {
        string msg = string.Format(format, args);
        Warning(msg);
    }

    public static void Error(string msg)
    {
        if (LogErrorHandler != null)
        {
            LogErrorHandler(msg);
        }
    }

    public static void Error(string format, params object[] args)
    {
        string msg = string.Format(format, args);
        Error(msg);
    }

    public static void LogFile(string msg)
    {
        if (LogFileHandler != null)
        {
            LogFileHandler(msg);
        }
    }

    public static void LogFile(string format, params object[] args)
    {
        string msg = string.Format(format, args);
        LogFile(msg);
    }

    public static void WarningFile(string msg)
    {
        if (LogFileWarningHandler != null)
        {
            LogFileWarningHandler(msg);
        }
    }

    public static void WarningFile(string format, params object[] args)
    {
        string msg = string.Format(format, args);
        WarningFile(msg);
    }

    public static void ErrorFile(string msg)
    {
        if (LogFileErrorHandler != null)
        {
            LogFileErrorHandler(msg);
        }
    }

    public static void ErrorFile(string format, params object[] args)
    {
        string msg = string.Format(format, args);
        ErrorFile(msg);
    }

    public static void LogAI(string msg)
    {
        if (LogAIHandler != null)
        {
            LogAIHandler(msg);
        }
    }

    public static void LogAI(string format, params object[] args)
    {
        string msg = string.Format(format, args);
        LogAI(msg);
    }

    // *** PUBLIC METHODS ***
    public static bool DoesSimMapExist(string mapName)
    {
        return FApp.DoesDataAssetExist(GetMapFileName(mapName));
    }

    /// <summary>
    /// A map named Level1 maps to Maps/Level1.xml.
    /// </summary>
    public static string GetMapFileName(string mapName)
    {
        return "Maps/" + mapName + ".xml";
    }
}
