/*
 * Asks the current Android activity, through raw JNI, to open a file for editing. It calls the
 * activity's EditUserConfig(String, String) method with the file name and an optional save-method
 * name. It then deletes each JNI local reference it created and disposes the Java wrappers.
 */
using UnityEngine;

/// <summary>
/// FDebugFileEditor provides a mechanism for editing text files on disk at debug-time through the Android activity.
/// </summary>
public class FDebugFileEditor
{
    public static void Show(string filename, string saveMethod = null, string cancelMethod = null)
    {
        var objClazz = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        var activity = objClazz.GetStatic<AndroidJavaObject>("currentActivity");
        var methodId = AndroidJNIHelper.GetMethodID(activity.GetRawClass(), "EditUserConfig", "(Ljava/lang/String;Ljava/lang/String;)Ljava/lang/Boolean;");
        jvalue[] jniArgs = new jvalue[2];
        jniArgs[0].l = AndroidJNI.NewStringUTF(filename);
        jniArgs[1].l = AndroidJNI.NewStringUTF(saveMethod);
        var result = AndroidJNI.CallObjectMethod(activity.GetRawObject(), methodId, jniArgs);
        // The returned Boolean object is never read; only its local reference is freed.
        if (result != System.IntPtr.Zero)
            AndroidJNI.DeleteLocalRef(result);
        AndroidJNI.DeleteLocalRef(jniArgs[0].l);
        if (jniArgs[1].l != System.IntPtr.Zero)
            AndroidJNI.DeleteLocalRef(jniArgs[1].l);
        activity.Dispose();
        objClazz.Dispose();
    }
}
