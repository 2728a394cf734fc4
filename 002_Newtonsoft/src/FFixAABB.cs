/*
 * Defines an axis-aligned box in fixed-point coordinates (a Min and a Max corner) with tests for
 * overlap, containment, clip codes and ray or segment hits, plus splitting and binary read/write.
 * It also defines a JSON converter that stores any IXmlSerializableIXTENOR value as one XML text
 * string. Most queries compare each axis separately against Min and Max, so they assume Min is not
 * above Max on any axis. The ref-returning RayIntersect is reused by the segment test, while the
 * two other RayIntersect overloads are independent slab tests. BinRead and BinWrite must stay in
 * matching order for saved data to load back.
 */
using System;
using System.Linq;
using Newtonsoft.Json;
using System.Xml;

/// <summary>
/// Writes a value as a JSON string holding XML, and reads it back from that string.
/// </summary>
public class FXmlJsonValueConverter : JsonConverter
{
  /// <summary>
  /// Serialises the value under a fresh "Root" element as a child named "Value", then emits the
  /// whole document text as one JSON string value.
  /// </summary>
  public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
  {
    IXmlSerializableIXTENOR s = value as IXmlSerializableIXTENOR;
    XmlElement root = FCoreUtil.CreateXmlDoc("Root");
    s.SerializeXml(root, "Value");
    string xmlStr = root.ConvertDocToString(false);

    writer.WriteValue(xmlStr);
  }

  public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
  {
    // The target type is built through Activator.CreateInstance, so it needs a public
    // parameterless constructor.
    IXmlSerializableIXTENOR s = (IXmlSerializableIXTENOR)Activator.CreateInstance(objectType);
    // Expects the JSON token to be the string written by WriteJson; the same "Value" name must be
    // used on both sides.
    XmlElement root = FCoreUtil.LoadXmlString(reader.Value as string);

    s.LoadXml(root, "Value");

    return s;
  }

  public override bool CanConvert(Type objectType)
  {

    // Matches the interface itself and every type that implements it.
    return typeof(IXmlSerializableIXTENOR).IsAssignableFrom(objectType);
  }
};


public class FFixAABB
{
  #region variables

  //------------------------------------------------------------------------------
  // :VARIABLES
  //------------------------------------------------------------------------------

  protected FixVector3 mMin;
  protected FixVector3 mMax;

  public FixVector3 Min
  {
    get { return mMin; }
    set { mMin = value; }
  }

  public FixVector3 Max
  {
    get { return mMax; }
    set { mMax = value; }
  }


  /// <summary>
  /// Used both as the near-zero test for ray direction components and as the tolerance when
  /// checking a hit point against the faces.
  /// </summary>
  public static readonly Fix64 cRayAABBEpsilon = Fix64.Epsilon;
  /// <summary>
  /// Initial per-axis ray distances: -1 marks an axis with no candidate face, because it is below
  /// every valid distance of zero or more.
  /// </summary>
  public static readonly FixVector3 cMinusOneVec = -FixVector3.one;

  #endregion

  #region Public methods

  //------------------------------------------------------------------------------
  // :Public methods
  //------------------------------------------------------------------------------
  public FFixAABB()
  {
  }

  public FFixAABB(FixVector3 min, FixVector3 max)
  {
    Min = min;
    Max = max;
  }

  /// <summary>
  /// Gives the union of two boxes. Including b's two corners is enough because Include widens each
  /// component separately.
  /// </summary>
  public FFixAABB(FFixAABB a, FFixAABB b)
  {
    Min = a.Min;
    Max = a.Max;
    Include(b.Min);
    Include(b.Max);
  }

  public FFixAABB(FixVector3 v)
  {
    Min = v;
    Max = v;
  }

  public FixVector3 GetCenter()
  {
    return Fix64.Half * (Min + Max);
  }

  public FixVector3 GetSize()
  {
    return Max - Min;
  }

  /// <summary>
  /// Boxes are disjoint only if one lies wholly past the other on some axis. Comparisons are
  /// strict, so boxes that only touch at a face still count as intersecting.
  /// </summary>
  public bool Intersects(FFixAABB b)
  {
    if (Min.x > b.Max.x || b.Min.x > Max.x)
      return false;

    if (Min.y > b.Max.y || b.Min.y > Max.y)
      return false;

    if (Min.z > b.Max.z || b.Min.z > Max.z)
      return false;

    return true;
  }

  public void Include(FixVector3 v)
  {
    Min = FixVector3.Min(Min, v);
    Max = FixVector3.Max(Max, v);
  }

  public Fix64 GetVolume()
  {
    FixVector3 s = GetSize();
    return s.x * s.y * s.z;
  }

  public Fix64 GetOverlapVolume(FFixAABB b)
  {
    Fix64 w = Fix64.Min(b.Max.x, Max.x) - Fix64.Max(b.Min.x, Min.x);
    if (w < Fix64.Zero)
      return Fix64.Zero;
    Fix64 h = Fix64.Min(b.Max.y, Max.y) - Fix64.Max(b.Min.y, Min.y);
    if (h < Fix64.Zero)
      return Fix64.Zero;
    Fix64 d = Fix64.Min(b.Max.z, Max.z) - Fix64.Max(b.Min.z, Min.z);
    if (d < Fix64.Zero)
      return Fix64.Zero;

    // Example: boxes [0,2] and [1,3] on every axis give w = h = d = 1, so the volume is 1.
    // Touching boxes give a width of zero and a volume of zero.
    return w * h * d;
  }

  /// <summary>
  /// Return area of max overlapping side: 3 axes.
  /// </summary>
  /// <param name="b"></param>
  /// <returns></returns>
  public Fix64 GetMaxOverlapArea(FFixAABB b)
  {
    // Each length is the overlap along one axis, clamped at zero. The result is the largest
    // of the three face areas.
    Fix64 w = Fix64.Max(Fix64.Zero, Fix64.Min(b.Max.x, Max.x) - Fix64.Max(b.Min.x, Min.x));
    Fix64 h = Fix64.Max(Fix64.Zero, Fix64.Min(b.Max.y, Max.y) - Fix64.Max(b.Min.y, Min.y));
    Fix64 d = Fix64.Max(Fix64.Zero, Fix64.Min(b.Max.z, Max.z) - Fix64.Max(b.Min.z, Min.z));
    Fix64 wh = w * h;
    Fix64 hd = h * d;
    Fix64 dw = d * w;

    return Fix64.Max(Fix64.Max(wh, hd), dw);
  }

  public Fix64 GetOverlapArea(FAxis axis, FFixAABB b)
  {
    switch (axis)
    {
      // Returns the overlap length along the chosen axis only. An axis value outside X, Y and Z
      // gives zero.
      case FAxis.X: return Fix64.Max(Fix64.Zero, Fix64.Min(b.Max.x, Max.x) - Fix64.Max(b.Min.x, Min.x));
      case FAxis.Y: return Fix64.Max(Fix64.Zero, Fix64.Min(b.Max.y, Max.y) - Fix64.Max(b.Min.y, Min.y));
      case FAxis.Z: return Fix64.Max(Fix64.Zero, Fix64.Min(b.Max.z, Max.z) - Fix64.Max(b.Min.z, Min.z));
    }

    return Fix64.Zero;
  }

  public bool Contains(FixVector3 p)
  {
    // A point is contained in an AABB if:
    // * the distance to the center in each 3 dimensions is smaller than the associated width

    // 1. If distance in x, y, or z is bigger than width, consider it as out
    if (p.x < Min.x) return false;
    if (p.y < Min.y) return false;
    if (p.z < Min.z) return false;

    // Bounds are inclusive, so points on a face count as inside.
    if (p.x > Max.x) return false;
    if (p.y > Max.y) return false;
    if (p.z > Max.z) return false;

    // 2. If all dimensions are not bigger, it is inside
    return true;
  }

  /// <summary>
  /// Tests only the triangle's bounding box against this box, so it can report true for triangles
  /// that miss the box.
  /// </summary>
  public bool ContainsTriangleApprox(FixVector3 p1, FixVector3 p2, FixVector3 p3)
  {
    FFixAABB tri = new FFixAABB(p1);
    tri.Include(p2);
    tri.Include(p3);

    return Intersects(tri);
  }

  public bool ContainsTriangleExact(FixVector3 p1, FixVector3 p2, FixVector3 p3, out FClipCode orCode)
  {
    FClipCode andCode;
    orCode = GetClipCode(p1, p2, p3, out andCode);

    // andCode is None when no single face has all three vertices beyond it. The caller can use
    // orCode to see which faces any vertex crosses.
    if (andCode == FClipCode.None)
      return true;

    return false;
  }

  /// <summary>
  /// If code is Inside, meaning p is inside box.
  /// </summary>
  /// <param name="p"></param>
  /// <returns></returns>
  public FClipCode GetClipCode(FixVector3 p)
  {
    // Each axis sets at most one bit, because of the else: below Min sets the Min bit, above Max
    // sets the Max bit. Example: p = (-1, 5, 0) with box (0,0,0)-(4,4,4) gives MinX | MaxY.
    FClipCode code = FClipCode.None;

    if (p.x < Min.x)
      code = code | FClipCode.MinX;
    else if (p.x > Max.x)
      code = code | FClipCode.MaxX;

    if (p.y < Min.y)
      code = code | FClipCode.MinY;
    else if (p.y > Max.y)
      code = code | FClipCode.MaxY;

    if (p.z < Min.z)
      code = code | FClipCode.MinZ;
    else if (p.z > Max.z)
      code = code | FClipCode.MaxZ;

    return code;
  }

  public FClipCode GetClipCode(FixVector3 p1, FixVector3 p2, FixVector3 p3, out FClipCode andCode)
  {
    FClipCode c1 = GetClipCode(p1);
    FClipCode c2 = GetClipCode(p2);
    FClipCode c3 = GetClipCode(p3);

    // Starts from All and is masked by each vertex's code, so only bits shared by all three
    // vertices remain.
    andCode = FClipCode.All;

    andCode &= c1;
    andCode &= c2;
    andCode &= c3;
    return c1 | c2 | c3;
  }

  /// <summary>
  /// Clamp the aabb to the given aabb. So values out of Min and max are reverted to min and max.
  /// </summary>
  /// <param name="aabb"></param>
  public void Clamp(FFixAABB aabb)
  {
    // Moves each face inward independently, never outward. If the boxes are disjoint on an axis,
    // the result can have Min above Max there.
    if (mMin.x < aabb.Min.x)
      mMin.x = aabb.Min.x;
    if (mMin.y < aabb.Min.y)
      mMin.y = aabb.Min.y;
    if (mMin.z < aabb.Min.z)
      mMin.z = aabb.Min.z;

    if (mMax.x > aabb.Max.x)
      mMax.x = aabb.Max.x;
    if (mMax.y > aabb.Max.y)
      mMax.y = aabb.Max.y;
    if (mMax.z > aabb.Max.z)
      mMax.z = aabb.Max.z;
  }

  // Positive Ray, given a point in the ray and its direction, check if it intersects.
  public bool RayIntersect(FixVector3 rayOrigin, FixVector3 rayDirectionNormalized,
    ref FixVector3 intersectionPoint)
  {
    // For each axis where the origin lies outside the slab, the nearer face is the candidate. maxT
    // holds the ray distance to it, and the face coordinate is stored in intersectionPoint.
    bool inside = true;
    FixVector3 maxT = cMinusOneVec;

    // For each dimension, calculate the closest distance to aabb

    if (rayOrigin.x < mMin.x)
    {
      // store result
      intersectionPoint.x = mMin.x;
      inside = false;

      // walk-around dived by zero
      if (!rayDirectionNormalized.x.ApproximatelyEqualsZero(cRayAABBEpsilon))
        maxT.x = (Min.x - rayOrigin.x) / rayDirectionNormalized.x;
    }
    else if (rayOrigin.x > mMax.x)
    {
      intersectionPoint.x = mMax.x;
      inside = false;
      // A near-zero direction leaves maxT at -1 for that axis, which keeps a division by almost
      // zero from happening.
      if (!rayDirectionNormalized.x.ApproximatelyEqualsZero(cRayAABBEpsilon))
        maxT.x = (mMax.x - rayOrigin.x) / rayDirectionNormalized.x;
    }

    if (rayOrigin.y < mMin.y)
    {
      intersectionPoint.y = mMin.y;
      inside = false;
      if (!rayDirectionNormalized.y.ApproximatelyEqualsZero(cRayAABBEpsilon))
        maxT.y = (Min.y - rayOrigin.y) / rayDirectionNormalized.y;
    }
    else if (rayOrigin.y > mMax.y)
    {
      intersectionPoint.y = mMax.y;
      inside = false;
      if (!rayDirectionNormalized.y.ApproximatelyEqualsZero(cRayAABBEpsilon))
        maxT.y = (mMax.y - rayOrigin.y) / rayDirectionNormalized.y;
    }

    if (rayOrigin.z < mMin.z)
    {
      intersectionPoint.z = mMin.z;
      inside = false;
      if (!rayDirectionNormalized.z.ApproximatelyEqualsZero(cRayAABBEpsilon))
        maxT.z = (Min.z - rayOrigin.z) / rayDirectionNormalized.z;
    }
    else if (rayOrigin.z > mMax.z)
    {
      intersectionPoint.z = mMax.z;
      inside = false;
      if (!rayDirectionNormalized.z.ApproximatelyEqualsZero(cRayAABBEpsilon))
        maxT.z = (mMax.z - rayOrigin.z) / rayDirectionNormalized.z;
    }

    // if the ray origin is inside the aabb
    if (inside)
    {
      intersectionPoint = rayOrigin;
      return true;
    }

    // The largest candidate distance is the face the ray enters last, so it is the entry face.
    // Example: origin (0,0,0), direction (1,0,0), box (2,-1,-1)-(4,1,1) gives maxT = (2,-1,-1), so
    // whichPlane is 0 and max is 2.
    int whichPlane = 0;
    if (maxT.y > maxT[whichPlane])
      whichPlane = 1;
    if (maxT.z > maxT[whichPlane])
      whichPlane = 2;

    Fix64 max = maxT[whichPlane];

    // A negative largest distance means every candidate face is behind the origin, so the ray
    // points away from the box.
    if (max < Fix64.Zero)
      return false;

    //then check that distance to the other planes is ok too
    for (int i = 0; i < 3; i++)
    {
      if (i != whichPlane)
      {
        // The entry-face coordinate was already set above; the other two coordinates are found by
        // walking max along the ray. In the example above this gives (2,0,0), which lies within
        // the y and z bounds.
        intersectionPoint[i] = rayOrigin[i] + max * rayDirectionNormalized[i];
        if (intersectionPoint[i] < Min[i] - cRayAABBEpsilon || intersectionPoint[i] > Max[i] + cRayAABBEpsilon)
          return false;
      }
    }

    return true;
  }

  public bool RayIntersect(FixVector3 rayOrigin, FixVector3 rayDirectionNormalized)
  {
    // Slab test: each axis narrows the interval [tNear, tFar] of ray distances inside the box.
    // tNear starts at zero, so hits behind the origin are ignored.
    Fix64 tFar = Fix64.MaxValue;
    Fix64 tNear = Fix64.Zero;

    // x interval
    if (!rayDirectionNormalized.x.ApproximatelyEqualsZero(cRayAABBEpsilon))
    {
      Fix64 invD = Fix64.One / rayDirectionNormalized.x;
      Fix64 aabbInvD = (mMin.x - rayOrigin.x) * invD;
      Fix64 t2 = (mMax.x - rayOrigin.x) * invD;

      // A negative direction component makes the Min face distance the larger one, so the pair is
      // swapped to keep entry before exit.
      if (aabbInvD < t2)
      {
        tNear = Fix64.Max(aabbInvD, tNear);
        tFar = Fix64.Min(t2, tFar);
      }
      else
      {
        tNear = Fix64.Max(t2, tNear);
        tFar = Fix64.Min(aabbInvD, tFar);
      }

      // An empty interval means the ray leaves one slab before it enters another.
      if (tNear > tFar)
        return false;
    }
    else if (rayOrigin.x < mMin.x || rayOrigin.x > mMax.x)
    {
      // A ray parallel to this axis can only hit if its origin already lies within the slab.
      return false;
    }


    // y interval, same as x
    if (!rayDirectionNormalized.y.ApproximatelyEqualsZero(cRayAABBEpsilon))
    {
      Fix64 invD = Fix64.One / rayDirectionNormalized.y;
      Fix64 aabbInvD = (mMin.y - rayOrigin.y) * invD;
      Fix64 t2 = (mMax.y - rayOrigin.y) * invD;

      if (aabbInvD < t2)
      {
        tNear = Fix64.Max(aabbInvD, tNear);
        tFar = Fix64.Min(t2, tFar);
      }
      else
      {
        tNear = Fix64.Max(t2, tNear);
        tFar = Fix64.Min(aabbInvD, tFar);
      }

      if (tNear > tFar)
        return false;
    }
    else if (rayOrigin.y < mMin.y || rayOrigin.y > mMax.y)
    {
      return false;
    }


    // z interval
    if (!rayDirectionNormalized.z.ApproximatelyEqualsZero(cRayAABBEpsilon))
    {
      Fix64 invD = Fix64.One / rayDirectionNormalized.z;
      Fix64 aabbInvD = (mMin.z - rayOrigin.z) * invD;
      Fix64 t2 = (mMax.z - rayOrigin.z) * invD;

      if (aabbInvD < t2)
      {
        tNear = Fix64.Max(aabbInvD, tNear);
        tFar = Fix64.Min(t2, tFar);
      }
      else
      {
        tNear = Fix64.Max(t2, tNear);
        tFar = Fix64.Min(aabbInvD, tFar);
      }

      if (tNear > tFar)
        return false;
    }
    else if (rayOrigin.z < mMin.z || rayOrigin.z > mMax.z)
    {
      return false;
    }


    return tNear <= tFar;
  }


  public bool RayIntersect(FixVector3 rayOrigin, FixVector3 rayDirectionNormalized, out Fix64 tNear)
  {
    // Same slab test as above, but it also reports the entry distance. It stays zero when the
    // origin is inside the box. Example: origin (0,0,0), direction (1,0,0), box (2,-1,-1)-(4,1,1)
    // ends with tNear = 2 and tFar = 4.
    tNear = Fix64.Zero;
    Fix64 tFar = Fix64.MaxValue;

    // x interval
    if (!rayDirectionNormalized.x.ApproximatelyEqualsZero(cRayAABBEpsilon))
    {
      Fix64 invD = Fix64.One / rayDirectionNormalized.x;
      Fix64 aabbInvD = (mMin.x - rayOrigin.x) * invD;
      Fix64 t2 = (mMax.x - rayOrigin.x) * invD;

      if (aabbInvD < t2)
      {
        tNear = Fix64.Max(aabbInvD, tNear);
        tFar = Fix64.Min(t2, tFar);
      }
      else
      {
        tNear = Fix64.Max(t2, tNear);
        tFar = Fix64.Min(aabbInvD, tFar);
      }

      if (tNear > tFar)
        return false;
    }
    else if (rayOrigin.x < mMin.x || rayOrigin.x > mMax.x)
    {
      return false;
    }


    // y interval, same as x
    if (!rayDirectionNormalized.y.ApproximatelyEqualsZero(cRayAABBEpsilon))
    {
      Fix64 invD = Fix64.One / rayDirectionNormalized.y;
      Fix64 aabbInvD = (mMin.y - rayOrigin.y) * invD;
      Fix64 t2 = (mMax.y - rayOrigin.y) * invD;

      if (aabbInvD < t2)
      {
        tNear = Fix64.Max(aabbInvD, tNear);
        tFar = Fix64.Min(t2, tFar);
      }
      else
      {
        tNear = Fix64.Max(t2, tNear);
        tFar = Fix64.Min(aabbInvD, tFar);
      }

      if (tNear > tFar)
        return false;
    }
    else if (rayOrigin.y < mMin.y || rayOrigin.y > mMax.y)
    {
      return false;
    }


    // z interval
    if (!rayDirectionNormalized.z.ApproximatelyEqualsZero(cRayAABBEpsilon))
    {
      Fix64 invD = Fix64.One / rayDirectionNormalized.z;
      Fix64 aabbInvD = (mMin.z - rayOrigin.z) * invD;
      Fix64 t2 = (mMax.z - rayOrigin.z) * invD;

      if (aabbInvD < t2)
      {
        tNear = Fix64.Max(aabbInvD, tNear);
        tFar = Fix64.Min(t2, tFar);
      }
      else
      {
        tNear = Fix64.Max(t2, tNear);
        tFar = Fix64.Min(aabbInvD, tFar);
      }

      if (tNear > tFar)
        return false;
    }
    else if (rayOrigin.z < mMin.z || rayOrigin.z > mMax.z)
    {
      return false;
    }


    return tNear <= tFar;
  }

  public bool IntersectLineSegmentPointDir(FixVector3 p1,
  FixVector3 directionNormalized, Fix64 dist, ref FixVector3 intersectionPoint)
  {
    if (dist < cRayAABBEpsilon)
      return false;

    // Reuses the entry-point ray test. When p1 is inside the box, the point is p1 itself and the
    // distance below is zero.
    bool i = RayIntersect(p1, directionNormalized, ref intersectionPoint);

    if (!i)
      return false;

    //calculate the distance to the intersection point, if the point is out, consider it's not intersecting
    Fix64 distSq = p1.Distance(intersectionPoint);
    // The straight-line distance from p1 to the entry point is compared with dist, so entry points
    // beyond the segment's end are rejected.
    if (distSq > dist)
      return false;

    return true;
  }

  public FAxis GetLongestAxis(out Fix64 length)
  {
    // On ties the later axis wins: sizes (2,2,1) give Y, and (3,1,3) give Z.
    FixVector3 s = Max - Min;

    if (s.x > s.y)
    {
      if (s.x > s.z)
      {
        length = s.x;
        return FAxis.X;
      }
      else
      {
        length = s.z;
        return FAxis.Z;
      }
    }

    else
    {
      if (s.y > s.z)
      {
        length = s.y;
        return FAxis.Y;
      }
      else
      {
        length = s.z;
        return FAxis.Z;
      }
    }
  }

  /// <summary>
  /// Split the AABB in 2 along the given axis.
  /// </summary>
  /// <param name="axis"></param>
  /// <param name="b1"></param>
  /// <param name="b2"></param>
  public void Split(FAxis axis, out FFixAABB b1, out FFixAABB b2)
  {
    // Both halves share the centre plane. Example: box x 0..4 split on X gives x 0..2 and x 2..4,
    // with y and z unchanged. Any axis other than X or Y splits along Z.
    FixVector3 c = GetCenter();

    switch (axis)
    {
      // x axis split find middle point wrt x
      case FAxis.X:
        b1 = new FFixAABB(Min, new FixVector3(c.x, Max.y, Max.z));
        b2 = new FFixAABB(new FixVector3(c.x, Min.y, Min.z), Max);
        break;

      // y
      case FAxis.Y:
        b1 = new FFixAABB(Min, new FixVector3(Max.x, c.y, Max.z));
        b2 = new FFixAABB(new FixVector3(Min.x, c.y, Min.z), Max);
        break;

      default:
        b1 = new FFixAABB(Min, new FixVector3(Max.x, Max.y, c.z));
        b2 = new FFixAABB(new FixVector3(Min.x, Min.y, c.z), Max);
        break;
    }
  }

  #endregion

  #region IO

  // data

  public static FFixAABB CreateFromBinReader(FBinReader reader)
  {
    // Builds an empty box and fills both corners from the stream.
    FFixAABB ret = new FFixAABB();
    ret.BinRead(reader);
    return ret;
  }

  public void BinWrite(FBinWriter writer)
  {
    // Min is written before Max; BinRead must read them in the same order.
    writer.Write(mMin);
    writer.Write(mMax);
  }

  public void BinRead(FBinReader reader)
  {
    mMin = reader.ReadFixVector3();
    mMax = reader.ReadFixVector3();
  }

  #endregion
};
