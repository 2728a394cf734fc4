/*
 * Shows crash and comment dialogs through handlers the platform layer plugs in
 * (FAssertHandler.Init), and raises SendReportEvent so a report can be sent. A dialog whose
 * handler is not set is skipped; a comments dialog without a handler answers false.
 */
using System;
using System.Diagnostics;

public static class FAssert
{
    public delegate bool CommentsDialogHandler(string title, string defaultName, bool canCancel, out string name, out string comments);

    public static Action<string, StackTrace> ShowExceptionDialogStackHandler;
    public static Action<string, string> ShowExceptionDialogHandler;
    public static Func<string, string, int> ShowAssertDialogHandler;
    public static CommentsDialogHandler ShowCommentsDialogHandler;

    // message, callstack, isException
    public static event Action<string, string, bool> SendReportEvent;

    // Shows the crash dialog, then raises SendReportEvent for the exception.
    public static void ShowExceptionDialog(string message, string callstack)
    {
        if (ShowExceptionDialogHandler != null)
        {
            ShowExceptionDialogHandler(message, callstack);
        }

        Action<string, string, bool> sendReport = SendReportEvent;
        if (sendReport != null)
        {
            sendReport(message, callstack, true);
        }
    }

    public static bool ShowCommentsDialog(string title, string defaultName, bool canCancel, out string name, out string comments)
    {
        if (ShowCommentsDialogHandler == null)
        {
            name = defaultName;
            comments = string.Empty;
            return false;
        }
        return ShowCommentsDialogHandler(title, defaultName, canCancel, out name, out comments);
    }
}
