/*
 * Write overloads that store a Vector2 or Vector3 through an FSavegameWriter, one Write per
 * component, x first.
 */
using UnityEngine;


public static class FSaveGameWriterExtensions
{
	public static void Write( this FSavegameWriter w, Vector2 v )
	{
		w.Write( v.x );
		w.Write( v.y );
	}
	
	public static void Write( this FSavegameWriter w, Vector3 v )
	{
		w.Write( v.x );
		w.Write( v.y );
		w.Write( v.z );
	}
}
