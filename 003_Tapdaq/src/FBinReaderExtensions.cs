/*
 * Extension methods that rebuild Unity vectors, colors and quaternions from an FBinReader, using
 * one ReadFloat call per component in the order shown.
 */
using UnityEngine;


public static class FBinReaderExtensions
{
	public static Vector2 ReadVector2(this FBinReader r)
	{
		float x = r.ReadFloat();
		float y = r.ReadFloat();
		return new Vector2(x, y);
	}
	
	public static Vector3 ReadVector3(this FBinReader r)
	{
		float x = r.ReadFloat();
		float y = r.ReadFloat();
		float z = r.ReadFloat();
		return new Vector3(x, y, z);
	}
	
	/// <summary>
	/// The order is red, green, blue, alpha, the same order the Color overload in
	/// FBinWriterExtensions writes.
	/// </summary>
	public static Color ReadColor(this FBinReader r)
	{
		float red = r.ReadFloat();
		float green = r.ReadFloat();
		float blue = r.ReadFloat();
		float alpha = r.ReadFloat();
		return new Color(red, green, blue, alpha);
	}
	
	/// <summary>
	/// The components are read as x, y, z, w, so w comes last, matching both the writer and the
	/// Quaternion constructor's argument order.
	/// </summary>
	public static Quaternion ReadQuaternion(this FBinReader r)
	{
		float x = r.ReadFloat();
		float y = r.ReadFloat();
		float z = r.ReadFloat();
		float w = r.ReadFloat();
		return new Quaternion(x, y, z, w);
	}
}
