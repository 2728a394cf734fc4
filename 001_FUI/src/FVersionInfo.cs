/*
 * Holds build and version details as static values that Init fills from text assets, keeping the
 * defaults when an asset is missing or blank. Init parses the build number, splits the semver
 * string into major and minor numbers, reads the branch and finally caches the display string from
 * ComputeVersionString. GetVersionString therefore gives "(unknown)" until Init has run.
 */
using System;
using UnityEngine;
using TorneVik;

public class FVersionInfo
{
	public static string VersionNumberString = "0.0.0";		//semver  major.minor.patch
	
	protected static int mBuildNumber = -1;
	protected static int mCoreBuildNumber = -1;
	protected static int mMajorVersionNumber = -1;
	protected static int mMinorVersionNumber = -1;
	
	public static string Branch = "unset";
	
	public static string BuildVariant = "worldwide";


	public static int BuildNumber { get { return mBuildNumber; } set { mBuildNumber = value; } }
	public static int CoreBuildNumber { get { return mCoreBuildNumber; } set { mCoreBuildNumber = value; } }
	public static int MajorVersionNumber { get { return mMajorVersionNumber; } set { mMajorVersionNumber = value; } }
	public static int MinorVersionNumber { get { return mMinorVersionNumber; } set { mMinorVersionNumber = value; } }

	public static string GooglePlayPublicKey = "YOUR_GOOGLE_PLAY_PUBLIC_KEY";

	public static string FacebookAppID = "YOUR_FACEBOOK_APP_ID";


	
	/// <summary>
	/// Appends "-final" to the core build number, for example "345678-final", or "-1-final" before
	/// a build number has been read.
	/// </summary>
	public static string CompoundCoreBuildNumber
	{
		get
		{
			string result = CoreBuildNumber.ToString();
			result += "-final";
			return result;
		}
	}


	protected static string mVersionString;



	public static void Init()
	{
		string buildNumberString = FApp.LoadDataTextAsset("BuildNumber.txt") ?? string.Empty;
		buildNumberString = buildNumberString.Trim();
		// The core build number keeps the low six digits, so 12345678 gives 345678. A failed parse
		// leaves both values at -1.
		if (int.TryParse(buildNumberString, out mBuildNumber))
		{
			mCoreBuildNumber = mBuildNumber % 1000000;
		}
		else
		{
			mBuildNumber = -1;
			mCoreBuildNumber = -1;
		}
		
		string versionNumberString = FApp.LoadDataTextAsset("VersionNumber.txt");
		if (versionNumberString != null)
		{
			versionNumberString = versionNumberString.Trim();		//should be like "1.5.5"
			if (versionNumberString.Length > 0)
				VersionNumberString = versionNumberString;
		}
		
		mMajorVersionNumber = -1;
		mMinorVersionNumber = -1;
		if (!String.IsNullOrEmpty(VersionNumberString))
		{
			string[] versionNumberStringParts = VersionNumberString.Split(new char[] { '.' });
			// int.TryParse writes 0 on failure, so each failure path resets the value to -1.
			// "1.5.5" gives major 1 and minor 5, while "2" has only one part and gives -1 for
			// both.
			if (versionNumberStringParts.Length >= 2 && int.TryParse(versionNumberStringParts[0], out mMajorVersionNumber))
			{
				if (!int.TryParse(versionNumberStringParts[1], out mMinorVersionNumber))
					mMinorVersionNumber = -1;
			}
			else
				mMajorVersionNumber = -1;
		}

		string branchString = FApp.LoadDataTextAsset("Branch.txt");
		if (branchString != null)
		{
			branchString = branchString.Trim();
			if (branchString.Length > 0)
				Branch = branchString;
		}

		mVersionString = ComputeVersionString();
	}



	public static string GetVersionString()
	{
		return mVersionString ?? "(unknown)";
	}


	protected static string ComputeVersionString()
	{
		string stageLabel = "release";
		stageLabel += " BUILD_FINAL";

		// With version 1.5.5 and core build 345678 this yields "1.5.5 (345678) -- release
		// BUILD_FINAL".
		string result = VersionNumberString + " (" + CoreBuildNumber + ") -- " + stageLabel;

		return result;
	}
}
