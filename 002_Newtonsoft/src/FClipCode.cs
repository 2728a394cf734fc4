using System;

/// <summary>
/// Outcode of a point against a box: one bit per side it lies beyond. None means inside; All has
/// every side bit set.
/// </summary>
[Flags]
public enum FClipCode
{
    None = 0,
    MinX = 1,
    MaxX = 2,
    MinY = 4,
    MaxY = 8,
    MinZ = 16,
    MaxZ = 32,
    All = MinX | MaxX | MinY | MaxY | MinZ | MaxZ,
}
