/*
 * Carries two colours, a relationship, two integers and a harvest-stage string for one item,
 * through the interface that FGOTreeBuilder's delegate takes.
 */
using UnityEngine;



public class FGOTreeEnumerationItem : FGOTreeItemInterface
{
	public Color PlayerColor { get; set; }

	public Color PlayerColorB { get; set; }

	public Relationship Relationship { get; set; }

	public int CrystalVanityID { get; set; }

	public string HarvestStage { get; set; }

	public int Randomizer { get; set; }
}
