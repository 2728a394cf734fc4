/*
 * Provides small generic tuples whose items can be set after construction. Equality uses each item
 * type's default comparer, and ToString gives comma-separated text. FTuple.Create infers the type
 * arguments from the items.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

public static class FTuple
{
    public static FTuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
    {
        return new FTuple<T1, T2>(item1, item2);
    }
    public static FTuple<T1, T2, T3> Create<T1, T2, T3>(T1 item1, T2 item2, T3 item3)
    {
        return new FTuple<T1, T2, T3>(item1, item2, item3);
    }
    public static FTuple<T1, T2, T3, T4> Create<T1, T2, T3, T4>(T1 item1, T2 item2, T3 item3, T4 item4)
    {
        return new FTuple<T1, T2, T3, T4>(item1, item2, item3, item4);
    }
    public static FTuple<T1, T2, T3, T4, T5> Create<T1, T2, T3, T4, T5>(T1 item1, T2 item2, T3 item3, T4 item4, T5 item5)
    {
        return new FTuple<T1, T2, T3, T4, T5>(item1, item2, item3, item4, item5);
    }
}

public class FTuple<T1, T2> : IFormattable
{
    public T1 Item1 { get; set; }
    public T2 Item2 { get; set; }

    /// <summary>
    /// The cached default comparers handle null items and use each type's own Equals and
    /// GetHashCode.
    /// </summary>
    private static readonly IEqualityComparer<T1> Item1Comparer = EqualityComparer<T1>.Default;
    private static readonly IEqualityComparer<T2> Item2Comparer = EqualityComparer<T2>.Default;

    public FTuple(T1 item1, T2 item2)
    {
        Item1 = item1;
        Item2 = item2;
    }

    /// <summary>
    /// Multiplies the first hash by 33 (shift left by 5, then add itself) and XORs in the second,
    /// so swapping the items usually changes the hash. Example: hashes 2 and 1 give (64 + 2) ^ 1 =
    /// 67. The hash depends on settable items, so a tuple must not change while it is a dictionary
    /// or set key.
    /// </summary>
    public override int GetHashCode()
    {
        return ((Item1Comparer.GetHashCode(Item1) << 5) +
                 Item1Comparer.GetHashCode(Item1)) ^
                Item2Comparer.GetHashCode(Item2);
    }

    /// <summary>
    /// The as cast makes null, or an object of any unrelated type, unequal.
    /// </summary>
    public override bool Equals(object obj)
    {
        var that = obj as FTuple<T1, T2>;
        return that != null &&
               Item1Comparer.Equals(Item1, that.Item1) &&
               Item2Comparer.Equals(Item2, that.Item2);
    }

    public override string ToString()
    {
        return ToString(null, CultureInfo.CurrentCulture);
    }

    /// <summary>
    /// A non-null format replaces the whole composite pattern rather than formatting each item, for
    /// example "({0}; {1})".
    /// </summary>
    public string ToString(string format, IFormatProvider formatProvider)
    {
        return String.Format(formatProvider, format ?? "{0},{1}", Item1, Item2);
    }
}

public class FTuple<T1, T2, T3, T4>
{
    public T1 Item1 { get; set; }
    public T2 Item2 { get; set; }
    public T3 Item3 { get; set; }
    public T4 Item4 { get; set; }

    private static readonly IEqualityComparer<T1> Item1Comparer = EqualityComparer<T1>.Default;
    private static readonly IEqualityComparer<T2> Item2Comparer = EqualityComparer<T2>.Default;
    private static readonly IEqualityComparer<T3> Item3Comparer = EqualityComparer<T3>.Default;
    private static readonly IEqualityComparer<T4> Item4Comparer = EqualityComparer<T4>.Default;

    public FTuple(T1 item1, T2 item2, T3 item3, T4 item4)
    {
        Item1 = item1;
        Item2 = item2;
        Item3 = item3;
        Item4 = item4;
    }

    /// <summary>
    /// Applies the same multiply-by-33-then-XOR step once for each further item.
    /// </summary>
    public override int GetHashCode()
    {
        int hash = Item1Comparer.GetHashCode(Item1);
        hash = ((hash << 5) + hash) ^ Item2Comparer.GetHashCode(Item2);
        hash = ((hash << 5) + hash) ^ Item3Comparer.GetHashCode(Item3);
        hash = ((hash << 5) + hash) ^ Item4Comparer.GetHashCode(Item4);
        return hash;
    }

    public override bool Equals(object obj)
    {
        var that = obj as FTuple<T1, T2, T3, T4>;
        return that != null &&
               Item1Comparer.Equals(Item1, that.Item1) &&
               Item2Comparer.Equals(Item2, that.Item2) &&
               Item3Comparer.Equals(Item3, that.Item3) &&
               Item4Comparer.Equals(Item4, that.Item4);
    }

    public override string ToString()
    {
        return ToString(null, CultureInfo.CurrentCulture);
    }

    public string ToString(string format, IFormatProvider formatProvider)
    {
        return String.Format(formatProvider, format ?? "{0},{1},{2},{3}", Item1, Item2, Item3, Item4);
    }
}
