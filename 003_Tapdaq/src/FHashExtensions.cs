/*
 * Extension forms of FCoreUtil's SHA-1 helpers: the 40-character lowercase hex digest of a byte
 * array (the save file signature) and the 20-byte digest of a stream read from its current
 * position to the end (data text assets).
 */
using System.IO;

public static class FHashExtensions
{
    public static string SHA1HashToString(this byte[] bytes)
    {
        return FCoreUtil.SHA1HashToString(bytes);
    }

    public static byte[] SHA1Hash(this Stream stream)
    {
        return FCoreUtil.SHA1Hash(stream);
    }
}
