/**
 *	FNotification Class --------
 * A lightweight class to send notifications to the Notification Manager on Android.
 *
 */

using UnityEngine;

public class FNotification
{
    public static void Create(string message, float secondsFromNow, int badgeNumber)
    {
#if UNITY_ANDROID
        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");			
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("notificationCreate", message, secondsFromNow, badgeNumber);
#endif
    }

    public static void ClearAll()
    {
#if UNITY_ANDROID
		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");			
		AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
		jo.Call("notificationClearAll");
#endif
    }

    public static void SetBadgeNumber(int badgeNumber)
    {
    }
}
