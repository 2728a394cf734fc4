// Stand-in for UnityEngine.Application: paths, platform, quit, URLs and the log event.
using System;
using System.Collections.Concurrent;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0,
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        IPhonePlayer = 8,
        Android = 11,
        LinuxPlayer = 13,
        LinuxEditor = 16
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        /// <summary>
        /// Resolved against the working directory when the class loads, unlike Unity's per-platform
        /// user-data and build folders.
        /// </summary>
        internal static string sPersistentDataPath = Path.GetFullPath("persistent");
        internal static string sDataPath = Path.GetFullPath("Assets");
        internal static string sStreamingAssetsPath = Path.Combine(Path.GetFullPath("Assets"), "StreamingAssets");

        public static event LogCallback logMessageReceived;

        public static string persistentDataPath
        {
            get { return sPersistentDataPath; }
        }

        public static string streamingAssetsPath
        {
            get { return sStreamingAssetsPath; }
        }

        public static RuntimePlatform platform
        {
            // Fixed to LinuxPlayer whatever the host, unlike Unity, which reports the running
            // platform; isEditor and isPlaying are fixed too.
            get { return RuntimePlatform.LinuxPlayer; }
        }

        public static bool isEditor
        {
            get { return false; }
        }

        public static bool isPlaying
        {
            get { return true; }
        }

        public static string identifier { get; set; } = "com.example.game";

        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            EngineLoop.QuitRequested = true;
        }

        public static void OpenURL(string url)
        {
            // Only logs the address, where Unity opens it.
            Debug.Log("OpenURL " + url);
        }

        /// <summary>The thread that runs the frames; logMessageReceived is raised only there.</summary>
        internal static int sMainThreadId = Environment.CurrentManagedThreadId;
        private static readonly ConcurrentQueue<Tuple<string, string, LogType>> sOffThreadLogs = new ConcurrentQueue<Tuple<string, string, LogType>>();

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            if (Environment.CurrentManagedThreadId != sMainThreadId)
            {
                sOffThreadLogs.Enqueue(Tuple.Create(condition, stackTrace, type));
                return;
            }
            LogCallback handler = logMessageReceived;
            if (handler != null)
            {
                handler(condition, stackTrace, type);
            }
        }

        /// <summary>Raises logMessageReceived on the main thread for messages logged by other threads.</summary>
        internal static void DispatchOffThreadLogs()
        {
            while (sOffThreadLogs.TryDequeue(out Tuple<string, string, LogType> entry))
            {
                LogCallback handler = logMessageReceived;
                if (handler != null)
                {
                    handler(entry.Item1, entry.Item2, entry.Item3);
                }
            }
        }

        internal static void Reset()
        {
            logMessageReceived = null;
            targetFrameRate = -1;
            sOffThreadLogs.Clear();
            sMainThreadId = Environment.CurrentManagedThreadId;
        }
    }
}
