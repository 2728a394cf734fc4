/*
 * Carries the single character of a key GUI event that has no keyCode; the factory returns null
 * when FInputExtensions rejects the event.
 */
using UnityEngine;


public class FTextEntryEvent : FBaseInputEvent
{
	public char Character { get; protected set; }

	private FTextEntryEvent()
	{
	}

	public static FTextEntryEvent CreateTextEntryEvent(Event e)
	{
		if (!FInputExtensions.IsValidTextEntryEvent(e))
		{
			return null;
		}

		return new FTextEntryEvent() { Character = e.character };
	}

	public override string ToString()
	{
		return string.Format("TextEntryEvent -> Character:({0})",
		                     Character.ToString());
	}
}
