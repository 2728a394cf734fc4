/*
 * Pairs a time value with a 2D velocity as one sample record.
 */
using UnityEngine;

public class FVelocityEntry
{
    public float Time;
    public Vector2 Velocity;
}
