/*
 * Holds one AnimationCurve in a public field, editable in the inspector.
 */
using UnityEngine;

public class FSingleAnimCurve : MonoBehaviour
{
    public AnimationCurve Curve;
}
