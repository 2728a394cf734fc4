/*
 * Label that, each time it is added to the stage, sets its text to the localized "Version" format
 * string filled with the build's version string.
 */
using UnityEngine;

public class FVersionLabel : FLabel
{
	public static Vector2 cVersionLabelSize = new Vector2( 500, 48.0f );

	public FVersionLabel() : base( "Plain", string.Empty, 24.0f )
	{}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		Text = GetVersionString();
	}

	public static string GetVersionString()
	{
		string versionFormatString = FLoc.Format( "Version", FVersionInfo.GetVersionString());
		return versionFormatString;
	}
}
