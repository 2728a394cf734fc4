using System;
using System.Collections;
using System.IO;

/// <summary>
/// Trims the asset bundle cache on disk: the newest files are kept while they fit in SBundleMaxCacheSize, the older
/// ones are deleted. The S* counters describe the last run (they are logged with asset bundle download errors).
/// </summary>
public static class FTemporaryDiskCacheCleaner
{
    public static long SBundleMaxCacheSize = 512L * 1024 * 1024;

    public static long SCached = 0;
    public static bool SBegin = false;
    public static int SProcessedFiles = 0;
    public static int SFilesDeleted = 0;
    public static bool SDone = false;
    public static long SReleasedSpace = 0;

    private const int cFilesPerFrame = 16;

    public static IEnumerator ProcessFiles()
    {
        SBegin = true;
        SDone = false;
        SCached = 0;
        SProcessedFiles = 0;
        SFilesDeleted = 0;
        SReleasedSpace = 0;

        string cacheDirectory = FUtil.PersistentDataPath + "/AssetBundleCache/";
        FileInfo[] files = new FileInfo[0];
        if (Directory.Exists(cacheDirectory))
        {
            files = new DirectoryInfo(cacheDirectory).GetFiles("*", SearchOption.AllDirectories);
        }

        // Newest first, so the oldest are the ones beyond the limit.
        Array.Sort(files, (a, b) => b.LastWriteTimeUtc.CompareTo(a.LastWriteTimeUtc));

        long kept = 0;
        foreach (FileInfo file in files)
        {
            long size = file.Length;
            SCached += size;
            SProcessedFiles++;

            if (kept + size <= SBundleMaxCacheSize)
            {
                kept += size;
            }
            else
            {
                try
                {
                    file.Delete();
                    SFilesDeleted++;
                    SReleasedSpace += size;
                }
                catch (Exception)
                {
                    kept += size;
                }
            }

            if (SProcessedFiles % cFilesPerFrame == 0)
            {
                yield return null;
            }
        }

        SDone = true;
    }
}
