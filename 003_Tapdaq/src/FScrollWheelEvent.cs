/*
 * Turns a Unity scroll-wheel GUI event into direction flags plus the mouse position and modifiers
 * at that moment; the factory returns null for events FInputExtensions rejects.
 */
using UnityEngine;


public class FScrollWheelEvent : FBaseInputEvent
{
	public enum Dir
	{
		Up,
		Down,
		Left,
		Right,
		Negative = Up,
		Positive = Down
	}

	/// <summary>
	/// The position of the mouse at the time the event was created
	/// </summary>
	public Vector2 MousePosition { get; protected set; }
	/// <summary>
	/// The keyboard modifiers that were pressed at the time the event was created
	/// </summary>
	public EventModifiers Modifiers { get; protected set; }

	/// <summary>
	/// Whether the key was scrolling up
	/// </summary>
	public bool Up { get; protected set; }
	/// <summary>
	/// Whether the key was scrolling down
	/// </summary>
	public bool Down { get; protected set; }
	/// <summary>
	/// Whether the key was scrolling left
	/// </summary>
	public bool Left { get; protected set; }
	/// <summary>
	/// Whether the key was scrolling right
	/// </summary>
	public bool Right { get; protected set; }
	
	private FScrollWheelEvent()
	{
	}
	
	public static FScrollWheelEvent CreateScrollWheelEvent(Event e)
	{
		if (!FInputExtensions.IsValidScrollWheelEvent(e))
		{
			return null;
		}

		// Deltas are negated before the flags are set: a delta of (0, -3) gives y = 3, so Up is
		// true. A zero axis leaves both of its flags false, and a diagonal scroll sets one
		// vertical and one horizontal flag together.
		float x = -e.delta.x;
		float y = -e.delta.y;

		return new FScrollWheelEvent() { MousePosition = e.mousePosition, Modifiers = e.modifiers, Up = y > 0.0f, Down = y < 0.0f, Left = x < 0.0f, Right = x > 0.0f };
	}
	
	public override string ToString()
	{
		return string.Format("ScrollWheelEvent -> Up:{0}, Down:{1}, Left:{2}, Right:{3}, Modifiers:{4}",
		                     Up,Down,Left,Right, Modifiers.ToString());
	}
}
