/// <summary>
/// Chooses the interpolation, either Lerp for linear blending or Slerp for spherical blending.
/// </summary>
public enum GoSmoothingType
{
    Lerp,
    Slerp
}
