// Stand-in for UnityEngine.Screen, Resolution, ScreenOrientation, SleepTimeout, Cursor and SystemInfo: a desktop window the host sizes.
using System;

namespace UnityEngine
{
    public enum ScreenOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        Landscape = 3,
        LandscapeRight = 4,
        AutoRotation = 5
    }

    public struct Resolution
    {
        public int width { get; set; }
        public int height { get; set; }
        public int refreshRate { get; set; }

        public override string ToString()
        {
            return width + " x " + height + " @ " + refreshRate + "Hz";
        }
    }

    public static class SleepTimeout
    {
        public const int NeverSleep = -1;
        public const int SystemSetting = -2;
    }

    public static class Screen
    {
        private const int cRefreshRate = 60;
        private static int sWidth = 1280;
        private static int sHeight = 720;

        /// <summary>Stand-in call: the host sets the window size in pixels.</summary>
        public static void SetSize(int width, int height)
        {
            sWidth = width;
            sHeight = height;
        }

        public static int width
        {
            get { return sWidth; }
        }

        public static int height
        {
            get { return sHeight; }
        }

        public static float dpi
        {
            // Always 96, whereas Unity reports the display's real DPI, or 0 when it cannot tell.
            get { return 96f; }
        }

        public static bool fullScreen { get; set; }

        public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;

        public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            SetSize(width, height);
            fullScreen = fullscreen;
        }

        public static void SetResolution(int width, int height, bool fullscreen, int preferredRefreshRate)
        {
            // The preferred refresh rate is ignored, and currentResolution always reports 60 Hz;
            // Unity asks the display for that rate.
            SetResolution(width, height, fullscreen);
        }

        public static Resolution currentResolution
        {
            get { return new Resolution { width = sWidth, height = sHeight, refreshRate = cRefreshRate }; }
        }

        public static Resolution[] resolutions
        {
            // Only the current window size is listed, whereas Unity lists every mode the monitor
            // supports.
            get { return new[] { currentResolution }; }
        }

        public static Rect safeArea
        {
            get { return new Rect(0f, 0f, sWidth, sHeight); }
        }

        internal static void Reset()
        {
            sWidth = 1280;
            sHeight = 720;
            fullScreen = false;
            orientation = ScreenOrientation.LandscapeLeft;
            sleepTimeout = SleepTimeout.SystemSetting;
        }
    }

    public static class Cursor
    {
        public static bool visible { get; set; } = true;
    }

    public static class SystemInfo
    {
        public static string deviceModel
        {
            get { return "PC"; }
        }

        public static string operatingSystem
        {
            get { return Environment.OSVersion.ToString(); }
        }

        /// <summary>Megabytes of memory available to this process.</summary>
        public static int systemMemorySize
        {
            get { return (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024)); }
        }

        public static string graphicsDeviceName
        {
            get { return "Null Device"; }
        }

        public static UnityEngine.Rendering.GraphicsDeviceType graphicsDeviceType
        {
            get { return UnityEngine.Rendering.GraphicsDeviceType.Null; }
        }
    }
}
