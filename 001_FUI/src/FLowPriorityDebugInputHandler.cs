/*
 * Implements the root input handler interface at priority 0 but acts on no input. Every event
 * method has an empty body, and the key handler only returns early when given a null event.
 */
using System;
using UnityEngine;

public class FLowPriorityDebugInputHandler : FRootInputHandlerInterface
{
    const Int32 cRootInputHandlerPriority = 0;

    public FLowPriorityDebugInputHandler()
    {
    }

    #region FRootInputHandlerInterface Members
    public Int32 GetRootInputHandlerPriority()
    {
        return cRootInputHandlerPriority;
    }
    #endregion

    #region FInputHandler Members
    public String InputHandlerName
    {
        get
        {
            return "FDebugInputHandler";
        }
    }

    public void HandleScrollWheelEvent(Single deltaTime, FScrollWheelEvent e)
    {
    }

    public void HandleTextEntryEvent(Single deltaTime, FTextEntryEvent e)
    {
    }

    public void HandleTouchEvent(Single deltaTime, FTouch t)
    {
    }

    public void HandleGamepadEvent(Single deltaTime, FGamepadEvent e)
    {
    }

    public void HandleKeyEvent(Single deltaTime, FKeyEvent e)
    {
        if (e == null)
        {
            return;
        }
    }
    #endregion
}
