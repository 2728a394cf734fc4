// InnerDock is written both bare and as FNode.InnerDock: one nested type, and this alias for code outside FNode.
global using InnerDock = FNode.InnerDock;

public partial class FNode
{
    /// <summary>
    /// Where DockInside places a node inside its reference node. DockInside switches on the nine
    /// docks; every other name is another spelling of one of them (same value), so it docks the same.
    /// </summary>
    public enum InnerDock
    {
        TopLeft,
        Top,
        TopRight,
        Left,
        Center,
        Right,
        BottomLeft,
        Bottom,
        BottomRight,

        TL = TopLeft, NW = TopLeft, UpperLeft = TopLeft,
        TM = Top, N = Top, North = Top, TopCenter = Top, UpperMiddle = Top,
        ML = Left, MiddleLeft = Left, West = Left,
        C = Center, Middle = Center, MiddleCenter = Center,
        MR = Right, MiddleRight = Right, E = Right, East = Right,
        BM = Bottom, BottomCenter = Bottom, South = Bottom, LowerMiddle = Bottom,
        BR = BottomRight,
    }
}
