using System.IO;

/// <summary>
/// Starts file downloads for the asset bundle manager: the URL of a bundle entry is downloaded to that entry's local file.
/// </summary>
public static class FDownloadQueue
{
    public static FDownloadRequest Download(string url)
    {
        string destFilename = null;
        foreach (FAssetBundleEntry entry in FAssetBundleManager.mBundleEntries.Values)
        {
            if (entry.Url == url)
            {
                destFilename = entry.LocalFilename;
                break;
            }
        }

        if (destFilename != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(destFilename));
        }

        FDownloadRequest request = new FDownloadRequest(url, destFilename);
        request.Start();
        return request;
    }
}
