using System;
using UnityEngine;


public static class FLocalNotifications
{
	public const int cReservedID1 = 1;
	public const int cReservedID2 = 2;
	public const int cReservedID3 = 3;
	public const int cReservedID4 = 4;
	static FLocalNotifications()
	{
	}
	
	public class FLocalNotifInfo
	{
		public FLocalNotifInfo(int dbid, float secondsFromNow, string title, string message)
		{
			DBID = dbid;
			SecondsFromNow = secondsFromNow;
			Title = title;
			Message = message;
		}

		public int DBID { get; set; }
		public float SecondsFromNow { get; set; }
		public string Title { get; set; }
		public string Message { get; set; }

	}
	
	private static void Schedule(FLocalNotifInfo info, int badgeNumber)
	{
		FCoreUtil.Log("FLocalNotifications.Schedule() - called.");

		// Android
		FNotification.Create(info.Message, info.SecondsFromNow, info.DBID);

		DateTime currentTime = DateTime.UtcNow;
		DateTime scheduleTime = currentTime.AddSeconds(info.SecondsFromNow);
		
	}
	
	public static void LogAppDidBecomeActive()
	{
		int idPressed = -1;
		#if UNITY_ANDROID && !UNITY_EDITOR
		try
		{
			AndroidJavaClass unityPlayerClass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject unityActivity = unityPlayerClass.GetStatic<AndroidJavaObject> ("currentActivity");
			idPressed = unityActivity.Call<int> ("GetPressedLocalNotifDBID");
			unityActivity.Call ("ResetPressedLocalNotifDBID");
		}
		catch
		{
			idPressed = -1;
		}
		#endif

		bool enabledNotifications = AreNotificationsEnabled();
	}
	
	public static bool AreNotificationsEnabled()
	{
		bool areEnabled = false;
		#if UNITY_ANDROID && !UNITY_EDITOR
		try
		{
			AndroidJavaClass unityPlayerClass = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
			AndroidJavaObject unityActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity"); 
			areEnabled = unityActivity.Call<bool>("AreNotificationsEnabled");
		}
		catch
		{
			areEnabled = false;
		}
		#endif

		return areEnabled;
	}
	
	public static void CancelAll()
	{		
		FNotification.ClearAll();
		
		LogCancelLocalNotifAnalytics ();
	}

	private static void LogCancelLocalNotifAnalytics()
	{
	}
	
	public static void RegisterForNotifications()
	{
	}
	
	public static void ScheduleLocalNotifications()
	{		
	}

}
