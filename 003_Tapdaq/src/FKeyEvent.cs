/*
 * Holds one key press, release or repeat, built either from a Unity GUI event or directly for keys
 * Unity does not report; Up is always the opposite of Down.
 */
using UnityEngine;


public class FKeyEvent : FBaseInputEvent
{
	public KeyCode KeyCode { get; protected set; }
	public EventModifiers Modifiers { get; protected set; }

	public bool Initial { get; protected set; }
	public bool Down { get; protected set; }
	public bool Up { get; protected set; }
	
	private FKeyEvent()
	{
	}

	/// <summary>
	/// Compares while ignoring the function-key flag, and also clears that flag from this event's
	/// own Modifiers, so later reads no longer show it.
	/// </summary>
	public bool ModsMatch(EventModifiers mods)
	{
		// the function key modifier is ignored.
		Modifiers &= ~EventModifiers.FunctionKey;
		mods &= ~EventModifiers.FunctionKey;

		return Modifiers == mods;
	}
	
	public static FKeyEvent CreateKeyEvent(Event e, bool down, bool initial)
	{
		if (!FInputExtensions.IsValidKeyEvent(e))
		{
			return null;
		}

		return new FKeyEvent() { KeyCode = e.keyCode, Modifiers = e.modifiers, Initial = initial, Down = down, Up = !down };
	}

	public static FKeyEvent CreateMissingUnityKeyEvent(KeyCode kc, EventModifiers mods, bool down, bool initial)
	{
		return new FKeyEvent() { KeyCode = kc, Modifiers = mods, Initial = initial, Down = down, Up = !down };
	}
	
	public override string ToString()
	{
		return string.Format("KeyEvent -> KeyCode:{0}, Down:{1}, Up:{2}, Initial:{3}, Modifiers:{4}",
		                     KeyCode.ToString(), Down,Up, Initial, Modifiers.ToString());
	}
}
