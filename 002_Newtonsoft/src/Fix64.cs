/*
 * Stores a real number as a long scaled by 2^32 and does every operation on that integer, widening
 * to Int128 wherever a product or shifted dividend could exceed a long. The arithmetic operators
 * pass their exact Int128 results through Saturate, which clamps them into the long range. Sin and
 * Cos fold any angle into [0, pi/4] and run short Taylor series through the rounding helper
 * MulRaw, and Acos is built from Sqrt and an arctangent series. Double conversion rounds to the
 * nearest raw step, ToString picks the shortest decimal that maps back to the same raw value, and
 * Fix64JsonConverter writes the raw long itself.
 */
using System;
using System.Globalization;

/// <summary>
/// Fixed-point number, Q31.32 in a long (RawValue / 2^32). All the arithmetic and the functions are done
/// with integers only, so a simulation gives the same result on every machine.
/// </summary>
[Newtonsoft.Json.JsonConverter(typeof(Fix64JsonConverter))]
public struct Fix64 : IEquatable<Fix64>, IComparable<Fix64>, IFormattable
{
    private const int cFractionBits = 32;
    /// <summary>
    /// One is raw 2^32, so a raw value r means r / 4294967296; for example, 1.5 is raw 6442450944.
    /// </summary>
    private const long cOneRaw = 1L << cFractionBits;
    private const double cOneDouble = 4294967296.0;
    private const decimal cOneDecimal = 4294967296m;

    private const long cPiRaw = 13493037705L;
    private const long cTwoPiRaw = 26986075409L;
    private const long cHalfPiRaw = 6746518852L;
    private const long cQuarterPiRaw = 3373259426L;

    /// <summary>
    /// The only state; equality, ordering and hashing all use it directly, so two values are equal
    /// exactly when their raw longs match.
    /// </summary>
    private long mRawValue;

    public static readonly Fix64 Zero = new Fix64(0L);
    public static readonly Fix64 One = new Fix64(cOneRaw);
    public static readonly Fix64 Two = new Fix64(2L * cOneRaw);
    public static readonly Fix64 Half = new Fix64(cOneRaw / 2L);
    public static readonly Fix64 MinusOne = new Fix64(-cOneRaw);
    public static readonly Fix64 OneThird = new Fix64(1431655765L);
    /// <summary>Tolerance for "close enough" tests: about 1e-6.</summary>
    public static readonly Fix64 Epsilon = new Fix64(4295L);
    /// <summary>
    /// These are the values that every arithmetic operator and FromDouble saturate to.
    /// </summary>
    public static readonly Fix64 MaxValue = new Fix64(long.MaxValue);
    public static readonly Fix64 MinValue = new Fix64(long.MinValue);
    public static readonly Fix64 TwoPi = new Fix64(cTwoPiRaw);
    /// <summary>180 / pi.</summary>
    public static readonly Fix64 Rad2Deg = new Fix64(246083499208L);

    private Fix64(long rawValue)
    {
        mRawValue = rawValue;
    }

    public long RawValue { get { return mRawValue; } }

    /// <summary>
    /// Wraps a raw long with no scaling, which lets the parser and the JSON converter rebuild exact
    /// values.
    /// </summary>
    public static Fix64 FromRaw(long rawValue)
    {
        return new Fix64(rawValue);
    }

    #region Conversions

    public static implicit operator Fix64(int value)
    {
        // Any int shifted left by 32 still fits a long, so this conversion is exact, which is why
        // it can be implicit.
        return new Fix64((long)value << cFractionBits);
    }

    public static explicit operator Fix64(long value)
    {
        return new Fix64(value << cFractionBits);
    }

    public static explicit operator Fix64(float value)
    {
        return FromDouble(value);
    }

    public static explicit operator Fix64(double value)
    {
        return FromDouble(value);
    }

    public static explicit operator float(Fix64 value)
    {
        // Narrowing to float keeps only about 24 significant bits, so most values come back
        // inexact.
        return (float)(value.mRawValue / cOneDouble);
    }

    // Rounds to the nearest raw step, so the shortest decimal text of a value reads back to the same value.
    private static Fix64 FromDouble(double value)
    {
        // Example: 0.1 * 2^32 = 429496729.6, which rounds to raw 429496730.
        double scaled = value * cOneDouble;
        if (double.IsNaN(scaled))
        {
            return Zero;
        }
        // This is 2^63 as a double; at or past it the cast to long cannot hold the value, so the
        // result saturates, and infinities end up here too.
        if (scaled >= 9.2233720368547758E18)
        {
            return MaxValue;
        }
        if (scaled <= -9.2233720368547758E18)
        {
            return MinValue;
        }
        return new Fix64((long)Math.Round(scaled));
    }

    private double ToDouble()
    {
        return mRawValue / cOneDouble;
    }

    #endregion

    #region Arithmetic (saturating)

    /// <summary>
    /// Clamps the exact result of an operation, so overflowing sums and products stick at MaxValue
    /// or MinValue instead of wrapping around.
    /// </summary>
    private static Fix64 Saturate(Int128 value)
    {
        if (value > long.MaxValue)
        {
            return MaxValue;
        }
        if (value < long.MinValue)
        {
            return MinValue;
        }
        return new Fix64((long)value);
    }

    public static Fix64 operator +(Fix64 a, Fix64 b)
    {
        return Saturate((Int128)a.mRawValue + b.mRawValue);
    }

    public static Fix64 operator -(Fix64 a, Fix64 b)
    {
        return Saturate((Int128)a.mRawValue - b.mRawValue);
    }

    public static Fix64 operator -(Fix64 a)
    {
        // Negating long.MinValue has no long result, so it maps to MaxValue, in line with the
        // saturation of the other operators.
        return a.mRawValue == long.MinValue ? MaxValue : new Fix64(-a.mRawValue);
    }

    public static Fix64 operator *(Fix64 a, Fix64 b)
    {
        // The Int128 product has 64 fraction bits, and the shift by 32 brings it back to 32,
        // rounding toward negative infinity. Example: 1.5 * 2 is (6442450944 * 8589934592) >> 32 =
        // 12884901888, which is raw 3.
        return Saturate(((Int128)a.mRawValue * b.mRawValue) >> cFractionBits);
    }

    public static Fix64 operator /(Fix64 a, Fix64 b)
    {
        if (b.mRawValue == 0L)
        {
            throw new DivideByZeroException();
        }
        // Shifting the dividend left by 32 before dividing keeps 32 fraction bits in the quotient;
        // Int128 division truncates toward zero.
        return Saturate(((Int128)a.mRawValue << cFractionBits) / b.mRawValue);
    }

    // raw * raw with rounding, for the series below (no saturation needed: |values| stay small)
    private static long MulRaw(long a, long b)
    {
        // Adding half a raw step (2^31) before the shift rounds the product to the nearest step
        // instead of down.
        return (long)(((Int128)a * b + (1L << (cFractionBits - 1))) >> cFractionBits);
    }

    private static long DivRaw(long a, long b)
    {
        return (long)(((Int128)a << cFractionBits) / b);
    }

    #endregion

    #region Comparison and equality

    public static bool operator ==(Fix64 a, Fix64 b) { return a.mRawValue == b.mRawValue; }
    public static bool operator !=(Fix64 a, Fix64 b) { return a.mRawValue != b.mRawValue; }
    public static bool operator <(Fix64 a, Fix64 b) { return a.mRawValue < b.mRawValue; }
    public static bool operator >(Fix64 a, Fix64 b) { return a.mRawValue > b.mRawValue; }
    public static bool operator <=(Fix64 a, Fix64 b) { return a.mRawValue <= b.mRawValue; }
    public static bool operator >=(Fix64 a, Fix64 b) { return a.mRawValue >= b.mRawValue; }

    public bool Equals(Fix64 other)
    {
        return mRawValue == other.mRawValue;
    }

    public override bool Equals(object obj)
    {
        return obj is Fix64 && ((Fix64)obj).mRawValue == mRawValue;
    }

    public override int GetHashCode()
    {
        return mRawValue.GetHashCode();
    }

    public int CompareTo(Fix64 other)
    {
        return mRawValue.CompareTo(other.mRawValue);
    }

    #endregion

    #region Functions

    public static Fix64 Abs(Fix64 value)
    {
        // The magnitude of long.MinValue does not fit a long, so it saturates to MaxValue, as
        // unary minus does.
        if (value.mRawValue == long.MinValue)
        {
            return MaxValue;
        }
        return value.mRawValue < 0L ? new Fix64(-value.mRawValue) : value;
    }

    public static Fix64 Min(Fix64 a, Fix64 b)
    {
        return a.mRawValue < b.mRawValue ? a : b;
    }

    public static Fix64 Max(Fix64 a, Fix64 b)
    {
        return a.mRawValue > b.mRawValue ? a : b;
    }

    public Fix64 Clamp(Fix64 min, Fix64 max)
    {
        if (mRawValue < min.mRawValue)
        {
            return min;
        }
        if (mRawValue > max.mRawValue)
        {
            return max;
        }
        return this;
    }

    public static Fix64 Clamp01(Fix64 value)
    {
        return value.Clamp(Zero, One);
    }

    /// <summary>a + (b - a) * t, with t clamped to [0, 1].</summary>
    public static Fix64 Lerp(Fix64 a, Fix64 b, Fix64 t)
    {
        // Example: a = 2, b = 4 and t = 0.25 give 2 + 2 * 0.25 = 2.5, while t = 3 is clamped to 1
        // and gives 4.
        return a + (b - a) * Clamp01(t);
    }

    public bool ApproximatelyEqualsZero(Fix64 epsilon)
    {
        return Abs(this) <= epsilon;
    }

    /// <summary>Square root, rounded to the nearest raw step. Throws for a negative value.</summary>
    public static Fix64 Sqrt(Fix64 value)
    {
        if (value.mRawValue < 0L)
        {
            throw new ArgumentOutOfRangeException("value", "Negative value passed to Sqrt");
        }
        // Takes the integer square root of raw * 2^32, which is sqrt(value) * 2^32 and so already
        // in raw form. Example: value 4 (raw 2^34) gives num 2^66, whose root 2^33 is raw 2.
        UInt128 num = (UInt128)(ulong)value.mRawValue << cFractionBits;
        UInt128 result = 0;
        // Starts at the highest even bit and shifts down two bits at a time to the first one at or
        // below num; each later pass then settles one bit of the result.
        UInt128 bit = (UInt128)1 << 126;
        while (bit > num)
        {
            bit >>= 2;
        }
        while (bit != 0)
        {
            if (num >= result + bit)
            {
                num -= result + bit;
                result = (result >> 1) + bit;
            }
            else
            {
                result >>= 1;
            }
            bit >>= 2;
        }
        // What is left in num is the remainder after subtracting result squared; when it exceeds
        // result, the true root lies above result + 0.5, so the result rounds up.
        if (num > result)
        {
            result++;
        }
        return new Fix64((long)result);
    }

    // sin(x) for x in [0, pi/4] (raw), Taylor series to x^13
    private static long SinSeries(long x)
    {
        long x2 = MulRaw(x, x);
        long term = x;
        long sum = x;
        for (int n = 1; n <= 6; n++)
        {
            // Each term is the previous one times -x^2 / ((2n)(2n+1)), which gives x - x^3/3! +
            // x^5/5! and so on up to x^13 after six passes.
            term = -MulRaw(term, x2) / ((2 * n) * (2 * n + 1));
            sum += term;
        }
        return sum;
    }

    // cos(x) for x in [0, pi/4] (raw), Taylor series to x^12
    private static long CosSeries(long x)
    {
        long x2 = MulRaw(x, x);
        long term = cOneRaw;
        long sum = cOneRaw;
        for (int n = 1; n <= 6; n++)
        {
            term = -MulRaw(term, x2) / ((2 * n - 1) * (2 * n));
            sum += term;
        }
        return sum;
    }

    private static long WrapTwoPi(long raw)
    {
        // In C#, % keeps the sign of the dividend, so a negative angle gives a negative remainder,
        // and adding 2 pi moves it into [0, 2 pi).
        long r = raw % cTwoPiRaw;
        if (r < 0L)
        {
            r += cTwoPiRaw;
        }
        return r;
    }

    /// <summary>Sine of an angle in radians.</summary>
    public static Fix64 Sin(Fix64 x)
    {
        long r = WrapTwoPi(x.mRawValue);
        bool negative = false;
        // Uses sin(r) = -sin(r - pi) to bring r into [0, pi), then sin(r) = sin(pi - r) to reach
        // [0, pi/2]. Example: 5 pi/4 becomes pi/4 with negative set, so the result is -sin(pi/4).
        if (r >= cPiRaw)
        {
            r -= cPiRaw;
            negative = true;
        }
        if (r > cHalfPiRaw)
        {
            r = cPiRaw - r;
        }
        // Above pi/4 the cosine series of pi/2 - r takes over, so neither series sees an argument
        // beyond pi/4, where its terms shrink fast.
        long s = r <= cQuarterPiRaw ? SinSeries(r) : CosSeries(cHalfPiRaw - r);
        return new Fix64(negative ? -s : s);
    }

    /// <summary>Cosine of an angle in radians.</summary>
    public static Fix64 Cos(Fix64 x)
    {
        // Uses cos(x) = sin(x + pi/2); wrapping first keeps the sum far from the long limit, so
        // large angles cannot overflow.
        return Sin(new Fix64(WrapTwoPi(x.mRawValue) + cHalfPiRaw));
    }

    // atan(z) (raw in, raw out)
    private static long AtanRaw(long z)
    {
        bool negative = z < 0L;
        if (negative)
        {
            z = -z;
        }
        // For z above 1, atan(z) = pi/2 - atan(1/z) lets the series work on z in [0, 1].
        bool inverted = z > cOneRaw;
        if (inverted)
        {
            z = DivRaw(cOneRaw, z);
        }
        // atan(z) = 2 atan(z / (1 + sqrt(1 + z^2))), bringing z below tan(pi/8)
        long root = Sqrt(new Fix64(cOneRaw + MulRaw(z, z))).mRawValue;
        z = DivRaw(z, cOneRaw + root);
        long z2 = MulRaw(z, z);
        long power = z;
        long sum = z;
        // Twelve passes add -z^3/3 + z^5/5 and so on; with z at most about 0.414, the next term
        // would be below one raw step.
        for (int n = 1; n <= 12; n++)
        {
            power = -MulRaw(power, z2);
            sum += power / (2 * n + 1);
        }
        // Doubling undoes the half-angle reduction applied above.
        long result = 2L * sum;
        if (inverted)
        {
            result = cHalfPiRaw - result;
        }
        return negative ? -result : result;
    }

    /// <summary>Arc cosine in radians (0..pi); the input is clamped to [-1, 1].</summary>
    public static Fix64 Acos(Fix64 x)
    {
        // Inputs at or beyond 1 or -1 return 0 or pi directly, which acts as the clamp to [-1, 1].
        if (x.mRawValue >= cOneRaw)
        {
            return Zero;
        }
        if (x.mRawValue <= -cOneRaw)
        {
            return new Fix64(cPiRaw);
        }
        // Uses acos(x) = pi/2 - atan(x / sqrt(1 - x^2)). Example: x = 0 gives s = 1 and ratio 0,
        // so the result is pi/2.
        long s = Sqrt(One - x * x).mRawValue;
        if (s == 0L)
        {
            // When 1 - x * x rounds to zero the ratio cannot be formed, so x near 1 gives 0 and x
            // near -1 gives pi.
            return x.mRawValue > 0L ? Zero : new Fix64(cPiRaw);
        }
        // The ratio grows without bound as x nears 1 or -1, so it is clamped before the
        // arctangent.
        long ratio = Saturate(((Int128)x.mRawValue << cFractionBits) / s).mRawValue;
        return new Fix64(cHalfPiRaw - AtanRaw(ratio));
    }

    #endregion

    #region Text

    /// <summary>The shortest invariant decimal text that reads back (rounded to the nearest step) as this value.</summary>
    public override string ToString()
    {
        decimal exact = mRawValue / cOneDecimal;
        // Tries 0 to 9 fraction digits and keeps the first rounding that scales back to this raw
        // value, using the same round-to-even step as TryParseFix64. Example: raw 6442450944 gives
        // 2 at zero digits, which does not match, then 1.5 at one digit, which does.
        for (int digits = 0; digits < 10; digits++)
        {
            decimal rounded = Math.Round(exact, digits, MidpointRounding.AwayFromZero);
            if (Math.Round(rounded * cOneDecimal, MidpointRounding.ToEven) == mRawValue)
            {
                return rounded.ToString(CultureInfo.InvariantCulture);
            }
        }
        return Math.Round(exact, 10, MidpointRounding.AwayFromZero).ToString(CultureInfo.InvariantCulture);
    }

    public string ToString(string format)
    {
        if (string.IsNullOrEmpty(format))
        {
            return ToString();
        }
        // A format string goes through double instead, so that text need not read back to the same
        // raw value.
        return ToDouble().ToString(format, CultureInfo.InvariantCulture);
    }

    public string ToString(string format, IFormatProvider provider)
    {
        if (string.IsNullOrEmpty(format))
        {
            return ToString();
        }
        return ToDouble().ToString(format, provider);
    }

    #endregion
}

/// <summary>Writes a Fix64 to JSON as its raw long, and reads it back from one.</summary>
public class Fix64JsonConverter : Newtonsoft.Json.JsonConverter
{
    public override void WriteJson(Newtonsoft.Json.JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
    {
        // Writing the raw long keeps the value exact through JSON, unlike the decimal text.
        writer.WriteValue(((Fix64)value).RawValue);
    }

    public override object ReadJson(Newtonsoft.Json.JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
    {
        if (reader.TokenType == Newtonsoft.Json.JsonToken.Null)
        {
            return null;
        }
        // The token is read as a raw value, not as a scaled number, so it must be what WriteJson
        // wrote.
        return Fix64.FromRaw(Convert.ToInt64(reader.Value, CultureInfo.InvariantCulture));
    }

    public override bool CanConvert(Type objectType)
    {
        return objectType == typeof(Fix64);
    }
}
