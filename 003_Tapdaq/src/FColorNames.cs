/*
 * Keeps a static table of named colors, filled from an XML asset or set directly, and builds
 * rich-text strings that carry color tags. Get falls back to white for unknown names.
 * CreateCompareString appends a colored, signed delta between two integers.
 */
using UnityEngine;

using System.Collections.Generic;
using System.Xml;

public class FColorNames
{
	protected static Dictionary<string, Color> mColors = new Dictionary<string, Color>();
	
	public FColorNames()
	{
	}
	
	public static void AddColorsXml(string filename)
	{
		XmlElement root = FUtil.LoadXmlAsset(filename);
		if (root == null)
		{
			return;
		}
		
		// Entries without a Hex attribute are skipped. An entry whose Name repeats overwrites the
		// earlier color.
		foreach (XmlElement colorXml in root.Elements(null))
		{
			string name = colorXml.GetAttrib("Name");
			string hex = colorXml.GetAttrib("Hex");
			if (string.IsNullOrEmpty(hex))
			{
				continue;
			}
			Color c = FUtil.ColorFromHex(hex);
			mColors[name] = c;
		}
	}
	
	public static void Set(string name, Color color)
	{
		mColors[name] = color;
	}
	
	public static void Set(string name, string hex)
	{
		mColors[name] = FUtil.ColorFromHex(hex);
	}
	
	public static Color Get(string name)
	{
		Color c;
		if (mColors.TryGetValue(name, out c) == false)
		{
			return Color.white;
		}
		return c;
	}
	
	public static bool TryGet(string name, out Color color)
	{
		return mColors.TryGetValue(name, out color);
	}
	
	public static string CreateCompareString(int currentValue, int defaultValue)
	{
		return currentValue.ToString() + CreateCompareStringDelta(currentValue, defaultValue);
	}
	
	public static string CreateCompareStringDelta(int currentValue, int defaultValue)
	{
		// dont build a delta where they are the same
		if (currentValue == defaultValue)
		{
			// When the values are equal this returns an empty string, so CreateCompareString
			// yields just the number.
			return string.Empty;
		}
		string delta = string.Empty;
		if (currentValue < defaultValue)
		{
			// For example, current 3 and default 5 give " (-2)": the minus sign comes from the
			// subtraction. The other branch adds the plus sign by hand, so 7 against 5 gives "
			// (+2)".
			delta = ColorizeWithColorName(" (" + (currentValue - defaultValue).ToString() + ")", "UIWorseStat");
		}
		else
		{
			delta = ColorizeWithColorName(" (+" + (currentValue - defaultValue).ToString() + ")", "UIBetterStat");
		}
		
		return delta;
	}
	

	public static string ColorizeWithHex(string r, string colorString)
	{
		return "<color hex='" + colorString + "'>" + r + "</color>";
	}
		
	public static string ColorizeWithColorName(string r, string colorString)
	{
		return "<color name='" + colorString + "'>" + r + "</color>";
	}
	
	
}
