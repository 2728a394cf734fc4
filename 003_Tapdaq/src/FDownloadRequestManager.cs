/*
 * Runs file downloads for FDownloadRequest objects on top of UnityWebRequest and reports each
 * result back to its request. StartRequest builds an FDownloadHandlerFile and a GET request and
 * gives it the next instance ID. It then starts a coroutine on the singleton that polls the
 * request every frame until it fails or finishes, and afterwards disposes the handler and request.
 * Two static maps share the IDs: pending requests, removed when a result is reported, and web
 * request entries, removed when cleanup runs. Init must be called first, because starting
 * coroutines and reporting results both go through Instance.
 */
using System.Collections;
using System.Collections.Generic;
using TorneVik;
using UnityEngine;
using UnityEngine.Networking;

public class FDownloadRequestManager : MonoBehaviour
{
    protected static Dictionary<int, FDownloadRequest> mPendingDownloadRequests = new Dictionary<int, FDownloadRequest>();

    public static FDownloadRequestManager Instance { get; protected set; }

    /// <summary>
    /// Starts at -1 so the first ID handed out is 0, and each GetNextInstanceID call adds one.
    /// </summary>
    protected static int mNextInstanceID = -1;

    public static void Init()
    {
        if (Application.isPlaying)
        {
            GameObject go = new GameObject("zDownloadRequestManager");
            DontDestroyOnLoad(go);
            Instance = go.AddComponent<FDownloadRequestManager>();
        }
    }

    public static int StartRequest(FDownloadRequest request)
    {
        if(request == null)
        {
            return -1;
        }

        // A request that already holds an ID is not started again.
        if(request.InstanceID >= 0)
        {
            return -1;
        }

        int instanceID;
        try
        {
            instanceID = BXP_StartDownloadRequest(request.Url, request.DestFilename);
        }
        catch(System.Exception e)
        {
            request.SetError(e.Message);
            return -1;
        }

        if(mPendingDownloadRequests.ContainsKey(instanceID))
        {
            return -1;
        }

        // Registering the request under its ID lets the coroutine and the JSON callbacks find it
        // later.
        mPendingDownloadRequests[instanceID] = request;
        return instanceID;
    }

    public static void AbortRequest(FDownloadRequest request)
    {
        if(request == null)
        {
            return;
        }

        if(!mPendingDownloadRequests.ContainsKey(request.InstanceID))
        {
            return;
        }

        BXP_DownloadRequestAbort(request.InstanceID);
        mPendingDownloadRequests.Remove(request.InstanceID);
    }

    public static int GetDownloadedBytes(FDownloadRequest request)
    {
        if(request == null)
        {
            return -1;
        }

        if(request.InstanceID < 0)
        {
            return -1;
        }

        return BXP_DownloadRequestGetDownloadedBytes(request.InstanceID);
    }

    public void DownloadRequestSuccess(string paramData)
    {
        Dictionary<string, object> dict = BXPUtil.JsonExtensions.dictionaryFromJson(paramData);
        if(dict == null)
        {
            return;
        }

        // The unboxing cast needs the parsed InstanceID to be a boxed long, and any other numeric
        // type makes it throw.
        int instanceID = (int)(long)dict.Get("InstanceID");
        DownloadRequestSuccess(instanceID);
    }

    public void DownloadRequestSuccess(int instanceID)
    {
        FDownloadRequest request = mPendingDownloadRequests.Get(instanceID);
        if(request == null)
        {
            return;
        }

        request.SetSuccess();
        mPendingDownloadRequests.Remove(request.InstanceID);
    }

    public void DownloadRequestError(string paramData)
    {
        Dictionary<string, object> dict = BXPUtil.JsonExtensions.dictionaryFromJson(paramData);
        if (dict == null)
        {
            return;
        }

        int instanceID = (int)(long)dict.Get("InstanceID");
        string errorMsg = dict.Get("Error") as string;
        DownloadRequestError(instanceID, errorMsg);
    }

    public void DownloadRequestError(int instanceID, string errorMsg)
    {
        FDownloadRequest request = mPendingDownloadRequests.Get(instanceID);
        if(request == null)
        {
            return;
        }

        request.SetError(errorMsg);
        mPendingDownloadRequests.Remove(instanceID);
    }

    public static int GetNextInstanceID()
    {
        mNextInstanceID++;
        return mNextInstanceID;
    }

    protected class FUnityDownloadEntry
    {
        public UnityWebRequest WebRequest;
        public int InstanceID = -1;
        public Coroutine MonitoringCoroutine;
    }

    protected static Dictionary<int, FUnityDownloadEntry> mUnityDownloadEntries = new Dictionary<int, FUnityDownloadEntry>();

    protected static IEnumerator UnityDownloadCoroutine(FUnityDownloadEntry entry)
    {
        // Waiting one frame lets StartRequest record the request in mPendingDownloadRequests
        // before the first poll looks it up.
        yield return null;

        entry.WebRequest.SendWebRequest();

        while (true)
        {
            FDownloadRequest request = mPendingDownloadRequests.Get(entry.InstanceID);
            // The response code is copied to the request on every poll, so it is current when the
            // loop ends.
            if (request != null) request.RequestResponseCode = entry.WebRequest.responseCode;
            // The error check comes before isDone, so a request that ends with an error is
            // reported as an error, not a success.
            if(!string.IsNullOrEmpty(entry.WebRequest.error) || entry.WebRequest.isNetworkError)
            {
                Instance.DownloadRequestError(entry.InstanceID, entry.WebRequest.error);
                break;
            }

            if (entry.WebRequest.isDone)
            {
                Instance.DownloadRequestSuccess(entry.InstanceID);
                break;
            }

            yield return null;
        }

        // The handler is disposed here because disposeDownloadHandlerOnDispose is false, so
        // disposing the web request alone would not dispose the handler and its file stream.
        FDownloadHandlerFile downloader = entry.WebRequest.downloadHandler as FDownloadHandlerFile;

        if(downloader != null)
        {
            downloader.Dispose();
        }

        entry.WebRequest.Dispose();
        mUnityDownloadEntries.Remove(entry.InstanceID);
    }

    protected static int BXP_StartDownloadRequest(string url, string destFile)
    {
        FDownloadHandlerFile dh = FDownloadHandlerFile.Create(destFile);
        var entry = new FUnityDownloadEntry();
        entry.WebRequest = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET, dh, null);
        // With this off, the handler has to be disposed explicitly after the download, either in
        // the coroutine or in BXP_DownloadRequestAbort.
        entry.WebRequest.disposeDownloadHandlerOnDispose = false;
        entry.InstanceID = GetNextInstanceID();
        // StartCoroutine runs the coroutine only up to its first yield at once, and the entry is
        // added to mUnityDownloadEntries right after.
        entry.MonitoringCoroutine = Instance.StartCoroutine(UnityDownloadCoroutine(entry));

        mUnityDownloadEntries.Add(entry.InstanceID, entry);
        return entry.InstanceID;
    }

    protected static int BXP_DownloadRequestGetDownloadedBytes(int instanceID)
    {
        // Returns -1 when no entry exists, which is the case after cleanup, and 0 if the handler
        // is of some other type.
        FUnityDownloadEntry entry = mUnityDownloadEntries.Get(instanceID);
        if(entry == null)
        {
            return -1;
        }

        FDownloadHandlerFile dh = entry.WebRequest.downloadHandler as FDownloadHandlerFile;
        if(dh == null)
        {
            return 0;
        }

        return dh.DownloadedBytes;
    }

    protected static void BXP_DownloadRequestAbort(int instanceID)
    {
        FUnityDownloadEntry entry = mUnityDownloadEntries.Get(instanceID);
        if(entry == null)
        {
            return;
        }

        // Reporting the error removes the pending request, so the later Remove in AbortRequest
        // finds nothing. The coroutine is stopped last so it cannot poll or dispose the already
        // disposed request again.
        entry.WebRequest.Abort();
        Instance.DownloadRequestError(instanceID, "Request aborted");

        FDownloadHandlerFile dh = entry.WebRequest.downloadHandler as FDownloadHandlerFile;
        if(dh != null)
        {
            dh.Dispose();
        }

        entry.WebRequest.Dispose();
        mUnityDownloadEntries.Remove(entry.InstanceID);
        Instance.StopCoroutine(entry.MonitoringCoroutine);
    }

}
