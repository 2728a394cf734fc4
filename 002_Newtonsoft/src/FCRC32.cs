/*
 * Standard CRC-32 (IEEE 802.3, reflected polynomial 0xEDB88320, initial value and final XOR
 * 0xFFFFFFFF) over the UTF-8 bytes of a string, used for the chunk and tag checksums in the
 * binary save format. CalculateDigest("123456789") is 0xCBF43926.
 */
using System.Text;

public static class FCRC32
{
    private const uint cPolynomial = 0xEDB88320u;
    private static readonly uint[] mTable = BuildTable();

    private static uint[] BuildTable()
    {
        uint[] table = new uint[256];
        for (uint i = 0; i < 256; i++)
        {
            uint crc = i;
            for (int bit = 0; bit < 8; bit++)
            {
                crc = (crc & 1) != 0 ? (crc >> 1) ^ cPolynomial : crc >> 1;
            }
            table[i] = crc;
        }
        return table;
    }

    public static uint CalculateDigest(string str)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(str);
        uint crc = 0xFFFFFFFFu;
        for (int i = 0; i < bytes.Length; i++)
        {
            crc = mTable[(crc ^ bytes[i]) & 0xFF] ^ (crc >> 8);
        }
        return crc ^ 0xFFFFFFFFu;
    }
}
