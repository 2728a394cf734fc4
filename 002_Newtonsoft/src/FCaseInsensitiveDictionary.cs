using System;
using System.Collections.Generic;

/// <summary>A case-insensitive dictionary.</summary>
public class FCaseInsensitiveDictionary<TValue> : Dictionary<string, TValue>
{
    /// <summary>Initializes an instance of a <see cref="FCaseInsensitiveDictionary{TValue}"/>.</summary>
    public FCaseInsensitiveDictionary() : base(StringComparer.OrdinalIgnoreCase)
    {
    }
}
