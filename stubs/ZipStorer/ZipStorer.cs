// Stands in for the single-file ZipStorer library: real zip files written with System.IO.Compression.ZipArchive.
using System;
using System.IO;
using System.IO.Compression;

public class ZipStorer : IDisposable
{
    public enum Compression
    {
        Store
    }

    private ZipArchive mArchive;

    private ZipStorer(ZipArchive archive)
    {
        mArchive = archive;
    }

    /// <summary>Creates (or overwrites) a zip file to add entries to.</summary>
    public static ZipStorer Create(string filename, string comment)
    {
        var archive = new ZipArchive(new FileStream(filename, FileMode.Create, FileAccess.ReadWrite), ZipArchiveMode.Create, false);
        if (!string.IsNullOrEmpty(comment))
        {
            archive.Comment = comment;
        }
        return new ZipStorer(archive);
    }

    public void AddFile(Compression method, string pathname, string filenameInZip, string comment)
    {
        using (var source = new FileStream(pathname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
        {
            AddStream(method, filenameInZip, source, File.GetLastWriteTime(pathname), comment);
        }
    }

    /// <summary>Adds the source stream from its current position to its end; the stream is left open.</summary>
    public void AddStream(Compression method, string filenameInZip, Stream source, DateTime modTime, string comment)
    {
        ZipArchiveEntry entry = mArchive.CreateEntry(filenameInZip, CompressionLevel.NoCompression);
        entry.LastWriteTime = modTime;
        if (!string.IsNullOrEmpty(comment))
        {
            entry.Comment = comment;
        }
        using (Stream target = entry.Open())
        {
            source.CopyTo(target);
        }
    }

    /// <summary>Writes the central directory and closes the file.</summary>
    public void Dispose()
    {
        if (mArchive != null)
        {
            mArchive.Dispose();
            mArchive = null;
        }
    }
}
