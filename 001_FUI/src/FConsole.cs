/*
 * Wires the game log and the debug console together. Log warnings and errors, and optionally all
 * output, are forwarded into the console, and the console's own events re-check those
 * subscriptions. Init must run once before use: it installs the history buffer and the handlers,
 * then registers the command classes.
 */
using UnityEngine;

public class FConsole : FConsoleCore
{
	#region State Variables

	public const int cDefaultHistorySize = 1024;

    protected static int ProcessingOutput = 0;
	protected static int ProcessingFromLog = 0;

	#endregion
	#region Initialization Methods

	public static void Init()
	{
		FConsoleCore.mDerivedType = typeof(FConsole);
		
		int historySize = cDefaultHistorySize;
		// History keeps the last 1024 entries in a circular buffer.
		FConsoleCore.mHistory = new CircularBuffer<FConsoleHistoryEntry>(historySize, true);
		
		FLog.WarningEvent += WarningFromLog;
		FLog.ErrorEvent += ErrorFromLog;
		
		AllConsoleOutputChanged();
		
		FConsoleCore.OutputEvent += HandleOutput;
		FConsoleCore.WarningEvent += HandleWarning;
		FConsoleCore.ErrorEvent += HandleError;
		
		FConsoleCore.Init();

		FConsoleCore.Add(typeof(FConsoleCommands));
		FConsoleCore.Add(typeof(FConsoleCommandsConfig));
	}

	#endregion Initialization Methods

	#region Log Redirection Methods

	public static void HandleOutput(string str)
	{
		// The three console handlers share this counter, so an event raised while any of them is
		// running returns at once instead of re-entering.
		if (ProcessingOutput >= 1)
		{
			return;
		}
		ProcessingOutput++;
		
		// This prevents an endless loop of output from log to console to log to console etc.
		FLog.OutputEvent -= OutputFromLog;
		
		// Because the forwarder was just removed, it ends up subscribed at most once, and stays
		// off when AllConsoleOutput is false.
		if (FConfig.AllConsoleOutput)
		{
			FLog.OutputEvent += OutputFromLog;
		}
		ProcessingOutput--;
	}

	public static void HandleWarning(string str)
	{
		if (ProcessingOutput >= 1)
		{
			return;
		}
		ProcessingOutput++;
		
		// This prevents an endless loop of output from log to console to log to console etc.
		FLog.WarningEvent -= WarningFromLog;

		FLog.WarningEvent += WarningFromLog;
		ProcessingOutput--;
	}

	public static void HandleError(string str)
	{
		if (ProcessingOutput >= 1)
		{
			return;
		}
		ProcessingOutput++;

		// This prevents an endless loop of output from log to console to log to console etc.
		FLog.ErrorEvent -= ErrorFromLog;

		FLog.ErrorEvent += ErrorFromLog;
		ProcessingOutput--;
	}
	
	public static void OutputFromLog(string str, bool unityLog)
	{
		ProcessingFromLog++;
		// Only messages flagged as coming from the Unity log are forwarded; all others are dropped
		// here.
		if (unityLog)
		{
			FConsoleCore.Output(str);
		}
		ProcessingFromLog--;
	}
	
	public static void WarningFromLog(string str, bool unityLog)
	{
		ProcessingFromLog++;
		if (unityLog)
		{
			FConsoleCore.Warning(str);
		}
		ProcessingFromLog--;
	}
	
	public static void ErrorFromLog(string str, bool unityLog)
	{
		ProcessingFromLog++;
		if (unityLog)
		{
			FConsoleCore.Error(str);
		}
		ProcessingFromLog--;
	}
	
	public static void AllConsoleOutputChanged()
	{
		// Unsubscribing first does nothing when no handler is attached, and it keeps repeated
		// calls from stacking duplicate handlers.
		FLog.OutputEvent -= OutputFromLog;
		
		if (FConfig.AllConsoleOutput)
		{
			FLog.OutputEvent += OutputFromLog;
		}
	}

	#endregion Log Redirection
}
