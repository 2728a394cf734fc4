/*
 * Extension overloads that write Unity vectors, colors and quaternions with one Write call per
 * component, in the order the FBinReaderExtensions readers expect.
 */
using UnityEngine;



public static class FBinWriterExtensions
{
	public static void Write( this FBinWriter w, Vector2 v )
	{
		w.Write(v.x);
		w.Write(v.y);
	}
	
	public static void Write( this FBinWriter w, Vector3 v )
	{
		w.Write(v.x);
		w.Write(v.y);
		w.Write(v.z);
	}
	
	public static void Write( this FBinWriter w, Color c )
	{
		w.Write(c.r);
		w.Write(c.g);
		w.Write(c.b);
		w.Write(c.a);
	}
	
	public static void Write( this FBinWriter w, Quaternion v )
	{
		w.Write(v.x);
		w.Write(v.y);
		w.Write(v.z);
		w.Write(v.w);
	}
}
