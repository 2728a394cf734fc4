/*
 * String extensions parse 2, 3 or 4 floats, separated by spaces and/or commas, using invariant
 * culture. A Try method returns false on null input, a wrong token count or an unparsable token.
 * On a wrong count, val stays at defaultVal. If a later token fails, the earlier components are
 * already written: "1 x" leaves x = 1 and y at its default. The Parse methods return that same val
 * and discard the success flag.
 */
using System.Globalization;
using UnityEngine;

public static class FParseUnityTypes
{
	public static bool TryParseVector2(this string str, out Vector2 val, Vector2 defaultVal = default(Vector2))
	{
		val = defaultVal;
		if (str == null) { return false; }
		// Both separators split and empty entries drop, so "1, 2" gives two tokens. "1,000" also
		// splits into "1" and "000", even though AllowThousands is set.
		string[] toks = str.Split(new char[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
		if (toks == null || toks.Length != 2) { return false; }

		for (int i = 0; i < toks.Length; i++)
		{
			float f = 0f;
			if (!float.TryParse(toks[i],
				NumberStyles.AllowDecimalPoint | NumberStyles.Float | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands,
				CultureInfo.InvariantCulture, out f))
			{
				return false;
			}

			// The Vector indexer sets components in order: 0 = x, 1 = y.
			val[i] = f;
		}

		return true;
	}

	public static Vector2 ParseVector2(this string str, Vector2 defaultVal = default(Vector2))
	{
		Vector2 val;
		TryParseVector2(str, out val, defaultVal);
		return val;
	}

	public static bool TryParseVector3(this string str, out Vector3 val, Vector3 defaultVal = default(Vector3))
	{
		val = defaultVal;
		if (str == null) { return false; }
		string[] toks = str.Split(new char[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
		if (toks == null || toks.Length != 3) { return false; }

		for (int i = 0; i < toks.Length; i++)
		{
			float f = 0f;
			if (!float.TryParse(toks[i],
				NumberStyles.AllowDecimalPoint|NumberStyles.Float|NumberStyles.AllowLeadingSign|NumberStyles.AllowThousands,
				CultureInfo.InvariantCulture, out f)) {
				return false;
			}

			val[i] = f;
		}

		return true;
	}

	public static Vector3 ParseVector3(this string str, Vector3 defaultVal = default(Vector3))
	{
		Vector3 val;
		TryParseVector3(str, out val, defaultVal);
		return val;
	}

	public static bool TryParseVector4(this string str, out Vector4 val, Vector4 defaultVal = default(Vector4))
	{
		val = defaultVal;
		if (str == null) { return false; }
		string[] toks = str.Split(new char[] { ' ', ',' }, System.StringSplitOptions.RemoveEmptyEntries);
		if (toks == null || toks.Length != 4) { return false; }

		for (int i = 0; i < toks.Length; i++)
		{
			float f = 0f;
			if (!float.TryParse(toks[i],
				NumberStyles.AllowDecimalPoint | NumberStyles.Float | NumberStyles.AllowLeadingSign | NumberStyles.AllowThousands,
				CultureInfo.InvariantCulture, out f))
			{
				return false;
			}

			val[i] = f;
		}

		return true;
	}

	public static Vector4 ParseVector4(this string str, Vector4 defaultVal = default(Vector4))
	{
		Vector4 val;
		TryParseVector4(str, out val, defaultVal);
		return val;
	}
}
