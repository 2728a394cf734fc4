/// <summary>
/// The physics layers by name; FPhysicsLayers indexes its caches by (int)value, so the values run
/// 0, 1, 2... in this order.
/// </summary>
public enum Layers
{
    Default,
    TransparentFX,
    IgnoreRaycast,
    Water,
    UI,
    Ground,
    Hero,
    Unit,
    Obstacles,
}
