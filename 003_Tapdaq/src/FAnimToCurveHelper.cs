/*
 * Holds ten animation curves for color, local position and scale, plus a length. A static table
 * maps animated property paths such as "m_LocalScale.x" to the names of these curve fields. Both
 * serialization callbacks are empty.
 */
using UnityEngine;
using System.Collections.Generic;

public class FAnimToCurveHelper : MonoBehaviour, ISerializationCallbackReceiver
{
	public AnimationCurve ColorR;
	public AnimationCurve ColorG;
	public AnimationCurve ColorB;
	public AnimationCurve ColorA;
	public AnimationCurve PositionX;
	public AnimationCurve PositionY;
	public AnimationCurve PositionZ;
	public AnimationCurve ScaleX;
	public AnimationCurve ScaleY;
	public AnimationCurve ScaleZ;
	public float Length;
	
	/// <summary>
	/// Each key is an animation binding path and each value is the exact name of one of the curve
	/// fields above, so entries must be kept in step with those field names.
	/// </summary>
	protected static Dictionary<string, string> sRemapNames = new Dictionary<string, string>() {
		{"material._Color.r", "ColorR"},
		{"material._Color.g", "ColorG"},
		{"material._Color.b", "ColorB"},
		{"material._Color.a", "ColorA"},
		{"m_LocalPosition.x", "PositionX"},
		{"m_LocalPosition.y", "PositionY"},
		{"m_LocalPosition.z", "PositionZ"},
		{"m_LocalScale.x", "ScaleX"},
		{"m_LocalScale.y", "ScaleY"},
		{"m_LocalScale.z", "ScaleZ"},
	};

	public void OnAfterDeserialize()
	{
		
	}

	public void OnBeforeSerialize()
	{
		
	}
}
