/// <summary>
/// Compression of a savegame body, stored as int. LZMA is 0: the config default and the mode of old
/// files. Lzma is the same mode under the writer's spelling.
/// </summary>
public enum FSavegameCompressionMode
{
    LZMA = 0,
    LZ4 = 1,

    Lzma = LZMA,
}
