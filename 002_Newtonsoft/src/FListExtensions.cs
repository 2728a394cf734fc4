using System.Collections.Generic;

public static class FListExtensions
{
    public static int Partition<T>(this IList<T> list, System.Comparison<T> comparison, int left, int right)
    {
        int lhs = left, rhs = right;
        T pivot = list[left];
        //while there's something to sort
        while (lhs < rhs)
        {
            //move right until we find something greater than our pivot
            while (comparison(list[rhs], pivot) > 0 && lhs < rhs)
            {
                rhs--;
            }
            if (lhs < rhs)
            {
                //place it in position, removing it from the right hand side
                list[lhs++] = list[rhs];
            }
            //move left until we find something less than our pivot
            while (comparison(list[lhs], pivot) < 0 && lhs < rhs)
            {
                lhs++;
            }
            if (lhs < rhs)
            {
                //place it in position, removing it from the left hand side
                list[rhs--] = list[lhs];
            }
        }
        //place our pivot where the two sides meet
        list[lhs] = pivot;
        return lhs;
    }

    //QuickSelect is QuickSort where we don't actually need to fully sort the data
    public static T QuickSelect<T>(this IList<T> list, int k, System.Comparison<T> comparison, int left, int right)
    {
        int pivot = list.Partition(comparison, left, right);
        if (pivot < k)
        {
            return list.QuickSelect(k, comparison, pivot + 1, right);
        }
        else if (pivot > k)
        {
            return list.QuickSelect(k, comparison, left, pivot - 1);
        }

        return list[pivot];
    }

    /// <summary>
    ///     Returns the Kth smallest element of a list.
    /// </summary>
    public static T QuickSelect<T>(this IList<T> list, int k, System.Comparison<T> comparison)
    {
        return list.QuickSelect(k, comparison, 0, list.Count - 1);
    }

    public static T QuickSelect<T>(this IList<T> list, int k, IComparer<T> comparer)
    {
        return list.QuickSelect(k, (x, y) => comparer.Compare(x, y));
    }

    public static T QuickSelect<T>(this IList<T> list, int k) where T : System.IComparable<T>
    {
        return list.QuickSelect(k, (x, y) => x.CompareTo(y));
    }

    // Shuffles elements in a child range of a list, or the entire list if endIndex is negative
    public static void Shuffle<T>(this IList<T> list, int startIndex = 0, int endIndex = -1)
    {
        if (endIndex < 0 || endIndex > (list.Count - 1)) endIndex = list.Count - 1;
        for (var i = startIndex; i < endIndex; ++i)
        {
            var randIndex = (int)FRandom.Generic.RangeUInt((uint)i, (uint)endIndex);
            var tempElem = list[i];
            list[i] = list[randIndex];
            list[randIndex] = tempElem;
        }
    }

    public static void Shuffle<T>(this IList<T> list, FRandom random)
    {
        if (list == null || random == null)
        {
            return;
        }

        int n = list.Count;
        for (int i = 0, lastIndex = n - 2; i <= lastIndex; ++i)
        {
            // Swap list[i] with list[j], where j is chosen from (i..n-1) with equal probability
            int j = random.RangeIntExclusive(i, n);
            T temp = list[i];
            list[i] = list[j];
            list[j] = temp;
        }
    }


    public static bool Contains<T>(this IList<T> list, T item, int startIndex = 0)
    {
        int i;
        if (item == null)
        {
            for (i = startIndex; i < list.Count; i++)
            {
                if (list[i] == null)
                {
                    return true;
                }
            }
            return false;
        }
        else
        {
            EqualityComparer<T> c = EqualityComparer<T>.Default;
            for (i = startIndex; i < list.Count; i++)
            {
                if (c.Equals(list[i], item))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
