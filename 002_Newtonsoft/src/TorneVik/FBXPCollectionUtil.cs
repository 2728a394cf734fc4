using System.Collections.Generic;

namespace TorneVik
{
    /** Collection helpers */
    public static class FBXPCollectionUtil
    {
        /** Add the value to the existing entry for the key, or add a new entry if there is none */
        public static void AddOrChangeValue<TKey>(this Dictionary<TKey, ulong> dictionary, TKey key, ulong value)
        {
            if(dictionary.ContainsKey(key))
            {
                dictionary[key] += value;
                return;
            }
            dictionary.Add(key, value);
        }
    }
}
