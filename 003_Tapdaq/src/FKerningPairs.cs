/*
 * Maps a packed pair of character codes to a kerning amount, and returns 0 for any pair not
 * stored. Write saves the whole table as an Int32 count followed by one Int32 key and one Int32
 * value per pair; Read loads that layout back.
 */
using System;
using System.IO;
using System.Collections.Generic;

public class FKerningPairs
{
    private Dictionary<int,int> Pairs = new Dictionary<int,int>();

    public FKerningPairs()
    {
    }

    public int GetPair(int key)
    {
        int val;
        if (Pairs.TryGetValue(key, out val))
            return val;
        else
            return 0;
    }

    public void AddPair(int first, int second, int amount)
    {
        if (first >= 0 && second >= 0)
        {
            // First takes the high 16 bits and second the low 16, so 65 and 86 give 4259926.
            // GetPair must be given a key built the same way.
            int key = ((first << 16) | second);
            Pairs[key] = amount;
        }
    }

    public void Write(Stream stream)
    {
        BinaryWriter bw = new BinaryWriter(stream);
        bw.Write(Pairs.Count);

        var enumerator = Pairs.GetEnumerator();
        while (enumerator.MoveNext())
        {
            bw.Write(enumerator.Current.Key);
            bw.Write(enumerator.Current.Value);
        }
    }

    public void Read(Stream stream)
    {
        // Read replaces the table rather than merging, so pairs added before the call are lost.
        Pairs = new Dictionary<int,int>();

        BinaryReader br = new BinaryReader(stream);
        int count = br.ReadInt32();
        for (int i = 0; i < count; ++i)
        {
            int key   = br.ReadInt32();
            int value = br.ReadInt32();
            Pairs[key] = value;
        }
    }
}
