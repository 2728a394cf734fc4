/*
 * Picks a random index into Bones, using FRandom.Generic with bounds 0 and Length-1.
 */
using UnityEngine;


public static class FMultiBoneHelpers 
{
	public static int  MultiboneChooserRandom(FMultiBone multiBone)
	{
		int index = FRandom.Generic.RangeInt(0, multiBone.Bones.Length - 1);

		return index;
	}
}
