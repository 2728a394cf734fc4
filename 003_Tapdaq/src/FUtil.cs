using UnityEngine;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;

/// <summary>
/// This is a collection of general utility methods.
/// </summary>
public static class FUtil
{
    #region Static Members
    public static float Epsilon = 0.0001f;

    public static Vector3 Vec3Epsilon = new Vector3(FMath.Epsilon, FMath.Epsilon, FMath.Epsilon);

    public static Vector3 Vec3Min = new Vector3(float.MinValue, float.MinValue, float.MinValue);

    public static Dictionary<Type, object> mLerpFuncDictionary = new Dictionary<Type, object>();

    public static string DataPath { get; set; }

    public static Color TransparentBlack = new Color(0, 0, 0, 0);

    public const char ASCIIBackspace = '\b';
    public const char ASCIIHorizontalTab = '\t';
    public const char ASCIIVerticalTab = '\v';
    public const char ASCIILineFeed = '\n';
    public const char ASCIICarriageReturn = '\r';
    public const char ASCIIEscape = '\x1B';
    public const char ASCIIDelete = '\x7F';

    /// <summary>
    /// Use in empty functions to eliminate warnings.
    /// </summary>
    public static bool LowMemFlag_DontUse = true;

    static string mPersistentDataPath = null;

    static FUtil()
    {
        // Registration of Lerp functions.
        FMath.AddLerpFunc(typeof(Vector2), (Func<Vector2, Vector2, float, Vector2>)Vector2.Lerp);
        FMath.AddLerpFunc(typeof(Vector3), (Func<Vector3, Vector3, float, Vector3>)Vector3.Lerp);
        FMath.AddLerpFunc(typeof(Vector4), (Func<Vector4, Vector4, float, Vector4>)Vector4.Lerp);
        FMath.AddLerpFunc(typeof(Color), (Func<Color, Color, float, Color>)Color.Lerp);
    }
    #endregion

    #region Public Methods
    #endregion

    /// <summary>
    /// Inserts line feeds to balance this text's content over the number of lines passed in.
    /// </summary>
    public static string BalancedWordWrap(string input, int lines)
    {
        if (lines <= 1) { return input; }

        int length = input.Length;
        int lineLength = Mathf.CeilToInt((float)length / lines);

        string output = string.Empty;
        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        int currentLineLength = 0;

        for (int i = 0; i < length; ++i)
        {
            if (currentLineLength >= lineLength && input[i] == ' ')
            {
                sb.Append('\n');
                currentLineLength = -1;
            }
            else
            {
                sb.Append(input[i]);
            }

            ++currentLineLength;
        }

        output = sb.ToString();
        return output;
    }

    /// <summary>
    /// Loads a Unity texture from a Color Asset and an Alpha Asset (each Unity png files)
    /// - This makes it possible to recombine common dest path of an RGB file and its corresponding Alpha only image.
    /// </summary>
    public static Texture2D LoadSplitTexture(string colorAssetName, string alphaAssetName, bool quietOnMissing = false)
    {
        int cw, ch;
        Color32[] color = FUtil.DecodeAssetAsImage(colorAssetName, out cw, out ch, quietOnMissing);
        if (color == null) return null;
        int aw, ah;
        Color32[] alpha = FUtil.DecodeAssetAsImage(alphaAssetName, out aw, out ah, quietOnMissing);
        if (alpha == null) return null;
        if (cw != aw || ch != ah) return null;
        for (int i = 0; i < color.Length; ++i)
        {
            color[i].a = alpha[i].g;
        }

        Texture2D tex = new Texture2D(cw, ch, TextureFormat.ARGB32, false);
        tex.SetPixels32(color);
        tex.Apply(false, true);

        return tex;
    }

    /// <summary>
    /// Parse a color from PLatEditorV2 XML data.
    /// </summary>
    public static Color ParseXMLColorNode(XmlElement root)
    {
        string color_hex = root.GetAttrib("Color");
        Color color = Color.white;
        if (color_hex.Valid())
        {
            color = ColorFromHex(color_hex);
            return color;
        }

        if (root.HasAttribute("R"))
        {
            float r = root.GetAttrib("R", 1f);
            float g = root.GetAttrib("G", 1f);
            float b = root.GetAttrib("B", 1f);
            float a = root.GetAttrib("A", 1f);
            color = new Color(r, g, b, a);
        }
        return color;
    }

    /// <summary>
    /// Color from a hex string (e.g. "FF00FF")
    /// </summary>
    public static Color ColorFromHex(string hex)
    {
        return new Color().FromHex(hex);
    }

    public static Color FromHex(this Color color, string hex)
    {
        if (hex == null || (hex.Length != 6 && hex.Length != 8))
            return Color.black;

        float r = int.Parse(hex.Substring(0, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
        float g = int.Parse(hex.Substring(2, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
        float b = int.Parse(hex.Substring(4, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
        if (hex.Length == 6)
        {
            return new Color(r / 255, g / 255, b / 255, 1f);
        }
        else
        {
            float a = int.Parse(hex.Substring(6, 2), System.Globalization.NumberStyles.AllowHexSpecifier);
            return new Color(r / 255, g / 255, b / 255, a / 255);
        }
    }

    public static string HexFromColor(Color color)
    {
        string hex = string.Empty;
        hex += ((int)(color.r * 255)).ToString("X2");
        hex += ((int)(color.g * 255)).ToString("X2");
        hex += ((int)(color.b * 255)).ToString("X2");
        return hex;
    }

    public static Color FromDWORD(this Color color, uint dwordColor)
    {
        // this code assumes that ARGB is the incoming order - which is how it should be from xml.
        float a = (1f / 255f) * ((dwordColor & 0xFF000000) >> 24);
        float r = (1f / 255f) * ((dwordColor & 0x00FF0000) >> 16);
        float g = (1f / 255f) * ((dwordColor & 0x0000FF00) >> 8);
        float b = (1f / 255f) * ((dwordColor & 0x000000FF));
        return new Color(r, g, b, a);
    }

    /// <summary>
    /// Assumes dword color has no alpha and supplies 1.f as an alpha value for the color.
    /// </summary>
    public static Color FromDWORDNA(this Color color, uint dwordColor)
    {
        float r = (1f / 255f) * ((dwordColor & 0x00FF0000) >> 16);
        float g = (1f / 255f) * ((dwordColor & 0x0000FF00) >> 8);
        float b = (1f / 255f) * ((dwordColor & 0x000000FF));
        return new Color(r, g, b);
    }

    /// <summary>
    /// Calculate the distance between a point and a line segment. Also has it pass back the point on the line segment closest to the point.
    /// This code is taken from: http://www.codeproject.com/Articles/31242/Distance-of-a-Point-from-a-Line-in-Man-Vector-2D-a
    /// </summary>
    public static float DistanceToLineSegment(Vector3 point, Vector3 lineSegmentPoint1, Vector3 lineSegmentPoint2, out Vector3 closestPoint)
    {
        return Mathf.Sqrt(DistanceToLineSegmentSquared(point, lineSegmentPoint1, lineSegmentPoint2, out closestPoint));
    }

    /// <summary>
    /// Calculate the distance between a point and a line segment. Also has it pass back the point on the line segment closest to the point.
    /// This code is taken from: http://www.codeproject.com/Articles/31242/Distance-of-a-Point-from-a-Line-in-Man-Vector-2D-a
    /// </summary>
    public static float DistanceToLineSegmentSquared(Vector3 point, Vector3 lineSegmentPoint1, Vector3 lineSegmentPoint2, out Vector3 closestPoint)
    {
        float lineSegmentLengthSquared = (lineSegmentPoint2 - lineSegmentPoint1).sqrMagnitude;
        if( lineSegmentLengthSquared < FMath.Epsilon)
        {
            closestPoint = lineSegmentPoint1;
            return (point - closestPoint).sqrMagnitude;
        }

        Vector3 line = lineSegmentPoint2 - lineSegmentPoint1;

        float s = Vector3.Dot(point - lineSegmentPoint1, line) / lineSegmentLengthSquared;
        if (s <= 0)
        {
            closestPoint = lineSegmentPoint1;
        }
        else if (s >= 1)
        {
            closestPoint = lineSegmentPoint2;
        }
        else
        {
            closestPoint = lineSegmentPoint1 + line * s;
        }
        return (point - closestPoint).sqrMagnitude;
    }
    
    /// <summary>
    /// Compute distance between a point and a rectangle shape outline (lines that compose edges of rectangle).
    /// </summary>
    public static float DistancePointToRectangle(Vector3 point, FRect rect, out Vector3 closestPoint)
    {
        // determine closest point on line segment
        float minDistance = DistanceToLineSegment(point, rect.MinXMinZ, rect.MinXMaxZ, out closestPoint);
        Vector3 edgePoint;

        float result = DistanceToLineSegment(point, rect.MinXMaxZ, rect.MaxXMaxZ, out edgePoint);
        if (result < minDistance) 
		{ 
			minDistance = result; 
			closestPoint = edgePoint;
		}

        result = DistanceToLineSegment(point, rect.MaxXMaxZ, rect.MaxXMinZ, out edgePoint);
        if (result < minDistance) 
		{ 
			minDistance = result; 
			closestPoint = edgePoint;
		}

        result = DistanceToLineSegment(point, rect.MaxXMinZ, rect.MinXMinZ, out edgePoint);
        if (result < minDistance) 
		{ 
			minDistance = result; 
			closestPoint = edgePoint;
		}

        return (minDistance >= 0 ? minDistance : 0);
    }

    /// <summary>
    /// Compute distance between a circle and a rectangle shape outline (lines that compose edges of rectangle).  Consider the circle's surface.
    /// </summary>
    public static float DistanceCircleToRectangle(Vector3 point, float radius, FRect rect, out Vector3 closestPoint)
    {
        float minDistance = DistancePointToRectangle(point, rect, out closestPoint);
        minDistance -= radius;
        return (minDistance >= 0 ? minDistance : 0);
    }

    /// <summary>
    /// Returns the flight time, initial velocity and gravity of a projectile that needs to 
    /// reach the desired end point (with reasonable accuracy). More specifically, this function 
    /// assumes the following:
    /// 1. The object is initialized to the desired starting position and maxHeight,
    ///    xzSpeed and initialVelocity are given as parameters. 
    /// 2. The object, once released, will be under the influence of gravity.
    /// 
    /// Works for when endPt is higher than startPt as well.
    /// Use this function when you have a projectile that you know the flight speed of and you know the distance of.
    /// </summary>
    public static void ComputeProjectileTimeVelocityAndGravity(Vector3 startPt, Vector3 endPt, float maxHeight, float xzSpeed, out float flightTime, out Vector3 initialVel, out float gravity)
    {
        // ensure that given parameters are valid
        initialVel = endPt - startPt;
        initialVel.y = 0;
        flightTime = initialVel.magnitude / xzSpeed;
        initialVel.Normalize();
        initialVel.x = initialVel.x * xzSpeed;
        initialVel.z = initialVel.z * xzSpeed;

        // what any end spots that are above the startpoint, will only shoot as high as the endpoint's height, not our maxHeight.
        maxHeight = Mathf.Max(startPt.y + maxHeight, endPt.y);

        // compute the necessary values for the given endpt, maxheight and xzspeed
        initialVel.y = 2f * (Mathf.Sqrt((maxHeight - endPt.y) * (maxHeight - startPt.y)) + maxHeight - startPt.y) / flightTime;

        // compute gravity
        if (maxHeight > startPt.y)
        {
            gravity = (0.5f * initialVel.y * initialVel.y) / (maxHeight - startPt.y);
        }
        else
        {
            gravity = 2 * (startPt.y - endPt.y) / (flightTime * flightTime);
        }
    }

    public static bool EpsilonEqual(Vector3 p1, Vector3 p2)
    {
        Vector3 diff = p2 - p1;
        return Mathf.Abs(diff.x) < FMath.Epsilon &&
                Mathf.Abs(diff.y) < FMath.Epsilon &&
                Mathf.Abs(diff.z) < FMath.Epsilon;
    }

    public static Cardinal IncomingDirection2D(Vector3 sourceToTarget, Vector3 targetFacing)
    {
        float angleDegrees = FMath.Rad2Deg * AngleBetween2D(sourceToTarget, targetFacing);

        if (angleDegrees > 45 && angleDegrees <= 135)
        {
            return Cardinal.North;
        }
        else if (angleDegrees > 135 && angleDegrees <= 225)
        {
            return Cardinal.East;
        }
        else if (angleDegrees > 225 && angleDegrees <= 315)
        {
            return Cardinal.West;
        }
        else
        {
            return Cardinal.South;
        }
    }

    /// <summary>
    /// Returns the angle around the Y axis between the two given vectors, going counter-clock-wise.
    /// </summary>
    public static float AngleBetween2D(Vector3 vector1, Vector3 vector2)
    {
        float angleBetween = Mathf.Atan2(vector2.z, vector2.x) - Mathf.Atan2(vector1.z, vector1.x);

        if (angleBetween < 0)
        {
            angleBetween += Mathf.PI * 2f;
        }

        return angleBetween;
    }

    /// <summary>
    /// Returns the angle around the Y axis between the two given vectors, going counter-clock-wise.
    /// </summary>
    public static float AngleBetween2D(Vector2 vector1, Vector2 vector2)
    {
        float angleBetween = Mathf.Atan2(vector2.y, vector2.x) - Mathf.Atan2(vector1.y, vector1.x);

        if (angleBetween < 0)
        {
            angleBetween += Mathf.PI * 2f;
        }

        return angleBetween;
    }

    /// <summary>
    /// Returns the angle around the Y axis between the two given vectors, going counter-clock-wise.
    /// </summary>
    public static int AngleDirectionBetween2D(Vector2 vector1, Vector2 vector2)
    {
        float angleBetween = AngleBetween2D(vector1, vector2);

        if (angleBetween > Mathf.PI + Mathf.Epsilon)
        {
            return 1;
        }
        if (angleBetween < Mathf.PI - Mathf.Epsilon)
        {
            return -1;
        }

        return 0;
    }

    /// <summary>
    /// Loads a TextAsset and returns the result text. This decouples us from whether a resource is a TextAsset or not.
    /// </summary>
    public static string LoadTextAsset(string filename)
    {
        byte[] dummy = null;
        return LoadTextAsset(filename, out dummy, false /*compute hash*/);
    }

    /// <summary>
    /// Loads a TextAsset, computes the SHA1 Hash, and also returns the result text. This decouples us from whether a resource is a TextAsset or not.
    /// </summary>
    public static string LoadTextAsset(string filename, out byte[] hash)
    {
        return LoadTextAsset(filename, out hash, true /*compute hash*/);
    }

    public static string LoadTextAsset(string filename, out byte[] hash, bool computeHash)
    {
        hash = null;

        try
        {
            string result;
            TextAsset textAsset = FAssetBundleManager.Get<TextAsset>(filename);

            if (textAsset == null)
            {   // no resource.
                return null;
            }
            result = textAsset.text;
            Resources.UnloadAsset(textAsset);   // We are done with the asset, get rid of it, we have a local copy of the string/xml contents.

            if (computeHash)
            {
                // Hash it.
                hash = FCoreUtil.SHA1Hash(result);
            }
            return result;
        }
        catch (System.Exception)
        {
            return null;
        }
    }

    /// <summary>
    /// Loads an XML TextAsset and returns an XmlElement representing the XML data. This decouples us from whether a resource is a TextAsset or not.
    /// </summary>
    public static XmlElement LoadXmlAsset(string filename)
    {
        byte[] dummy = null;
        return LoadXmlAsset(filename, out dummy, false /*compute hash*/);
    }

    /// <summary>
    /// Loads an XML TextAsset, computes the SHA1 Hash, and returns an XmlElement representing the XML data.
    /// </summary>
    public static XmlElement LoadXmlAsset(string filename, out byte[] hash)
    {
        return LoadXmlAsset(filename, out hash, true /*compute hash*/);
    }

    public static XmlElement LoadXmlAsset(string filename, out byte[] hash, bool computeHash)
    {
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        try
        {
            string xml = LoadTextAsset(filename, out hash, computeHash);
            if (xml == null)
            {   // no resource.
                return null;
            }

            doc.LoadXml(xml);
            if (doc.DocumentElement == null) { return null; }
        }
        catch (Exception)
        {
            hash = null;
            return null;
        }

        return doc.DocumentElement;
    }

    /// <summary>
    /// Loads an XML file from disk (not an asset) and returns its root element, or null if it can't be read or parsed.
    /// </summary>
    public static XmlElement LoadXmlFile(string path)
    {
        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        try
        {
            doc.Load(path);
        }
        catch (Exception)
        {
            return null;
        }
        return doc.DocumentElement;
    }

    public static void Log(string text)
    {
        FLog.FinalLog(text);
    }

    /// <summary>
    /// Parse XmlElement from a TextAsset.
    /// </summary>
    public static XmlElement ParseXmlAsset(TextAsset textAsset)
    {
        if (textAsset == null)
        {
            return null;
        }

        XmlDocument doc = new XmlDocument();
        doc.XmlResolver = null;
        try
        {
            doc.LoadXml(textAsset.text);
            if (doc.DocumentElement == null)
            {
                return null;
            }
        }
        catch (Exception)
        {
            return null;
        }
        return doc.DocumentElement;
    }

    /// <summary>
    /// Finds a bone transform, given a root in a bone hierarchy.
    /// </summary>
    public static Transform FindBoneRecursive(string name, Transform root)
    {
        if (root.name == name)
        {
            return root;
        }

        for (int i = 0; i < root.childCount; ++i)
        {
            Transform child = root.GetChild(i);

            Transform found = FindBoneRecursive(name, child);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }

    /// <summary>
    /// Finds a bone transform, given a root in a bone hierarchy.
    /// </summary>
    public static Transform FindBone(string name, Transform[] skeleton)
    {
        for (int i = 0; i < skeleton.Length; ++i)
        {
            Transform t = skeleton[i];
            if (t.name == name)
            {
                return t;
            }

            Transform found = FindBoneRecursive(name, t);
            if (found != null)
            {
                return found;
            }
        }

        return null;
    }
    
    /// <summary>
    /// Dynamically loads and decompresses a Texture from a png asset (not a texture atlas).
    /// </summary>
    public static Texture LoadAssetAsTexture(string assetName, bool quietOnMissing = false)
    {
        TextAsset ta = FAssetBundleManager.Get<TextAsset>(assetName);
        if (ta == null)
        {
            return null;
        }

        Texture2D tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
        tex.LoadImage(ta.bytes, true);

        Resources.UnloadAsset(ta);  // We are done with the asset, get rid of it, we have a local copy of its texture.

        return tex;
    }

    /// <summary>
    /// Loads and parses the specified XML file and returns a XmlDocument.
    /// The file is expected to be a TextAsset.
    /// </summary>
    public static XmlDocument LoadXmlAssetDoc(string filename, bool preserveWhitespace=false)
    {
        XmlDocument doc = new XmlDocument();
        doc.PreserveWhitespace = preserveWhitespace;
        doc.XmlResolver = null;
        try
        {
            TextAsset textAsset = FAssetBundleManager.Get<TextAsset>(filename);

            if(textAsset == null)
            {
                return null;
            }

            doc.LoadXml(textAsset.text);
            if (doc.DocumentElement == null)
			{
				return null;
			}

            Resources.UnloadAsset(textAsset);   // We are done with the asset, get rid of it, we have a local copy of the string/xml contents.
        }
        catch (Exception)
        {
            return null;
        }
		
        return doc;
    }

    /// <summary>
    /// Returns if the raycast hits anything solid, checks the ray for all solid colliders and returns the closest one.
    /// Ignores triggers.
    /// </summary>
    public static bool RaycastWithoutTriggers(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = Physics.DefaultRaycastLayers)
    {
        RaycastHit[] results = Physics.RaycastAll(origin, direction, distance, layerMask);

        // pick out only solid colliders, pick the closest one to ensure we hit the first thing that would stop this objects motion
        int hitIndex = -1;
        float closestDistance = float.MaxValue;
        for (int i = 0; i < results.Length; ++i)
        {
            if (results[i].collider.isTrigger)
            {
                continue;
            }

            if (results[i].distance < closestDistance)
            {
                hitIndex = i;
                closestDistance = results[i].distance;
            }
        }

        if (hitIndex < 0)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        hitInfo = results[hitIndex];
        return true;
    }

    /// <summary>
    /// As opposed to Physics.SphereCast, this ignores Colliders that are Triggers.
    /// </summary>
    public static bool SphereCastWithoutTriggers(Vector3 origin, Vector3 direction, float radius, out RaycastHit hitInfo, float distance = float.PositiveInfinity, int layerMask = Physics.DefaultRaycastLayers)
    {
        RaycastHit[] results = Physics.SphereCastAll(origin, radius, direction, distance, layerMask);

        // pick out only solid colliders, pick the closest one to ensure we hit the first thing that would stop this objects motion
        int hitIndex = -1;
        float closestDistance = float.MaxValue;
        for (int i = 0; i < results.Length; ++i)
        {
            if (results[i].collider.isTrigger)
            {
                continue;
            }

            if (results[i].distance < closestDistance)
            {
                hitIndex = i;
                closestDistance = results[i].distance;
            }
        }

        if (hitIndex < 0)
        {
            hitInfo = new RaycastHit();
            return false;
        }

        hitInfo = results[hitIndex];
        return true;
    }

    public static Vector3 ConvertTouchToWorldPoint(Vector2 p, float worldZ)
    {
        return ConvertTouchToWorldPoint(Camera.main, p, worldZ);
    }

    public static Vector3 ConvertTouchToWorldPoint(Camera camera, Vector2 p, float worldZ)
    {
        Vector3 v = camera.ScreenToWorldPoint(new Vector3(p.x, p.y, 0));
        v.z = worldZ;
        return v;
    }

    public static void EnableChildrenRecursive(GameObject parent, List<string> names, bool enable)
    {
        for (int i = 0; i < parent.transform.childCount; ++i)
        {
            GameObject child = parent.transform.GetChild(i).gameObject;
            if (names.Contains(child.name))
            {
                child.SetActive(enable);
            }
            EnableChildrenRecursive(child, names, enable);
        }
    }

    public static byte[] PlatformDecodeAssetAsImage(string assetName, out int width, out int height, out int bpp, bool quietOnMissing = false)
    {
        TextAsset ta = FAssetBundleManager.Get<TextAsset>(assetName);
        if (ta == null)
        {
            width = 0;
            height = 0;
            bpp = 0;
            return null;
        }

        byte[] rgba = DecodeFromData(ta.bytes, out width, out height, out bpp);
        Resources.UnloadAsset(ta);  // We are done with the asset, get rid of it, we have a local copy of the string/xml contents.

        return rgba;
    }

    public static Color32[] DecodeAssetAsImage(string assetName, out int width, out int height, bool quietOnMissing = false)
    {
        TextAsset ta = FAssetBundleManager.Get<TextAsset>(assetName);
        if (ta == null)
        {
            width = 0;
            height = 0;
            return null;
        }

        Texture2D tex = new Texture2D(4, 4, TextureFormat.ARGB32, true/*hasMipMap*/);
        tex.LoadImage(ta.bytes);
        Resources.UnloadAsset(ta);  // We are done with the asset, get rid of it, we have a local copy of the string/xml contents.

        width = tex.width;
        height = tex.height;

        Color32[] buffer = tex.GetPixels32();
        GameObject.DestroyImmediate(tex);

        return buffer;
    }

    public static GameObject LoadPrefab(string name)
    {
        return FAssetBundleManager.Get<GameObject>(name);
    }

    public static GameObject ClonePrefab(string name, Vector3 position = default(Vector3))
    {
        GameObject prefab = LoadPrefab(name);
        if (prefab == null) { return null; }
        return prefab.Clone(position);
    }

    public static GameObject ClonePrefab(string name, Vector3 position, Quaternion rotation)
    {
        GameObject prefab = LoadPrefab(name);
        if (prefab == null) { return null; }
        return prefab.Clone(position, rotation);
    }

    /// <summary>
    /// Clone a prefab using the position in the prefab description (Specifically, the root scene node).
    /// </summary>
    public static GameObject ClonePrefabUsePrefabPos(string name)
    {
        GameObject prefab = LoadPrefab(name);
        if (prefab == null) { return null; }
        return prefab.Clone(prefab.transform.position);
    }

    public static byte[] DecodeFromData(byte[] data, out int width, out int height, out int bpp)
    {
        width = height = bpp = 0;
        return null;
    }

    public static bool Equal(Color32 color1, Color32 color2)
    {
        if (color1.r != color2.r)
        {
            return false;
        }
        if (color1.g != color2.g)
        {
            return false;
        }
        if (color1.b != color2.b)
        {
            return false;
        }
        if (color1.a != color2.a)
        {
            return false;
        }
        return true;
    }

    public static float HackyGetFloatFromCurrency(string str)
    {
        float result = 0f;
        if (!float.TryParse(str, System.Globalization.NumberStyles.Currency, FLoc.SystemCulture, out result))
        {
            // failed parsing, return 0
            return 0f;
        }
        return result;
    }

    /// <summary>
    /// Computes the intersection of a Ray and a triangle, and returns the distance along the ray to the intersection.
    /// </summary>
    public static bool IntersectRayTriangle(Ray ray, Vector3 a, Vector3 b, Vector3 c, out float intersectDist)
    {
        intersectDist = float.MaxValue;

        Vector3 e1 = b - a;
        Vector3 e2 = c - a;

        // Normal to triangle
        Vector3 normal = Vector3.Cross(e1, e2);
        normal.Normalize();

        // Calculus denominator
        float denom = Vector3.Dot(normal, ray.direction);

        // Very small value, it means line parallel (no intersection)
        if (denom > 0)
        {   // backfacing
            return false;
        }

        if (Mathf.Abs(denom) < FMath.Epsilon)
        {   // line parallel to plane, no closest point.
            return false;
        }

        // Plane equation constants
        // a and b get forced into the equation, d is a bias on the value (moving "d" units torwards the origin
        float D = -Vector3.Dot(a, normal);
        float C = -(D + Vector3.Dot(normal, ray.origin));

        // Calculate t, ray intersects plane
        float scale = C / denom;

        // behind the starting point, return false
        if (scale <= 0)
        {
            return false;
        }

        // Intersect point into plane
        Vector3 planeIP = ray.origin + ray.direction * scale;

        // Project IP onto plane
        float e1_length = e1.sqrMagnitude;
        float e2_length = e2.sqrMagnitude;
        float e1_dot_e2 = Vector3.Dot(e1, e2);
        Vector3 v2 = planeIP - a;
        float d1 = Vector3.Dot(v2, e1);
        float d2 = Vector3.Dot(v2, e2);
        float d = e1_dot_e2 * e1_dot_e2 - e1_length * e2_length;
        float x = (e1_dot_e2 * d2 - e2_length * d1) / d; // u in original text
        // Inside triangle?
        if (x < 0.0f || x > 1.0f)
        {   // one barycentric coordinate is out of range, no intersection.
            return false;
        }
        float y = (e1_dot_e2 * d1 - e1_length * d2) / d; // v in original text
        // Inside triangle?
        if (y < 0.0f || (x + y) > 1.0f)
        {   // two barycentric coordinates are out of range, no intersection.
            return false;
        }
        intersectDist = scale;
        return true;
    }

    /// <summary>
    /// Computes the closest point against a mesh (must have read/write enabled) in which a ray intersects.
    /// </summary>
    public static bool IntersectMeshRecursive(GameObject gameObject, Ray ray, out float intersectDist)
    {
        MeshFilter[] components = gameObject.GetComponentsInChildren<MeshFilter>();
        bool hit = false;
        float bestDist = float.MaxValue;
        foreach (MeshFilter mf in components)
        {
            if (mf == null) { continue; }
            if (mf.mesh == null) { continue; }
            int[] triangles = mf.mesh.triangles;

            // mesh description:  uses a number of points, each add three gives us the points for a solid triangle
            int triangleCount = triangles.Length / 3;
            for (int i = 0; i < triangleCount; ++i)
            {
                int idx0 = triangles[i * 3 + 0];
                int idx1 = triangles[i * 3 + 1];
                int idx2 = triangles[i * 3 + 2];

                Vector3 p0 = mf.mesh.vertices[idx0];
                Vector3 p1 = mf.mesh.vertices[idx1];
                Vector3 p2 = mf.mesh.vertices[idx2];

                // transform points to world space
                p0 = mf.transform.TransformPoint(p0);
                p1 = mf.transform.TransformPoint(p1);
                p2 = mf.transform.TransformPoint(p2);

                // Test ray:  keep the nearest triangle the ray intersects.
                float dist;
                if (FUtil.IntersectRayTriangle(ray, p0, p1, p2, out dist) && dist < bestDist) { bestDist = dist; hit = true; }
            }
        }

        intersectDist = bestDist;
        return hit;
    }

    /// <summary>
    /// Safely sets the color, only if the property exists.
    /// </summary>
    public static void SafeSetColor(this Material material, string name, Color color)
    {
        if (!material.HasProperty(name)) { return; }
        material.SetColor(name, color);
    }

    /// <summary>
    /// Safely sets a float property, only if the property exists.
    /// </summary>
    public static void SafeSetFloat(this Material material, string name, float val)
    {
        if (!material.HasProperty(name)) { return; }
        material.SetFloat(name, val);
    }

    /// <summary>
    /// Get the persistent data path for the application.
    /// </summary>
    public static string PersistentDataPath
    {
        get
        {
            if (mPersistentDataPath == null)
            {
                SetPersistentDataPathStem(null);
            }
            return mPersistentDataPath;
        }
    }

    /// <summary>
    /// Set the persistent data path.  This version of the call has a stem path set, this allows one to create multiple directories and specify
    /// a subdirectory from Apps Data Path as a path to store save data.
    /// </summary>
    public static void SetPersistentDataPathStem(string stem)
    {
        if (!string.IsNullOrEmpty(stem))
        {
            mPersistentDataPath = Application.persistentDataPath + "/" + stem;
            System.IO.Directory.CreateDirectory(mPersistentDataPath);
        }
        else
        {
            mPersistentDataPath = Application.persistentDataPath;
        }
    }

    public static Vector3 mousePosition
    {
        get
        {
            return Input.mousePosition;
        }
    }

    /// <summary>
    /// Draws a set of XYZ axes that extend out from the given world position (unity gizmo helper)
    /// </summary>
    public static void DrawAxesGizmos(Vector3 position, Quaternion rotation, float size)
    {
        // visuals to make it easy to see the normal of the raycast location
        Gizmos.color = Color.red;
        Gizmos.DrawLine(position, position + rotation * Vector3.right * size);

        Gizmos.color = Color.green;
        Gizmos.DrawLine(position, position + rotation * Vector3.up * size);

        Gizmos.color = Color.blue;
        Gizmos.DrawLine(position, position + rotation * Vector3.forward * size);
    }

    public static T GetOrCreateComponent<T>(this GameObject go) where T : Component
    {
        T component = go.GetComponent<T>();
        if (component != null) return component;
        return go.AddComponent<T>();
    }

    public static Vector3 WorldToCenteredViewportPoint(this Camera camera, Vector3 pos)
    {
        if (camera == null)
        {
            return Vector3.zero;
        }

        Vector3 pos2 = camera.WorldToViewportPoint(pos);
        pos2.x = (pos2.x - 0.5f) * 2.0f;
        pos2.y = (pos2.y - 0.5f) * 2.0f;
        return pos2;
    }

    public static string CreateGetUrl(string url, params string[] paramPairs)
    {
        string getUrl = url;

        if (paramPairs.Length % 2 != 0)
        {
            throw new System.ArgumentException("Must pass key/value pairs");
        }

        if (paramPairs.Length > 0)
        {
            getUrl += "?";
        }

        for (int i = 0; i < paramPairs.Length - 1; i += 2)
        {
            string paramKey = paramPairs[i];
            string paramValue = paramPairs[i + 1];
            getUrl += WWW.EscapeURL(paramKey) + "=" + WWW.EscapeURL(paramValue);
            if (i < (paramPairs.Length - 2))
            {
                getUrl += "&";
            }
        }
        return getUrl;
    }

    /// <summary>
    /// Adjust the aspect ratio to be in the given range, expanding the view as needed.
    /// </summary>
    public static void SetupForceAspect(float minRatio, float maxRatio)
    {
    }

    /// <summary>
    /// Computes the CurrentGitHash assuming that `gitDir` points to the ".git/" folder alongside your project. Returns a blank if that cannot be discovered.
    /// The file has the following format:
    /// ".git/HEAD" - "ref: /refs/heads/master"
    /// ".git/refs/heads/master" - "COMMIT_HEAD="f4e42a4525338e25786dd783a34f6ac0e6aeabac
    /// "f4e42a4525338e25786dd783a34f6ac0e6aeabac" is when we have arrived to the correct HEAD.
    /// </summary>
    public static string GuessGitHash(string gitDir, bool appendRefToHash)
    {
        if (!System.IO.Directory.Exists(gitDir))
        {
            return null;
        }

        // The HEAD file contains an indirect reference to where the actual commit id is stored.
        if (!gitDir.EndsWith("/")) { FCoreUtil.RemoveSuffix(gitDir, "\\"); gitDir += "/"; }
        string result = null;
        try
        {
            result = System.IO.File.ReadAllText(gitDir + "HEAD");
        }
        catch (System.Exception)
        {
            return null;
        }
        if (result == null)
        {
            return null;
        }
        if (!result.StartsWith("ref: "))
        {
            // not sure what data is here, just return it
            return result;
        }

        result = result.RemovePrefix("ref: ");
        try
        {
            string refFile = result.Trim();
            result = System.IO.File.ReadAllText(gitDir + refFile);
            if (appendRefToHash)
            {
                result = refFile + " -> " + result;
            }
        }
        catch (System.Exception)
        {
            return null;
        }

        if (result == null)
        {
            return null;
        }

        return result.Trim();
    }

    public static void UnloadUnusedAssets()
    {
        if (FConfigCore.EnableUnloadUnused)
        {
            Resources.UnloadUnusedAssets();
        }
    }

    public static void Swap<T>(ref T lhs, ref T rhs)
    {
        T temp = lhs;
        lhs = rhs;
        rhs = temp;
    }

    public static T GetRandomWeightedObject<T>(FRandom rand, List<T> objs, Func<T, Fix64> weightFunc)
    {
        int count = objs.Count;
        if (count <= 0) { return default(T); }

        Fix64 totalWeight = (Fix64)0;
        for (int i = 0; i < count; ++i)
        {
            totalWeight += weightFunc(objs[i]);
        }

        Fix64 selected = rand.RangeFix64((Fix64)0, totalWeight);
        for (int i = 0; i < count; ++i)
        {
            T temp = objs[i];
            Fix64 weight = weightFunc(temp);
            if (weight >= selected) { return temp; }
            selected -= weight;
        }

        // should never ever get here.
        return objs[0];
    }

    public static float InverseLerpVector3(Vector3 a, Vector3 b, Vector3 value)
    {
        Vector3 AB = b - a;
        Vector3 AV = value - a;

        return Mathf.Clamp01(Vector3.Dot(AV, AB) / Vector3.Dot(AB, AB));
    }

    /// <summary>
    /// Attempts to call GC.Collect() to perform aggressive garbage collection.  If the configuration uses this sparingly we can get GC running in our thread and not causing pauses on the main thread where we don't want this.
    /// </summary>
    public static void GCCollect()
    {
        if (FConfigCore.EnableGCCollect)
        {
            System.GC.Collect();
        }
    }

    public static bool Approximately(this Vector2 v, Vector2 other)
    {
        return Mathf.Approximately(v.x, other.x) && Mathf.Approximately(v.y, other.y);
    }

    /// <summary>
    /// Returns Vector2 after rotating counter-clockwise by degrees.
    /// </summary>
    public static Vector2 Rotate(this Vector2 v, float degrees)
    {
        float radians = degrees * (Mathf.PI / 180);
        float sin = Mathf.Sin(radians);
        float cos = Mathf.Cos(radians);

        float tx = v.x;
        float ty = v.y;

        return new Vector2(cos * tx - sin * ty, sin * tx + cos * ty);
    }

    /// <summary>
    /// Utility for Unity serialization, which does not include high level object properties as serialized objects.
    /// </summary>
    public static object GetPropertyValue(object targetObject, string propertyName)
    {

        var propertyInfo = targetObject.GetType().GetProperty(propertyName);
        if (propertyInfo == null)
        {
            return null;
        }
        var targetPropertyValue = propertyInfo.GetGetMethod();
        if (targetPropertyValue == null)
        {
            return null;
        }

        return propertyInfo.GetValue(targetObject, null);
    }

    public static bool SolidifyPNG(string inputFilename, string outputFilename)
    {
        byte[] data;
        try
        {
            data = System.IO.File.ReadAllBytes(inputFilename);
        }
        catch(System.Exception)
        {
            // Failed reading the file.  Not a PNG?
            return false;
        }
        if(data == null || data.Length <= 0)
        {
            // No data?
            return false;
        }

        Texture2D tex = new Texture2D(4, 4, TextureFormat.ARGB32, false);
        tex.LoadImage(data);
        if(tex.format != TextureFormat.ARGB32)
        {
            // The loaded data is not in the format we need for ARGB32.  Perhaps it is a .JPG file?
            // This is not supported.
            GameObject.DestroyImmediate(tex);
            return false;
        }

        byte[] imgdata = tex.GetRawTextureData();
        if (imgdata == null)
        {
            // No image data?  Not a PNG?
            GameObject.DestroyImmediate(tex);
            return false;
        }

        int expectedByteCount = tex.width * tex.height * 4;
        if (imgdata.Length != expectedByteCount)
        {
            // Did not read the correct number of bytes?  Either the file was corrupt or you didn't check the format first/
            GameObject.DestroyImmediate(tex);
            return false;
        }

        // Solidify
        FSolidify.Solidify(imgdata, tex.width, tex.height);

        // Write back.
        tex.LoadRawTextureData(imgdata);
        tex.Apply();
        byte[] outdata = tex.EncodeToPNG();
        GameObject.DestroyImmediate(tex);
        try
        {
            System.IO.File.WriteAllBytes(outputFilename, outdata);
        }
        catch (System.Exception)
        {
            return false;
        }

        return true;
    }

    public static Vector3 RangeVector3(this FRandom random, Vector3 min, Vector3 max)
    {
        return new Vector3(
            random.RangeFloat(min.x, max.x),
            random.RangeFloat(min.y, max.y),
            random.RangeFloat(min.z, max.z));
    }

    public static Vector3 RandomPointInside(this BoxCollider boxCollider, FRandom random)
    {
        Vector3 halfSize = 0.5f * boxCollider.size;

        Vector3 point = boxCollider.center + RangeVector3(random, -halfSize, halfSize);

        Vector3 worldSpacePoint = boxCollider.transform.TransformPoint(point);

        return worldSpacePoint;
    }

    public static Vector3 RandomPointInside(this SphereCollider sphereCollider, FRandom random)
    {
        Vector3 localSpacePoint = GetPointInSphere(random, sphereCollider.center, sphereCollider.radius);

        Vector3 worldSpacePoint = sphereCollider.transform.TransformPoint(localSpacePoint);

        return worldSpacePoint;
    }

    public static Vector3 RandomPointInside(this CapsuleCollider capsuleCollider, FRandom random)
    {
        float r = capsuleCollider.radius;
        float r2 = r * r;

        float cylinder_halfheight = capsuleCollider.height * 0.5f;

        float midradialpart;
        if (cylinder_halfheight < r)
        {
            cylinder_halfheight = r;
            midradialpart = 0;
        }
        else
        {
            midradialpart = cylinder_halfheight - r;
        }

        // default values are x
        Vector3 min, max, linesegMin, linesegMax;
        if (capsuleCollider.direction == 0)
        {   // x
            min = new Vector3(-cylinder_halfheight, -r, -r);
            max = new Vector3(cylinder_halfheight, r, r);
            linesegMin = new Vector3(-midradialpart, 0, 0);
            linesegMax = new Vector3(+midradialpart, 0, 0);
        }
        else if (capsuleCollider.direction == 1)
        {   // y
            min = new Vector3(-r, -cylinder_halfheight, -r);
            max = new Vector3(r, cylinder_halfheight, r);
            linesegMin = new Vector3(0, -midradialpart, 0);
            linesegMax = new Vector3(0, +midradialpart, 0);
        }
        else
        {   // z
            min = new Vector3(-r, -r, -cylinder_halfheight);
            max = new Vector3(r, r, cylinder_halfheight);
            linesegMin = new Vector3(0, 0, -midradialpart);
            linesegMax = new Vector3(0, 0, +midradialpart);
        }

        Vector3 point = Vector3.zero;
        for (int i = 0; i < 100; i++)
        {
            point = RangeVector3(random, min, max);
            Vector3 closestOnLineseg;
            float distanceSquared = FUtil.DistanceToLineSegmentSquared(point, linesegMin, linesegMax, out closestOnLineseg);
            if (distanceSquared <= r2)
            {   // We found a point to use.
                break;
            }
        }

        point += capsuleCollider.center;

        Vector3 worldSpacePoint = capsuleCollider.transform.TransformPoint(point);

        return worldSpacePoint;
    }

    public static Vector3 GetPointInSphere(this FRandom random, Vector3 center, float radius)
    {
        Vector3 offsetFromCenter = Vector3.zero;
        for (int i = 0; i < 100; ++i)
        {
            offsetFromCenter = random.RangeVector3(-Vector3.one, Vector3.one);

            float squareMagnitude = offsetFromCenter.sqrMagnitude;
            if (squareMagnitude <= 1.0f) { break; }
        }

        return center + radius * offsetFromCenter;
    }

    public static Vector2 GetRandomPointOnCircle(this FRandom random, Vector2 center, float radius)
    {
        float theta = random.RangeFloat(0, Mathf.PI * 2.0f);
        float diffX = Mathf.Cos(theta) * radius;
        float diffY = Mathf.Sin(theta) * radius;

        return new Vector2(center.x + diffX, center.y + diffY);
    }

    public static bool AnyNullUnityObjects(params UnityEngine.Object[] objects)
    {
        for(var i = 0; i < objects.Length; ++i)
        {
            if(objects[i] == null)
            {
                return true;
            }
        }

        return false;
    }

    public static bool AllNullUnityObjects(params UnityEngine.Object[] objects)
    {
        for (var i = 0; i < objects.Length; ++i)
        {
            if (objects[i] != null)
            {
                return false;
            }
        }

        return true;
    }

    public static bool AllNonNullUnityObjects(params UnityEngine.Object[] objects)
    {
        return !AnyNullUnityObjects(objects);
    }

    public static bool AnyNonNullUnityObjects(params UnityEngine.Object[] objects)
    {
        return !AllNullUnityObjects(objects);
    }

    public static int NullCountUnityObjects(params UnityEngine.Object[] objects)
    {
        var nullCount = 0;
        for (var i = 0; i < objects.Length; ++i)
        {
            if (objects[i] == null)
            {
                ++nullCount;
            }
        }

        return nullCount;
    }

    public static int NonNullCountUnityObjects(params UnityEngine.Object[] objects)
    {
        var nonNullCount = 0;
        for (var i = 0; i < objects.Length; ++i)
        {
            if (objects[i] != null)
            {
                ++nonNullCount;
            }
        }

        return nonNullCount;
    }
}
