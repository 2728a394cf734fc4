/*
 * Registers no unit recipes; the static constructor still invokes InitUnits, which does nothing.
 */
using UnityEngine;

public partial class FGOTreeManager
{
	[GOTreeInit]
	public static void InitUnits()
	{

	}
}
