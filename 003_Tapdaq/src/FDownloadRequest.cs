/*
 * Describes one download of a URL to a local file and exposes its state to callers that poll it.
 * Start registers it with FDownloadRequestManager, which hands back an InstanceID and later calls
 * SetSuccess or SetError. Update and IsDone then report the outcome. InstanceID is -1 before
 * Start, after a failed start and after Abort.
 */
using TorneVik;
using UnityEngine;

public class FDownloadRequest
{
    public string Url { get; protected set; }
    public string DestFilename { get; protected set; }
    public bool IsError { get; protected set; }
    public string ErrorMessage { get; protected set; }

    public bool IsSuccess { get; protected set; }
    public bool WasAborted { get; protected set; }

    public bool IsDone
    {
        get { return IsError || IsSuccess; }
    }

    public int InstanceID { get; protected set; }

    protected int mLastDownloadedBytes;
    protected int mResponseCode = -1;
    public int ResponseCode
    {
        get { return mResponseCode; }
    }

    public string RequestURL
    {
        get { return Url; }
    }

    /// <summary>
    /// Setting this property narrows the long to an int.
    /// </summary>
    public long RequestResponseCode
    {
        get { return mResponseCode; }
        set { mResponseCode = (int)value; }
    }

    public DownloadStatus Update()
    {
        if (IsError)
        {
            return DownloadStatus.Error;
        }
        return IsSuccess ? DownloadStatus.Success : DownloadStatus.Pending;
    }

    public FDownloadRequest(string url, string destFilename)
    {
        Url = url;
        DestFilename = destFilename;
        InstanceID = -1;
    }

    /// <summary>
    /// Uses only its arguments to start a new request, and leaves the instance it is called on
    /// unchanged.
    /// </summary>
    public FDownloadRequest Download(string url, string destFilename)
    {
        FDownloadRequest r = new FDownloadRequest(url, destFilename);
        r.Start();

        return r;
    }

    public int DownloadedBytes
    {
        get
        {
            // The manager returns -1 once its entry is gone after completion, so the last value
            // seen is kept and returned. For example, a request read at 4096 bytes just before
            // finishing keeps reporting 4096.
            if (InstanceID >= 0)
            {
                int cur = FDownloadRequestManager.GetDownloadedBytes(this);
                if(cur >= 0)
                {
                    mLastDownloadedBytes = cur;
                    return cur;
                }
            }

            //Errors and Successes
            return mLastDownloadedBytes;
        }
    }

    public void Start()
    {
        InstanceID = FDownloadRequestManager.StartRequest(this);
        // A -1 from the manager marks the request as failed. ErrorMessage is set only when
        // starting threw.
        if(InstanceID < 0)
        {
            IsError = true;
        }
    }

    public void Abort()
    {
        // The manager's abort reports a "Request aborted" error back through SetError, so an
        // aborted request also reads IsError.
        FDownloadRequestManager.AbortRequest(this);
        InstanceID = -1;
        WasAborted = true;
    }

    public void SetError(string msg)
    {
        IsError = true;
        ErrorMessage = msg;
    }

    public void SetSuccess()
    {
        IsSuccess = true;
    }

}
