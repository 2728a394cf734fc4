/*
 * Writes text lines to a file, passing each line through an ordered chain of handlers that may
 * rewrite it before it is written and flushed. All instances share one static lock, so writes,
 * Close and handler-list changes from any thread or any logger are serialized.
 */
using System.IO;
using System.Collections.Generic;

public class FLogFile
{
    protected StreamWriter              mStream;
    protected List<UpdateLog>           mUpdateLogHandlers  = new List<UpdateLog>();
    protected static object             mLock               = new object();     // Used for thread-safety

	public delegate void UpdateLog(ref string text);

    public FLogFile(string filename)
    {
        string directory = Path.GetDirectoryName(filename);
        if (!string.IsNullOrEmpty(directory))
        {
            Directory.CreateDirectory(directory);
        }
        // FileMode.Create truncates an existing file of the same name, and FileShare.Read lets
        // other processes read the log while it is open.
        FileStream stream = new FileStream(filename, FileMode.Create, FileAccess.ReadWrite, FileShare.Read);
        mStream = new StreamWriter(stream);
    }

    /// <summary>Gets the filename of the output.  Can be null if this is a remote logger or something.</summary>
    public string Filename
    {
        get {
            if (mStream == null)
            {
                return null;
            }
            FileStream fs = mStream.BaseStream as FileStream;
            if (fs == null)
            {
                return null;
            }
            return fs.Name;
        }
    }

    public void Output(string text)
    {
        lock (mLock)
        {
            if (mStream != null)
            {
                // Handlers run in list order, and each sees the text as changed by the ones before
                // it.
                UpdateLogMessage(ref text);

                mStream.WriteLine(text);
                mStream.Flush();
            }
        }
    }

    public void Close()
    {
        lock (mLock)
        {
            mStream.Close();
            // Once mStream is null, Output becomes a no-op.
            mStream = null;
        }
    }

    public void AddUpdateLogHandler(UpdateLog handler, bool endOfList)
    {
        lock (mLock)
        {
            if (endOfList)
            {
                mUpdateLogHandlers.Add(handler);
            }
            else
            {
                // Inserting at index 0 makes this handler run before all existing ones.
                mUpdateLogHandlers.Insert(0, handler);
            }
        }
    }

    public void RemoveUpdateLogHandler(UpdateLog handler)
    {
        lock (mLock)
        {
            mUpdateLogHandlers.Remove(handler);
        }
    }

    protected void UpdateLogMessage(ref string text)
    {
        foreach (var process in mUpdateLogHandlers)
        {
            process(ref text);
        }
    }
}
