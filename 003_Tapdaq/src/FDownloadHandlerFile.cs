/*
 * Streams the body of a UnityWebRequest straight into a file, counting received bytes and
 * reporting progress against the announced content length. It must be built through Create,
 * because Create fills the per-thread receive buffer that the constructor passes to the base
 * class. The file stream is closed when the content completes or when Dispose is called.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;

public class FDownloadHandlerFile : DownloadHandlerScript
{
    protected string mFilename;
    protected int mDownloadedBytes;
    protected FileStream mFileStream;
    protected int mContentLength;

    /// <summary>
    /// ThreadStatic gives each thread its own 8 KB buffer, allocated on the first Create call on
    /// that thread.
    /// </summary>
    [ThreadStatic]
    protected static byte[] mReceiveBuffer;

    protected FDownloadHandlerFile(string filename) : base(mReceiveBuffer)
    {
        mFilename = filename;

        try
        {
            // File.OpenWrite keeps existing contents, so SetLength(0) truncates an older file
            // before new data is written. If opening fails, the handler is disposed and the
            // exception passes to the caller.
            mFileStream = File.OpenWrite(filename);
            mFileStream.SetLength(0);
        }
        catch(Exception)
        {
            Dispose();
            throw;
        }
    }

    public int DownloadedBytes
    {
        get { return mDownloadedBytes; }
    }

    public static FDownloadHandlerFile Create(string filename)
    {
        if(mReceiveBuffer == null)
        {
            mReceiveBuffer = new byte[1024 * 8];
        }

        return new FDownloadHandlerFile(filename);
    }

    protected override bool ReceiveData(byte[] data, int dataLength)
    {
        if(mFileStream == null)
        {
            // Returning false makes UnityWebRequest abort the transfer. That happens once the
            // stream has been closed or when a write throws.
            return false;
        }

        // The count grows before the write, so bytes from a failed write are still included.
        mDownloadedBytes += dataLength;

        try
        {
            mFileStream.Write(data, 0, dataLength);
        }
        catch(Exception)
        {
            return false;
        }

        return true;
    }

    protected override void CompleteContent()
    {
        base.CompleteContent();
        if(mFileStream != null)
        {
            mFileStream.Close();
            mFileStream = null;
        }
    }

    public void Dispose()
    {
        base.Dispose();
        if(mFileStream != null)
        {
            mFileStream.Dispose();
            mFileStream = null;
        }
    }

    protected override void ReceiveContentLength(int contentLength)
    {
        base.ReceiveContentLength(contentLength);
        mContentLength = contentLength;
    }

    protected override float GetProgress()
    {
        // A length of 0 or less means none was announced, so progress stays 0. Otherwise, for
        // example, 2048 bytes of 8192 gives 0.25.
        if(mContentLength <= 0)
        {
            return 0.0f;
        }

        float progress = (float)mDownloadedBytes / mContentLength;
        return progress;
    }
}
