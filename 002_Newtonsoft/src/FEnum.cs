/*
 * Generic helpers over enum types built on System.Enum reflection: counting members, finding the
 * largest value, validated parsing from names and ints, reading a member's attribute, and mapping
 * each CreatesAttribute's CreatesType to its member. Validation goes through Enum.IsDefined, so
 * values not declared as a member, including combined flags, count as invalid.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Linq;
using System.Linq.Expressions;

public static class FEnum
{
    public static int GetLength<T>()
    {
        return Enum.GetNames(typeof(T)).Length;
    }

    public static int GetHighestValue<T>()
    {
        // Starts at Int32.MinValue, which is also the result for an enum with no members. The int
        // loop variable unboxes each value, so T's underlying type must be int. For {A = 0, B = 5,
        // C = 2} the result is 5.
        int max = Int32.MinValue;
        Array enumValues = Enum.GetValues(typeof(T));
        foreach (int val in enumValues)
        {
            if (val > max)
            {
                max = val;
            }
        }
        return max;
    }

    public static bool TryParse<T>(string name, ref T result)
    {
        if (name == null)
        {
            return false;
        }

        // Matches exact, case-sensitive member names only, so a numeric string such as "1" fails;
        // result is left untouched on every false return.
        if (!Enum.IsDefined(typeof(T), name))
        {
            return false;
        }

        result = (T)Enum.Parse(typeof(T), name);
        return true;
    }

    public static T FromInt<T>(int val) where T : struct, IConvertible
    {
        if (!Enum.IsDefined(typeof(T), val))
        {
            throw new InvalidEnumArgumentException();
        }

        return (T)System.Enum.ToObject(typeof(T), val);
    }

    public static bool FromInt<T>(int val, out T result, T defaultResult = default(T)) where T : struct, IConvertible
    {
        if (!Enum.IsDefined(typeof(T), val))
        {
            result = defaultResult;
            return false;
        }

        result = (T)System.Enum.ToObject(typeof(T), val);
        return true;
    }

    public static T GetEnumAttrib<T>(this Enum e) where T : Attribute
    {
        Type enumType = e.GetType();
        MemberInfo[] memberInfo = enumType.GetMember(e.ToString());
        // An undefined value or a flag combination stringifies to a number or comma list that
        // names no member, giving an empty array and null.
        if (memberInfo.Length <= 0)
        {
            return null;
        }

        object[] attribs = memberInfo[0].GetCustomAttributes(typeof(T), false);
        if (attribs.Length <= 0)
        {
            return null;
        }
        return (T)attribs[0];
    }

    public static Dictionary<Type, EnumType> BuildCreatesTypeToEnumDict<EnumType>()
    {
        Dictionary<Type, EnumType> ret = new Dictionary<Type, EnumType>();

        foreach (EnumType val in Enum.GetValues(typeof(EnumType)))
        {
            var enumVal = val as Enum;
            if (enumVal != null)
            {
                CreatesAttribute attrib = GetEnumAttrib<CreatesAttribute>(enumVal);
                if (attrib != null)
                {
                    // When two members declare the same CreatesType, the one later in GetValues
                    // order overwrites the earlier.
                    ret[attrib.CreatesType] = val;
                }
            }
        }

        return ret;
    }

    public static T First<T>() where T : IConvertible, IComparable, IFormattable
    {
        if (!typeof(T).IsSubclassOf(typeof(Enum)))
        {
            throw new InvalidCastException(typeof(T) + " is not an enum");
        }

        return FCoreUtil.First<T>(Enum.GetValues(typeof(T)).Cast<T>());
    }

    public static T Last<T>() where T : IConvertible, IComparable, IFormattable
    {
        if (!typeof(T).IsSubclassOf(typeof(Enum)))
        {
            throw new InvalidCastException(typeof(T) + " is not an enum");
        }

        // GetValues orders members by value (as unsigned magnitude), so this is the highest-valued
        // member.
        return Enum.GetValues(typeof(T)).Cast<T>().Last();
    }
}
