/*
 * Root input handler at priority 50 whose behaviour is chosen by an options string from
 * FConfigCore, parsed into a Flags mask at construction. Each Handle method first tests its
 * category flag, and key events also look at InitialOnly. No handler here calls Consume, so every
 * event passes through.
 */
using UnityEngine;
using System;
using System.Linq;

public class FInputLogger : FRootInputHandlerInterface, FInputHandlerInterface
{
    [Flags]
    public enum Flags
    {
        None = 0,
        Key = 1 << 0,
        ScrollWheel = 1 << 1,
        TextEntry = 1 << 2,
        Touch = 1 << 3,
        Gamepad = 1 << 4,

        InitialOnly = 1 << 5,
        /// <summary>
        /// All is 0x1f, the five category bits, so it does not turn on InitialOnly.
        /// </summary>
        All = 0x1f,
    }

    private const int cRootInputHandlerPriority = 50;

    private Flags Options;

    public FInputLogger()
    {
        string options = FConfigCore.InputLoggerOptions;
        SetOptions(options);
    }

    public void SetOptions(string optionsString)
    {
        // A null or empty string leaves the current options untouched instead of clearing them.
        if (string.IsNullOrEmpty(optionsString)) { return; }

        // Whitespace is stripped first, so " Key . Touch " parses the same as "Key.Touch".
        string trimmed = new string(optionsString.ToCharArray().Where(c => !Char.IsWhiteSpace(c)).ToArray());



        Options = Flags.None;
        // Words are dot-separated and case-insensitive, and unknown words are ignored:
        // "key.Gamepad.x" gives Key | Gamepad.
        string[] strings = trimmed.Split('.');
        foreach (var s in strings)
        {
            string l = s.ToLower();
            // None anywhere clears everything and stops, even after earlier words:
            // "key.none.touch" yields None.
            if (l == "none") { Options = Flags.None; return; } // early out

            if (l == "key") { Options |= Flags.Key; }
            else if (l == "scrollwheel") { Options |= Flags.ScrollWheel; }
            else if (l == "textentry") { Options |= Flags.TextEntry; }
            else if (l == "touch") { Options |= Flags.Touch; }
            else if (l == "all") { Options |= Flags.All; }
            else if (l == "initialonly") { Options |= Flags.InitialOnly; }
            else if (l == "gamepad") { Options |= Flags.Gamepad; }
            else { }
        }
    }

    public int GetRootInputHandlerPriority() { return cRootInputHandlerPriority; }

    #region FInputHandlerInterface Implementation
    public string InputHandlerName { get { return "FInputLogger"; } }

    public void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if ((Options & Flags.Key) != 0)
        {
            if (e != null)
            {
                if (e.Initial == false && (Options & Flags.InitialOnly) == 0)
                {
                }
            }
        }
    }

    public void HandleScrollWheelEvent(float deltaTime, FScrollWheelEvent e)
    {
        if ((Options & Flags.ScrollWheel) != 0)
        {
            if (e != null)
            {
            }
        }
    }

    public void HandleTextEntryEvent(float deltaTime, FTextEntryEvent e)
    {
        if ((Options & Flags.TextEntry) != 0)
        {
            if (e != null)
            {
            }
        }
    }

    public void HandleTouchEvent(float deltaTime, FTouch t)
    {
        if ((Options & Flags.Touch) != 0)
        {
        }
    }

    public void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        if ((Options & Flags.Gamepad) != 0)
        {
        }
    }

    #endregion
}
