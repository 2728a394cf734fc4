/*
 * Invariant-culture parsing of the fixed-point types, in the forms their writers produce:
 * a Fix64 as decimal text ("1.5", "-1", "1E-08"), vectors as "(x, y, z)" or plain "x y z" /
 * "x,y,z", and an FPoint2 as two integers "x,z" (parentheses allowed). A Fix64 is built from the
 * exact decimal value (its raw value is the number times One's raw value, rounded to nearest),
 * so printed values come back without a float's rounding; values beyond the Fix64 range
 * saturate. On failure the value is set to the default and false
 * is returned.
 */
using System;
using System.Globalization;

public static class FParseCoreUtilTypes
{
    private static readonly char[] cSeparators = new char[] { ' ', ',' };

    public static bool TryParseFix64(this string str, out Fix64 val, Fix64 defaultVal = default(Fix64))
    {
        val = defaultVal;
        if (str == null) { return false; }

        decimal d;
        if (!decimal.TryParse(str, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
        {
            return false;
        }

        // The raw value is the number times the raw value of One, clamped to the long range.
        decimal one = Fix64.One.RawValue;
        decimal limit = (decimal)long.MaxValue / one + 1m;
        decimal raw = Math.Round(Math.Max(-limit, Math.Min(limit, d)) * one, MidpointRounding.ToEven);
        raw = Math.Max((decimal)long.MinValue, Math.Min((decimal)long.MaxValue, raw));
        val = Fix64.FromRaw((long)raw);
        return true;
    }

    public static Fix64 ParseFix64(this string str, Fix64 defaultVal = default(Fix64))
    {
        Fix64 val;
        TryParseFix64(str, out val, defaultVal);
        return val;
    }

    public static bool TryParseFixVector2(this string str, out FixVector2 val, FixVector2 defaultVal = default(FixVector2))
    {
        val = defaultVal;
        Fix64[] parts = ParseFix64Parts(str, 2);
        if (parts == null) { return false; }

        val = new FixVector2(parts[0], parts[1]);
        return true;
    }

    public static FixVector2 ParseFixVector2(this string str, FixVector2 defaultVal = default(FixVector2))
    {
        FixVector2 val;
        TryParseFixVector2(str, out val, defaultVal);
        return val;
    }

    public static bool TryParseFixVector3(this string str, out FixVector3 val, FixVector3 defaultVal = default(FixVector3))
    {
        val = defaultVal;
        Fix64[] parts = ParseFix64Parts(str, 3);
        if (parts == null) { return false; }

        val = new FixVector3(parts[0], parts[1], parts[2]);
        return true;
    }

    public static FixVector3 ParseFixVector3(this string str, FixVector3 defaultVal = default(FixVector3))
    {
        FixVector3 val;
        TryParseFixVector3(str, out val, defaultVal);
        return val;
    }

    public static bool TryParseFPoint2(this string str, out FPoint2 val, FPoint2 defaultVal = default(FPoint2))
    {
        val = defaultVal;
        string[] toks = SplitTokens(str);
        if (toks == null || toks.Length != 2) { return false; }

        int x, z;
        if (!int.TryParse(toks[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out x) ||
            !int.TryParse(toks[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out z))
        {
            return false;
        }

        val = new FPoint2(x, z);
        return true;
    }

    public static FPoint2 ParseFPoint2(this string str, FPoint2 defaultVal = default(FPoint2))
    {
        FPoint2 val;
        TryParseFPoint2(str, out val, defaultVal);
        return val;
    }

    // Drops the enclosing parentheses that the vectors' ToString writes, then splits on spaces and commas.
    private static string[] SplitTokens(string str)
    {
        if (str == null) { return null; }
        string inner = str.Trim();
        if (inner.StartsWith("(") && inner.EndsWith(")"))
        {
            inner = inner.Substring(1, inner.Length - 2);
        }
        return inner.Split(cSeparators, StringSplitOptions.RemoveEmptyEntries);
    }

    private static Fix64[] ParseFix64Parts(string str, int count)
    {
        string[] toks = SplitTokens(str);
        if (toks == null || toks.Length != count) { return null; }

        Fix64[] parts = new Fix64[count];
        for (int i = 0; i < count; i++)
        {
            if (!TryParseFix64(toks[i], out parts[i]))
            {
                return null;
            }
        }
        return parts;
    }
}
