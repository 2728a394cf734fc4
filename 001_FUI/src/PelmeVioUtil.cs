/*
 * Static helpers for scheduling work, ground height lookups, S3 uploads and localized duration
 * text. Coroutines run on FPluginRelay.Instance, so static code can start them without a
 * MonoBehaviour of its own. The delay, end-of-frame, next-frame, web-request and async-operation
 * helpers each wrap a callback in such a coroutine. UploadToS3 signs a PUT with AWS Signature
 * Version 4 and reports the result through the async-operation helper.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using System;
using System.Globalization;
using System.Security.Cryptography;

public class PelmeVioUtil
{
	public const int cSecondsPerMinute=60;
	public const int cSecondsPerHour=3600;
	public const int cSecondsPerDay=86400;
	
	//-------------------------------------------------------------------
	public static Coroutine StartCoroutine(IEnumerator routine)
	{
		return(FPluginRelay.Instance.StartCoroutine(routine));
	}

	//-------------------------------------------------------------------
	public static void StopCoroutine(Coroutine routine)
	{
		FPluginRelay.Instance.StopCoroutine(routine);
	}

	//-------------------------------------------------------------------
	public static void DelayExecute(float delaySeconds,Action function)
	{
		// Delays under FMath.Epsilon, including zero or negative ones, run the callback
		// immediately during this call instead of waiting.
		if(delaySeconds<FMath.Epsilon)
		{
			function();
			return;
		}
		StartCoroutine(DoDelayExecute(delaySeconds,function));
	}

	//-------------------------------------------------------------------
	public static IEnumerator DoDelayExecute(float delaySeconds,Action function)
	{
		yield return new WaitForSeconds(delaySeconds);
		function();
	}

	//-------------------------------------------------------------------
	public static void ExecuteAtEndOfFrame(Action function)
	{
		StartCoroutine(DoExecuteAtEndOfFrame(function));
	}

	//-------------------------------------------------------------------
	public static IEnumerator DoExecuteAtEndOfFrame(Action function)
	{
		yield return new WaitForEndOfFrame();
		function();
	}

	//-------------------------------------------------------------------
	public static void ExecuteNextFrame(Action function)
	{
		StartCoroutine(DoExecuteNextFrame(function));
	}

	//-------------------------------------------------------------------
	public static IEnumerator DoExecuteNextFrame(Action function)
	{
		//wait for one frame
		yield return null;
		function();
	}

	//-------------------------------------------------------------------
	public static float GetLayerHeight(Vector3 p,int layerMask,float defaultHeight=0.0f)
	{
		// The ray starts 1000 units above p and casts down with no length limit, so surfaces up to
		// that height above p are found. A miss returns defaultHeight.
		Vector3 p1=p+1000.0f*Vector3.up;

		RaycastHit hit;
    	bool success=FUtil.RaycastWithoutTriggers(p1,Vector3.down,out hit,float.PositiveInfinity,layerMask);
		
		if(success)
		{
			return(hit.point.y);
		}
		
		return(defaultHeight);
	}

	//-------------------------------------------------------------------
	public static void WaitForWWW(WWW www,Action<WWW> onFinished)
	{
		StartCoroutine(DoWaitForWWW(www,onFinished));
    }

	//-------------------------------------------------------------------
	protected static IEnumerator DoWaitForWWW(WWW www,Action<WWW> onFinished)
	{
		while(!www.isDone && string.IsNullOrEmpty(www.error))
		{
            yield return null;		
		}
	
		onFinished(www);
	}
	
	//-------------------------------------------------------------------
	public static void ExecuteOnMainThread(Action action)
	{
		FUnityServices.Dispatcher.Invoke(action);
	}

	//-------------------------------------------------------------------
	public static void UploadToS3(string appKey,string secretAccessKey,string bucketName,
							      string awsRegion,string filename,byte[] fileContents,
								  Action<UnityWebRequest> onSuccess,Action<UnityWebRequest> onFailure)
	{
		DateTime utcNow=DateTime.UtcNow;
		// The sortable format gives yyyy-MM-ddTHH:mm:ss. Appending Z and removing dashes and
		// colons yields the yyyyMMddTHHmmssZ form used in x-amz-date.
		string timestamp=utcNow.ToString("s",CultureInfo.InvariantCulture)+"Z";
		timestamp=timestamp.Replace("-",string.Empty);
		timestamp=timestamp.Replace(":",string.Empty);

		// Escaping the whole filename also encodes slashes, so they are restored to keep the
		// folder segments in the path.
		string canonicalUri="/"+Uri.EscapeDataString(filename).Replace("%2F","/");
		string payloadHash=FCoreUtil.HexString(FCoreUtil.SHA256Hash(fileContents));
		// The canonical request lists the method, path, empty query, headers sorted by name, a
		// blank line, the signed header names and the payload hash. It must match the headers
		// actually sent, or the signature check fails.
		string canonicalRequest="PUT\n"+canonicalUri+"\n";
		canonicalRequest+="\n"; //empty query string
		canonicalRequest+="host:"+bucketName+".s3.amazonaws.com\n";
		canonicalRequest+="x-amz-content-sha256:"+payloadHash+"\n";
		canonicalRequest+="x-amz-date:"+timestamp+"\n";
		canonicalRequest+="\n";
		canonicalRequest+="host;x-amz-content-sha256;x-amz-date\n";
		canonicalRequest+=payloadHash;
		
		string signDate=utcNow.ToString("yyyyMMdd",CultureInfo.InvariantCulture);
		string scope=signDate+"/"+awsRegion+"/s3/aws4_request";
		string stringToSign="AWS4-HMAC-SHA256\n"+timestamp+"\n"+scope+"\n"+FCoreUtil.HexString(FCoreUtil.SHA256Hash(canonicalRequest));
		
		// The signing key chains HMAC-SHA256 over the date, region, service and the fixed
		// aws4_request terminator, starting from the secret prefixed with AWS4.
		byte[] key=FCoreUtil.HMAC256(FCoreUtil.HMAC256(FCoreUtil.HMAC256(FCoreUtil.HMAC256("AWS4"+secretAccessKey,signDate),awsRegion),"s3"),"aws4_request");
		string signature=FCoreUtil.HexString(FCoreUtil.HMAC256(key,stringToSign));
		
		UnityWebRequest request=UnityWebRequest.Put("https://"+bucketName+".s3.amazonaws.com"+canonicalUri,fileContents);
		request.SetRequestHeader("x-amz-date",timestamp);
		request.SetRequestHeader("x-amz-content-sha256",payloadHash);
		// SignedHeaders must list the same three headers as the canonical request; the host header
		// comes from the request URL.
		request.SetRequestHeader("Authorization","AWS4-HMAC-SHA256 Credential="+appKey+"/"+scope+",SignedHeaders=host;x-amz-content-sha256;x-amz-date, Signature="+signature);

		AsyncOperation op=request.SendWebRequest();
		PerformActionAfterAsyncOpCompletes(op,
			()=>{
				//Success code is 200.
				if(request.responseCode==200)
				{
					// Only response code 200 counts as success; any other code calls onFailure.
					if(onSuccess!=null)
					{
						onSuccess(request);
					}
				}
				else
				{
					if(onFailure!=null)
					{
						onFailure(request);
					}
				}
			});
	}

	//-------------------------------------------------------------------
	public static void PerformActionAfterAsyncOpCompletes(AsyncOperation op,Action onComplete)
	{
		StartCoroutine(WaitForAsyncOpCoroutine(op,onComplete));
	}
	
	//-------------------------------------------------------------------
	public static IEnumerator WaitForAsyncOpCoroutine(AsyncOperation op,Action onComplete)
	{
		// Yielding an AsyncOperation resumes the coroutine once the operation is done.
		yield return op;
		if(onComplete!=null)
		{
			onComplete();
		}
	}

	//-------------------------------------------------------------------
	public static string LocalizedTimeIntervalToString(float timeInSeconds)
	{
		string value=string.Empty;
		
		// Each unit is floored and subtracted, largest first; for example, 90061 seconds gives 1
		// day, 1 hour, 1 minute and 1 second. Units that are zero are left out, and the singular
		// keys are used for exactly one.
		int days=FMath.FloorToInt(timeInSeconds/cSecondsPerDay);
		timeInSeconds-=days*cSecondsPerDay;
		if(days>1)
		{
			value+=FLoc.Format("TimeInterval.Days",days.ToString());
		}
		else if(days==1)
		{
			value+=FLoc.Format("TimeInterval.Day",days.ToString());
		}
		
		int hours=FMath.FloorToInt(timeInSeconds/cSecondsPerHour);
		timeInSeconds-=hours*cSecondsPerHour;
		if(hours>1)
		{
			value+=FLoc.Format("TimeInterval.Hours",hours.ToString());
		}
		else if(hours>0)
		{
			value+=FLoc.Format("TimeInterval.Hour",hours.ToString());
		}
		
		int minutes=FMath.FloorToInt(timeInSeconds/cSecondsPerMinute);
		timeInSeconds-=minutes*cSecondsPerMinute;
		if(minutes>1)
		{
			value+=FLoc.Format("TimeInterval.Minutes",minutes.ToString());		
		}
		else if(minutes==1)
		{
			value+=FLoc.Format("TimeInterval.Minute",minutes.ToString());		
		}
		
		// The remainder is rounded, not floored, so 0.4 seconds drops out and 1.6 shows as 2.
		int seconds=FMath.RoundToInt(timeInSeconds);
		if(seconds>1)
		{
			value+=FLoc.Format("TimeInterval.Seconds",seconds.ToString());
		}
		else if(seconds==1)
		{
			value+=FLoc.Format("TimeInterval.Second",seconds.ToString());
		}
		// Trailing spaces are trimmed from the joined text; a total under half a second returns an
		// empty string.
		value=value.TrimEnd(' ');
			
		return(value);
	}
	
	//-------------------------------------------------------------------
	public static string LocalizedTimeIntervalToShortString(float timeInSeconds,int numIntervals,bool showSubSecondInterval=false,int dayLength=1,
															int hourLength=1,int minuteLength=1,int secondLength=1,int subSecondLength=1)
	{
		string value=string.Empty;
		int intervalCounter=0;
		// numIntervals caps how many units are written, largest first. For 3725 seconds with
		// numIntervals 2, the result is 1 hour and 2 minutes, and the 5 seconds are dropped.
		bool smallerThanOneSecond=timeInSeconds<1.0f;
		
		int days=FMath.FloorToInt(timeInSeconds/cSecondsPerDay);
		// Clamping keeps negative input from producing negative counts.
		days=Math.Max(days,0);
		timeInSeconds-=days*cSecondsPerDay;
		if(days>=1)
		{
			// The D format pads with zeros to the given width, so 5 days with dayLength 2 prints
			// 05.
			value+=FLoc.Format("TimeInterval.d",days.ToString("D"+dayLength))+" ";
			++intervalCounter;
		}
		if(intervalCounter<numIntervals)
		{
			int hours=FMath.FloorToInt(timeInSeconds/cSecondsPerHour);
			hours=Math.Max(hours,0);
			timeInSeconds-=hours*cSecondsPerHour;
			if(hours>=1)
			{
				value+=FLoc.Format("TimeInterval.h",hours.ToString("D"+hourLength));
				++intervalCounter;
			}
			if(intervalCounter<numIntervals)
			{
				int minutes=FMath.FloorToInt(timeInSeconds/cSecondsPerMinute);
				minutes=Math.Max(minutes,0);
				timeInSeconds-=minutes*cSecondsPerMinute;
				if(minutes>=1)
				{
					if(hours>=1)
					{
						value+=" ";
					}
					value+=FLoc.Format("TimeInterval.m",minutes.ToString("D"+minuteLength));
					++intervalCounter;
				}
				if(intervalCounter<numIntervals)
				{
					// Seconds round up, so 0.2 left over shows as 1. Under one second with
					// sub-seconds enabled, seconds are forced to 0 so that the tenths branch is
					// reached.
					int seconds=(smallerThanOneSecond && showSubSecondInterval)?0:(int)Math.Ceiling(timeInSeconds);
					seconds=Math.Max(seconds,0);
					if(seconds>=1)
					{
						if(minutes>=1 || hours>=1)
						{
							value+=" ";
						}
						value+=FLoc.Format("TimeInterval.s",seconds.ToString("D"+secondLength));
						++intervalCounter;
					}
					else if(smallerThanOneSecond && showSubSecondInterval && timeInSeconds>float.Epsilon)
					{
						// Tenths also round up: 0.34 seconds gives 4, written after a leading dot.
						// The value is replaced rather than appended, which only happens when the
						// total is under one second, so no larger unit was written.
						int decicseconds=(int)Math.Ceiling(timeInSeconds*10);
						value="."+FLoc.Format("TimeInterval.s",decicseconds.ToString("D"+subSecondLength));
					}
					else if(smallerThanOneSecond && timeInSeconds>float.Epsilon && minutes==0)
					{
						value+=FLoc.Format("TimeInterval.s",seconds.ToString("D"+secondLength));
						++intervalCounter;
					}
				}
			}
		}
		value=value.TrimEnd(' ');
			
		return(value);
	}
}
