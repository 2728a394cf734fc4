/*
 * Holds an XZ-plane rectangle as corners Min and Max; the center-and-size constructor zeroes y on
 * both, and the properties pair their x and z into four corners.
 */
using UnityEngine;

public class FRect
{
    // Might not be maximized and minimized, but whatever
    public Vector3 Min;
    public Vector3 Max;

    public FRect()
    {
        this.Min = Vector3.zero;
        this.Max = Vector3.zero;
    }

    public FRect( Vector3 position, Vector3 size )
    {
        // Position (4,7,6) with size (2,2,4) gives Min (3,0,4) and Max (5,0,8).
        this.Min = (position - size / 2.0f);
        this.Min.y = 0.0f;
        this.Max = (position + size / 2.0f);
        this.Max.y = 0.0f;
    }

    public Vector3 MinXMinZ
    {
        get
        {
            return this.Min;
        }
    }
    public Vector3 MinXMaxZ
    {
        get
        {
            return new Vector3( this.Min.x, 0.0f, this.Max.z );
        }
    }
    public Vector3 MaxXMaxZ
    {
        get
        {
            return this.Max;
        }
    }
    public Vector3 MaxXMinZ
    {
        get
        {
            return new Vector3( this.Max.x, 0.0f, this.Min.z );
        }
    }
}
