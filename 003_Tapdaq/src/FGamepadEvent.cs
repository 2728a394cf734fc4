/*
 * Gamepad input event whose fields are set only through two factories, since the constructor is
 * private. Axis events carry the given value, while button events set Val to 1 when down and 0
 * when up. Up is always the inverse of Down, and Initial is passed through unchanged.
 */
using UnityEngine;
using System;


// FGamepadEvents carry the actionID of a gamepad axis or button event

public class FGamepadEvent : FBaseInputEvent
{
    private FGamepadEvent(){}

    public enum GamepadEventType
    {
        Axis,
        Button
    }

    public GamepadEventType Type { get; protected set; }

    public float Val { get; protected set; }

    public int ActionID { get; protected set; }

    public bool Up { get; protected set; }


    public bool Down { get; protected set; }


    public bool Initial { get; protected set; }


    public static FGamepadEvent CreateGamepadAxisEvent(float val, int actionID, bool down, bool initial)
    {
        return new FGamepadEvent
        {
            Type = GamepadEventType.Axis,
            Val = val,
            ActionID = actionID,
            Up = !down,
            Down = down,
            Initial = initial
        };
    }

    public static FGamepadEvent CreateGamepadButtonEvent(int actionID, bool down, bool initial)
    {
        return new FGamepadEvent
        {
            Type = GamepadEventType.Button,
            Val = down ? 1.0f : 0.0f,
            ActionID = actionID,
            Up = !down,
            Down = down,
            Initial = initial
        };
    }

    /// <summary>
    /// The two formats differ only in their prefix, so printed events show whether they came from
    /// an axis or a button.
    /// </summary>
    public override string ToString()
    {
        if (Type == GamepadEventType.Axis)
            return string.Format("GamepadAxisEvent -> ActionID:{0}, Val:{1}, Up:{2}, Down:{3}, Initial:{4}", ActionID, Val, Up, Down, Initial);
        return string.Format("GamepadButtonEvent -> ActionID:{0}, Val:{1}, Up:{2}, Down:{3}, Initial:{4}", ActionID, Val, Up, Down, Initial);
    }
}
