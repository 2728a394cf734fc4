/// <summary>
/// Blends two values of type T by a factor t, running from a toward b.
/// </summary>
public interface IInterpolationHelper<T>
{
    T Interpolate(T a, T b, float t);
}
