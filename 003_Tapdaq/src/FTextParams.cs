/*
 * Layout settings of a text: point size, wrapping and clipping, extra line height and the
 * optional spline the letters follow. A class, since callers change it through FLabel.TextParams.
 * The scaled offsets are the set offsets in resource pixels (times Futile.ResourceScaleInverse).
 */
using UnityEngine;

public class FTextParams
{
    protected float mLineHeightOffset;
    protected float mScaledLineHeightOffset;

    public float PointSize;
    public bool Wrap;
    public float ClipWidth;
    public float ClipHeight;
    public int WrapAddSpaces;
    public FHermiteSpline<Vector2> Spline;

    public FTextParams()
    {
    }

    public float lineHeightOffset
    {
        get { return mLineHeightOffset; }
        set
        {
            mLineHeightOffset = value;
            mScaledLineHeightOffset = value * Futile.ResourceScaleInverse;
        }
    }

    public float scaledLineHeightOffset
    {
        get { return mScaledLineHeightOffset; }
    }

    /// <summary>
    /// No kerning offset is ever set, so this stays 0.
    /// </summary>
    public float scaledKerningOffset
    {
        get { return 0.0f; }
    }
}
