// Stand-in for the remaining engine holders: the on-screen keyboard (takes the host's typing while open), Android Java bridge (calls do nothing and return defaults), Playables and Timeline.
using System;

namespace UnityEngine
{
    public enum TouchScreenKeyboardType
    {
        Default = 0,
        ASCIICapable = 1,
        NumbersAndPunctuation = 2,
        URL = 3,
        NumberPad = 4,
        PhonePad = 5,
        NamePhonePad = 6,
        EmailAddress = 7,
        NintendoNetworkAccount = 8,
        Social = 9,
        Twitter = 9,
        Search = 10,
        DecimalPad = 11,
        OneTimeCode = 12
    }

    /// <summary>
    /// The mobile on-screen keyboard. While the last one opened is active, the host's typed characters go to its text,
    /// Return makes it done and Escape makes it canceled (Input hands them on), as a phone's keyboard does.
    /// </summary>
    public class TouchScreenKeyboard
    {
        private static TouchScreenKeyboard sOpened;

        private TouchScreenKeyboard(string text)
        {
            this.text = text ?? "";
            active = true;
        }

        /// <summary>The keyboard that takes typing now, or null.</summary>
        internal static TouchScreenKeyboard Typing
        {
            get { return sOpened != null && sOpened.active && !sOpened.done && !sOpened.wasCanceled ? sOpened : null; }
        }

        /// <summary>Return finishes the text, Escape cancels it; other keys are not the keyboard's.</summary>
        internal bool TakeKey(KeyCode key)
        {
            done = key == KeyCode.Return;
            wasCanceled = key == KeyCode.Escape;
            return done || wasCanceled;
        }

        public static bool visible
        {
            get { return false; }
        }

        public string text { get; set; }
        public bool active { get; set; }
        public bool done { get; private set; }
        public bool wasCanceled { get; private set; }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
        {
            sOpened = new TouchScreenKeyboard(text);
            return sOpened;
        }
    }

    /// <summary>An argument for a raw JNI call.</summary>
    public struct jvalue
    {
        public sbyte b;
        public short s;
        public int i;
        public IntPtr l;
    }

    /// <summary>A Java object on Android; there is no Java here, so calls do nothing and return defaults (an object field: a plain object, handles of zero).</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            ClassName = className;
        }

        internal string ClassName { get; private set; }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return default(T);
        }

        public T GetStatic<T>(string fieldName)
        {
            if (typeof(T) == typeof(AndroidJavaObject))
            {
                return (T)(object)new AndroidJavaObject(fieldName);
            }
            return default(T);
        }

        public IntPtr GetRawObject()
        {
            return IntPtr.Zero;
        }

        public IntPtr GetRawClass()
        {
            return IntPtr.Zero;
        }

        public void Dispose()
        {
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className)
        {
        }
    }

    public static class AndroidJNI
    {
        public static int AttachCurrentThread()
        {
            return 0;
        }

        public static int DetachCurrentThread()
        {
            return 0;
        }

        public static IntPtr NewStringUTF(string bytes)
        {
            return IntPtr.Zero;
        }

        public static void CallVoidMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
        }

        public static bool CallBooleanMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            return false;
        }

        public static IntPtr CallObjectMethod(IntPtr obj, IntPtr methodID, jvalue[] args)
        {
            return IntPtr.Zero;
        }

        public static void DeleteLocalRef(IntPtr obj)
        {
        }
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature)
        {
            return IntPtr.Zero;
        }
    }
}
