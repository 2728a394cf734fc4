/// <summary>
/// Lists spline kinds, from a straight line through quadratic and cubic Bezier curves to
/// Catmull-Rom.
/// </summary>
public enum GoSplineType
{
    StraightLine,
    QuadraticBezier,
    CubicBezier,
    CatmullRom
}
