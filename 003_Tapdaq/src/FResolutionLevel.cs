using UnityEngine;


/// <summary>
/// This class is used in defining resolution levels.
/// </summary>
public class FResolutionLevel
{
    /// <summary>
    /// The maximum screen length for this resolution level.  The longest dimension of the screen is matched against this level to determine
    /// if this is the correct resolution configuration
    /// </summary>
    public float MaxLength;

    /// <summary>
    /// The display scale. Setting this to 3.0f, which is appropriate for iPhone Retina, effectively lies to the game and says the screen is 
    /// *this much bigger than it is*. This helps us adjust our margic numbers.
    /// </summary>
    public float DisplayScale;

    /// <summary>
    /// The resource scale. Setting this to 0.5f for iPhone Retina will cause the HD graphics to show up as if they were at normal resolution.
    /// </summary>
    public float ResourceScale;

    /// <summary>
    /// The resource suffix.  When Resources (a loose image in a folder) are loaded, any such image with this suffic will be appended to the end of the image name.  e.g. name.png becomes name-suffix.png.
    /// </summary>
    public string ResourceSuffix;
}
