/*
 * Sprite that, once initialized, turns one full 360-degree rotation every 1.5 seconds, wrapped in
 * a repeat action with a count of -1.
 */
using UnityEngine;

public class FUISpinner : FSprite
{
	public FUISpinner() : base("Spinner.png")
	{}

	public void InitializeSpinner(Color color)
	{
		Color = color;

		// Clearing existing actions first keeps repeated calls from stacking spins.
		RemoveAllActions();

		FEntityActionTweenPropertyByFloat spinAct = new FEntityActionTweenPropertyByFloat(1.5f, "Rotation", 360, GoEaseType.Linear);
		if (spinAct == null) {
			return;
		}

		FEntityActionRepeat repeatAct = new FEntityActionRepeat(-1,spinAct);
		if(repeatAct == null) {
			return;
		}

		AddAction(repeatAct);
	}
}
