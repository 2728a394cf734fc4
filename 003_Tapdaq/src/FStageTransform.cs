/*
 * Holds position, rotation and local scale as one struct, which is copied on assignment.
 */
using UnityEngine;

public struct FStageTransform
{
    public Vector3 Position;
    public Quaternion Rotation;
    public Vector3 LocalScale;
}
