#define USE_WWW
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Diagnostics;

public class FWebRequest
{
    public static long DefaultTimeoutMS = 10 * 1000; // 10 seconds

    public enum RequestTypes { GET, POST }
    public enum Statuses { Unsent, Waiting, Success, Canceled, TimedOut, Error }

    protected RequestTypes mRequestType = RequestTypes.GET;
    public string BaseUrl { get; set; }
    public Action<FWebRequest> OnComplete;

    protected WWW mWWW;
    protected Statuses mStatus;
    protected long mTimeoutMS = DefaultTimeoutMS;

    protected Dictionary<string, string> mParameters = new Dictionary<string, string>();

    protected Stopwatch mStopwatch = new Stopwatch();



    public FWebRequest(string baseUrl, params string[] keysAndValues)
    {
        BaseUrl = baseUrl;
        AddParameters(keysAndValues);
    }

    public RequestTypes RequestType { get { return mRequestType; } set { mRequestType = value; } }

    public long TimeoutMS { get { return mTimeoutMS; } set { mTimeoutMS = value; } }

    public long ElapsedTimeMS { get { return mStopwatch.ElapsedMilliseconds; } }

    public bool TimedOut { get { return ElapsedTimeMS > TimeoutMS; } }
		
    public Statuses Status { get { return mStatus; } }

    public bool Success { get { return Status == Statuses.Success; } }


    /// Convenience function to create a GET FWebRequest
    static public FWebRequest Get(string baseUrl, params string[] keysAndValues)
    {
        return new FWebRequest(baseUrl, keysAndValues);
    }

    /// Convenience function to create a POST FWebRequest
    static public FWebRequest Post(string baseUrl, params string[] keysAndValues)
    {
        return new FWebRequest(baseUrl, keysAndValues) { RequestType = RequestTypes.POST };
    }



    public void AddParameter(string key, string val)
    {
        mParameters[key] = val;
    }

    public void AddParameters(params string[] keysAndValues)
    {
        if (keysAndValues == null) { return; }
        if (keysAndValues.Length % 2 != 0) { throw new ArgumentException("Must pass key/value pairs"); }

        for (int i = 0; i < keysAndValues.Length - 1; i += 2) 
        {
            mParameters[keysAndValues[i]] = keysAndValues[i + 1];
        }
    }

    public void Send(Action<FWebRequest> onComplete)
    {
        OnComplete = onComplete;
        Send();
    }

    public void Send()
    {
        if (Status != Statuses.Unsent) { return; }

        mStatus = Statuses.Waiting;

        switch (RequestType)
        {
            default:
            case RequestTypes.GET:
            {
                string fullUrl = BaseUrl;
                if (mParameters.Count > 0)
                {
                    fullUrl += "?";
                    mParameters.ForEach( (kvp, index, isLast) => {
                            fullUrl += WWW.EscapeURL(kvp.Key) + "=" + WWW.EscapeURL(kvp.Value);
                            if (isLast == false) { fullUrl += "&"; }
                        } );
                }
                mWWW = new WWW(fullUrl);
            }
            break;

            #if USE_WWW
            case RequestTypes.POST:
            {
                WWWForm form = new WWWForm();
                foreach (var kvp in mParameters) { form.AddField(kvp.Key, kvp.Value); }
                mWWW = new WWW(BaseUrl, form);
            }
            break;
            #endif
        }

        mStopwatch.Start();

        FWebRequestRunner.AddRequest(this);
    }

    public bool Update()
    {
        if (Status == Statuses.Waiting)
        {
            if (!string.IsNullOrEmpty(mWWW.error)) { mStatus = Statuses.Error; }
            else if (mWWW.isDone) { mStatus = Statuses.Success; }
            else if (TimedOut) { mStatus = Statuses.TimedOut; }
        }

        if (Status != Statuses.Waiting)
        {
            if (OnComplete != null) { OnComplete(this); }
            return false;
        }
        return true;
    }

    /// Cancel the request
    public void Cancel()
    {
        if (Status != Statuses.Waiting) { return; }

        mStatus = Statuses.Canceled;
    }

    /// Response string
    public string ResponseString
    {
        get
        { 
            if (mWWW == null) { return null; }
            if (Status != Statuses.Success && Status != Statuses.Error) { return null; }
            return mWWW.text;
        }
    }

    public string ErrorString
    {
        get
        { 
            if (Status == Statuses.TimedOut) { return "Request timed out."; }
            if (mWWW == null) { return "Null request state"; }
            return mWWW.error;
        }
    }
}
