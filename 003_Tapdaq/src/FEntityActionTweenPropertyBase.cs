/*
 * Gives tweens of every value type one property name for name matching.
 */
using GameLib.Util;
using UnityEngine;

public abstract class FEntityActionTweenPropertyBase : FEntityAction
{
	protected string mPropertyName;

	protected FEntityActionTweenPropertyBase()
	{
	}

	public string PropertyName { get { return mPropertyName; } }
}
