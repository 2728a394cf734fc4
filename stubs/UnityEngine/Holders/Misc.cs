// Stand-in for the remaining engine holders: the on-screen keyboard (desktop: none shown), Android Java bridge (calls return defaults), Playables and Timeline.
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

    /// <summary>The mobile on-screen keyboard: a desktop has none, so it is never shown; an opened one keeps its text.</summary>
    public class TouchScreenKeyboard
    {
        private TouchScreenKeyboard(string text)
        {
            this.text = text ?? "";
            active = true;
        }

        public static bool isSupported
        {
            get { return false; }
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
            return new TouchScreenKeyboard(text);
        }

        public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType = TouchScreenKeyboardType.Default)
        {
            return new TouchScreenKeyboard(text);
        }
    }

    /// <summary>An argument for a raw JNI call.</summary>
    public struct jvalue
    {
        public bool z;
        public sbyte b;
        public char c;
        public short s;
        public int i;
        public long j;
        public float f;
        public double d;
        public IntPtr l;
    }

    /// <summary>A Java object on Android; there is no Java here, so calls do nothing and return defaults.</summary>
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args)
        {
            ClassName = className;
        }

        internal string ClassName { get; private set; }

        public void Call(string methodName, params object[] args)
        {
        }

        public T Call<T>(string methodName, params object[] args)
        {
            return default(T);
        }

        public void CallStatic(string methodName, params object[] args)
        {
        }

        public T CallStatic<T>(string methodName, params object[] args)
        {
            return default(T);
        }

        public T Get<T>(string fieldName)
        {
            return default(T);
        }

        public T GetStatic<T>(string fieldName)
        {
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
    }

    public static class AndroidJNIHelper
    {
        public static IntPtr GetMethodID(IntPtr javaClass, string methodName, string signature)
        {
            return IntPtr.Zero;
        }

        public static IntPtr GetMethodID(IntPtr javaClass, string methodName)
        {
            return IntPtr.Zero;
        }
    }
}

namespace UnityEngine.Playables
{
    /// <summary>A graph of playables; nothing is evaluated here.</summary>
    public struct PlayableGraph
    {
        public static PlayableGraph Create()
        {
            return new PlayableGraph();
        }

        public static PlayableGraph Create(string name)
        {
            return new PlayableGraph();
        }
    }

    public interface IPlayableBehaviour
    {
    }

    public class PlayableBehaviour : IPlayableBehaviour, ICloneable
    {
        public object Clone()
        {
            return MemberwiseClone();
        }
    }

    public struct Playable
    {
        internal object mBehaviour;
        internal int mInputCount;

        public static Playable Null
        {
            get { return new Playable(); }
        }

        public bool IsNull()
        {
            return mBehaviour == null;
        }

        public int GetInputCount()
        {
            return mInputCount;
        }
    }

    /// <summary>A playable driven by a behaviour: a copy of the template behaviour, as the engine makes.</summary>
    public struct ScriptPlayable<T> where T : class, IPlayableBehaviour, new()
    {
        private T mBehaviour;
        private int mInputCount;

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0)
        {
            ScriptPlayable<T> p = new ScriptPlayable<T>();
            p.mBehaviour = new T();
            p.mInputCount = inputCount;
            return p;
        }

        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
        {
            ScriptPlayable<T> p = new ScriptPlayable<T>();
            ICloneable cloneable = template as ICloneable;
            p.mBehaviour = template == null ? new T() : cloneable != null ? (T)cloneable.Clone() : template;
            p.mInputCount = inputCount;
            return p;
        }

        public T GetBehaviour()
        {
            return mBehaviour;
        }

        public static implicit operator Playable(ScriptPlayable<T> playable)
        {
            Playable p = new Playable();
            p.mBehaviour = playable.mBehaviour;
            p.mInputCount = playable.mInputCount;
            return p;
        }
    }

    public interface IPlayableAsset
    {
        Playable CreatePlayable(PlayableGraph graph, GameObject owner);
    }

    public abstract class PlayableAsset : ScriptableObject, IPlayableAsset
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);

        public virtual double duration
        {
            get { return double.PositiveInfinity; }
        }
    }
}

namespace UnityEngine.Timeline
{
    using UnityEngine.Playables;

    [Flags]
    public enum ClipCaps
    {
        None = 0,
        Looping = 1,
        Extrapolation = 2,
        ClipIn = 4,
        SpeedMultiplier = 8,
        Blending = 16,
        All = 31
    }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    /// <summary>A timeline track; its clips are made by the clip assets it is declared to take.</summary>
    public abstract class TrackAsset : PlayableAsset
    {
        public override Playable CreatePlayable(PlayableGraph graph, GameObject go)
        {
            return Playable.Null;
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public TrackColorAttribute(float r, float g, float b)
        {
            color = new Color(r, g, b);
        }

        public Color color { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public TrackClipTypeAttribute(Type clipClass)
        {
            inspectedType = clipClass;
        }

        public Type inspectedType { get; private set; }
    }
}
