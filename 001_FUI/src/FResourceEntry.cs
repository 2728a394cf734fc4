/*
 * Holds the amount and maximum of one resource type as Fix64 values; ID reads as -1 when no type
 * is set.
 */
using System;
using UnityEngine;


[SaveVersion(0)]
public class FResourceEntry
{
	public FResourceType Type { get; set; }
	public Fix64 Amount { get; set; }
    public Fix64 Maximum { get; set; }

    public int ID { get { return Type == null ? -1 : Type.ID; } }

	public FResourceEntry DeepCopy()
	{
		FResourceEntry newEntry = new FResourceEntry()
		{
			Type = Type,
			Amount = Amount,
			Maximum = Maximum
		};
		return newEntry;
	}
}
