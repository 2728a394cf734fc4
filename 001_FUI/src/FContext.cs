/*
 * Resolves unit names for one evaluation: Target and Source are fixed fields, and any other name
 * is looked up in a lazily created dictionary.
 */
using UnityEngine;
using System.Collections.Generic;

public class FContext
{
	public const string cTargetName = "Target";
	public const string cSourceName = "Source";
	
	public FWorld World;

	public FUnit Target;
	public FUnit Source;
	
	public Dictionary<string, FUnit> NamedUnits;

	public FAttackInfo AttackInfo;
	
	public bool TryGetNamedUnit(string contextualName, out FUnit unit)
	{
		switch (contextualName)
		{
		case cTargetName:
		{
			unit = Target;
			break;
		}
		case cSourceName:
		{
			unit = Source;
			break;
		}
		default:
		{
			if (NamedUnits != null)
			{
				// Returns the dictionary's answer directly, so a name stored with a null unit
				// still reports true.
				return NamedUnits.TryGetValue(contextualName, out unit);
			}
			else
			{
				unit = null;
			}
			break;
		}
		}
		return unit != null;
	}

	public FUnit GetNamedUnit(string contextualName)
	{
		FUnit unit;
		TryGetNamedUnit(contextualName, out unit);
		return unit;
	}
	
	public void AddNamedUnit(string name, FUnit unit)
	{
		if (NamedUnits == null)
		{
			NamedUnits = new Dictionary<string, FUnit>();
    	}
    	else if (NamedUnits.ContainsKey(name))
    	{
    		// A duplicate name keeps the first unit, and the new one is dropped silently.
    		return;
    	}
		NamedUnits.Add(name, unit);
	}
}
