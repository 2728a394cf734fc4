/*
 * Supplies no-UI handlers for FAssert's dialog hooks, and Init installs them into FAssert's static
 * handler fields. No dialog is ever shown: exceptions only set a suppression flag, asserts return
 * a fixed code, and comment prompts return the default name at once.
 */
using UnityEngine;

public class FAssertHandler
{
    public static bool SuppressDialog = false;

    public static void Init()
    {
        FAssert.ShowExceptionDialogStackHandler = FAssertHandler.ShowExceptionDialog;
        FAssert.ShowExceptionDialogHandler = FAssertHandler.ShowExceptionDialog;
        FAssert.ShowAssertDialogHandler = FAssertHandler.ShowAssertDialog;
        FAssert.ShowCommentsDialogHandler = FAssertHandler.ShowCommentsDialog;
    }

    public static void ShowExceptionDialog(string message, System.Diagnostics.StackTrace callstack)
    {
        FAssertHandler.ShowExceptionDialog(message, callstack.ToString());
    }

    public static void ShowExceptionDialog(string message, string callstackString)
    {
        // The first exception sets the flag, and every later call returns here immediately until
        // something clears SuppressDialog.
        if (FAssertHandler.SuppressDialog)
            return;
        FAssertHandler.SuppressDialog = true;
    }

    public static int ShowAssertDialog(string message, string callstackString)
    {
        // A constant 1 is returned for every assert, whatever the message.
        return 1;
    }

    public static bool ShowCommentsDialog(string title, string defaultName, bool canCancel, out string name, out string comments)
    {
        name = string.Empty;
        comments = string.Empty;
        comments = string.Empty;
        // Comments always come back empty and name comes back as defaultName; the true result
        // reports the prompt as accepted even when canCancel is set.
        name = defaultName;
        return true;
    }
}
