/*
 * Invariant-culture parsing of the plain value types read from XML attributes, config files and
 * font descriptions. Each TryParse sets the value to the given default when the text does not
 * parse (null, empty or malformed) and returns false; each Parse returns the parsed value or the
 * default. Bools accept "true"/"false" in any case and integers (non-zero is true). DateTimes
 * accept the round-trip "O" form that FXmlElementExtensions.AddAttribute writes.
 */
using System;
using System.Globalization;

public static class FParse
{
    private const NumberStyles cIntegerStyle = NumberStyles.Integer;
    private const NumberStyles cFloatStyle = NumberStyles.Float;

    public static bool TryParseInt(string str, out int val, int defaultVal = 0)
    {
        if (str != null && int.TryParse(str, cIntegerStyle, CultureInfo.InvariantCulture, out val))
        {
            return true;
        }
        val = defaultVal;
        return false;
    }

    // Leaves val unchanged when the text does not parse.
    public static bool TryParseInt(string str, ref int val)
    {
        int parsed;
        if (!TryParseInt(str, out parsed))
        {
            return false;
        }
        val = parsed;
        return true;
    }

    public static bool TryParseLong(string str, out long val, long defaultVal = 0)
    {
        if (str != null && long.TryParse(str, cIntegerStyle, CultureInfo.InvariantCulture, out val))
        {
            return true;
        }
        val = defaultVal;
        return false;
    }

    public static bool TryParseFloat(string str, out float val, float defaultVal = 0f)
    {
        if (str != null && float.TryParse(str, cFloatStyle, CultureInfo.InvariantCulture, out val))
        {
            return true;
        }
        val = defaultVal;
        return false;
    }

    public static bool TryParseBool(string str, out bool val, bool defaultVal = false)
    {
        if (str != null)
        {
            if (bool.TryParse(str, out val))
            {
                return true;
            }

            long number;
            if (long.TryParse(str, cIntegerStyle, CultureInfo.InvariantCulture, out number))
            {
                val = number != 0;
                return true;
            }
        }
        val = defaultVal;
        return false;
    }

    public static bool TryParseDateTime(string str, out DateTime val, DateTime defaultVal = default(DateTime))
    {
        if (str != null && DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out val))
        {
            return true;
        }
        val = defaultVal;
        return false;
    }

    public static int ParseInt(string str, int defaultVal = 0)
    {
        int val;
        TryParseInt(str, out val, defaultVal);
        return val;
    }

    public static long ParseLong(string str, long defaultVal = 0)
    {
        long val;
        TryParseLong(str, out val, defaultVal);
        return val;
    }

    public static uint ParseUint(string str, uint defaultVal = 0)
    {
        uint val;
        if (str != null && uint.TryParse(str, cIntegerStyle, CultureInfo.InvariantCulture, out val))
        {
            return val;
        }
        return defaultVal;
    }

    public static ulong ParseUlong(string str, ulong defaultVal = 0)
    {
        ulong val;
        if (str != null && ulong.TryParse(str, cIntegerStyle, CultureInfo.InvariantCulture, out val))
        {
            return val;
        }
        return defaultVal;
    }

    public static float ParseFloat(string str, float defaultVal = 0f)
    {
        float val;
        TryParseFloat(str, out val, defaultVal);
        return val;
    }

    public static bool ParseBool(string str, bool defaultVal = false)
    {
        bool val;
        TryParseBool(str, out val, defaultVal);
        return val;
    }

    public static DateTime ParseDateTime(string str, DateTime defaultVal = default(DateTime))
    {
        DateTime val;
        TryParseDateTime(str, out val, defaultVal);
        return val;
    }
}
