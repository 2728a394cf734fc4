/*
 * Bundles a size, an offset and an InnerDock value into one mutable object.
 */
using UnityEngine;

public class FNodeAlignment {
    public Vector2 Size;
    public Vector2 Offset;
    public InnerDock Dock;
}
