// Stand-in for UnityEngine.Input, Touch and Event: keyboard and mouse state fed by the host, one frame at a time.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Keeps keyboard, mouse and touch state that the host feeds in. FeedKey, FeedText, FeedMouse
    /// and FeedScroll queue input, and BeginFrame turns one frame's worth into the key sets, the
    /// touch list and the GUI event list that the getters and TakeGUIEvents read. A fed key counts
    /// as down and held for one frame and as up the next. Each FeedMouse call is used up by one
    /// BeginFrame, and a mouse change becomes touch 0 plus a mouse event placed first among that
    /// frame's events.
    /// </summary>
    public enum TouchPhase
    {
        Began = 0,
        Moved = 1,
        Stationary = 2,
        Ended = 3,
        Canceled = 4
    }

    public enum DeviceOrientation
    {
        Unknown = 0,
        Portrait = 1,
        PortraitUpsideDown = 2,
        LandscapeLeft = 3,
        LandscapeRight = 4,
        FaceUp = 5,
        FaceDown = 6
    }

    public struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public TouchPhase phase { get; set; }
        public int tapCount { get; set; }
    }

    public enum EventType
    {
        MouseDown = 0,
        MouseUp = 1,
        MouseMove = 2,
        MouseDrag = 3,
        KeyDown = 4,
        KeyUp = 5,
        ScrollWheel = 6,
        Repaint = 7,
        Layout = 8,
        Ignore = 11,
        Used = 12
    }

    [System.Flags]
    public enum EventModifiers
    {
        None = 0,
        Shift = 1,
        Control = 2,
        Alt = 4,
        Command = 8,
        Numeric = 16,
        CapsLock = 32,
        FunctionKey = 64
    }

    /// <summary>A GUI event as OnGUI sees it through Event.current.</summary>
    public class Event
    {
        public static Event current { get; set; }

        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public EventModifiers modifiers { get; set; }
        /// <summary>GUI coordinates: pixels from the top-left corner.</summary>
        public Vector2 mousePosition { get; set; }
        public Vector2 delta { get; set; }
        public int button { get; set; }

        public bool isKey
        {
            get { return type == EventType.KeyDown || type == EventType.KeyUp; }
        }

        public bool isMouse
        {
            get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag; }
        }

        public bool isScrollWheel
        {
            get { return type == EventType.ScrollWheel; }
        }

    }

    public static class Input
    {
        private struct MouseFeed
        {
            public Vector2 Position;
            public bool Down;
        }

        private static readonly List<KeyValuePair<KeyCode, EventModifiers>> sFedKeys = new List<KeyValuePair<KeyCode, EventModifiers>>();
        private static readonly List<Event> sFedEvents = new List<Event>();
        private static readonly Queue<MouseFeed> sFedMouse = new Queue<MouseFeed>();

        private static readonly HashSet<KeyCode> sKeysDown = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> sKeysHeld = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> sKeysUp = new HashSet<KeyCode>();
        private static List<Event> sFrameEvents = new List<Event>();
        private static Vector2 sMousePosition;
        private static bool sMouseDown;
        private static readonly List<Touch> sTouches = new List<Touch>();

        // ---- stand-in calls for the host ----

        /// <summary>Presses and releases 'key' during the next frame (KeyDown and KeyUp GUI events; GetKeyDown/GetKey then, GetKeyUp the frame after); Return and Escape go to an open on-screen keyboard.</summary>
        public static void FeedKey(KeyCode key, EventModifiers modifiers = EventModifiers.None)
        {
            TouchScreenKeyboard keyboard = TouchScreenKeyboard.Typing;
            if (keyboard != null && keyboard.TakeKey(key))
            {
                return;
            }
            sFedKeys.Add(new KeyValuePair<KeyCode, EventModifiers>(key, modifiers));
            sFedEvents.Add(new Event { type = EventType.KeyDown, keyCode = key, modifiers = modifiers, mousePosition = GuiMouse() });
            sFedEvents.Add(new Event { type = EventType.KeyUp, keyCode = key, modifiers = modifiers, mousePosition = GuiMouse() });
        }

        /// <summary>Types the characters during the next frame (one KeyDown GUI event per character, keyCode None), or into an open on-screen keyboard.</summary>
        public static void FeedText(string text)
        {
            TouchScreenKeyboard keyboard = TouchScreenKeyboard.Typing;
            if (keyboard != null)
            {
                keyboard.text += text;
                return;
            }
            foreach (char c in text)
            {
                sFedEvents.Add(new Event { type = EventType.KeyDown, keyCode = KeyCode.None, character = c, mousePosition = GuiMouse() });
            }
        }

        /// <summary>
        /// Sets the mouse (screen pixels, origin bottom-left) and its left button; each call is one frame's state, so
        /// FeedMouse(p, true); FeedMouse(p, false) is a click over the next two frames. The mouse is also touch 0.
        /// </summary>
        public static void FeedMouse(Vector2 position, bool down)
        {
            sFedMouse.Enqueue(new MouseFeed { Position = position, Down = down });
        }

        /// <summary>Turns the scroll wheel during the next frame (a ScrollWheel GUI event).</summary>
        public static void FeedScroll(Vector2 delta)
        {
            sFedEvents.Add(new Event { type = EventType.ScrollWheel, delta = delta, mousePosition = GuiMouse() });
        }

        // ---- engine API ----

        public static bool GetKeyDown(KeyCode key)
        {
            return sKeysDown.Contains(key);
        }

        public static bool GetKey(KeyCode key)
        {
            return sKeysHeld.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return sKeysUp.Contains(key);
        }

        public static Vector3 mousePosition
        {
            get { return new Vector3(sMousePosition.x, sMousePosition.y, 0f); }
        }

        public static bool mousePresent
        {
            // Always true in this stub, whereas Unity reports whether a mouse is actually
            // connected.
            get { return true; }
        }

        public static bool multiTouchEnabled { get; set; }

        public static DeviceOrientation deviceOrientation
        {
            // Always Unknown in this stub, whereas Unity reports the physical orientation on
            // devices that have one.
            get { return DeviceOrientation.Unknown; }
        }

        /// <summary>
        /// In this stub the mouse counts as a touch while its button is down and in the frame it is
        /// released, whereas Unity on a desktop reports no touches for mouse input.
        /// </summary>
        public static int touchCount
        {
            get { return sTouches.Count; }
        }

        public static Touch GetTouch(int index)
        {
            return sTouches[index];
        }

        // ---- frame handling (EngineLoop) ----

        private static Vector2 GuiMouse()
        {
            return new Vector2(sMousePosition.x, Screen.height - sMousePosition.y);
        }

        internal static void BeginFrame()
        {
            sKeysDown.Clear();
            sKeysUp.Clear();
            foreach (KeyCode held in sKeysHeld)
            {
                sKeysUp.Add(held);
            }
            sKeysHeld.Clear();
            foreach (KeyValuePair<KeyCode, EventModifiers> fed in sFedKeys)
            {
                sKeysDown.Add(fed.Key);
                sKeysHeld.Add(fed.Key);
                sKeysUp.Remove(fed.Key);
            }
            sFedKeys.Clear();
            sFrameEvents = new List<Event>(sFedEvents);
            sFedEvents.Clear();

            sTouches.Clear();
            bool wasDown = sMouseDown;
            Vector2 oldPosition = sMousePosition;
            if (sFedMouse.Count > 0)
            {
                MouseFeed feed = sFedMouse.Dequeue();
                sMousePosition = feed.Position;
                sMouseDown = feed.Down;
            }
            TouchPhase phase;
            EventType mouseEvent;
            if (sMouseDown && !wasDown)
            {
                phase = TouchPhase.Began;
                mouseEvent = EventType.MouseDown;
            }
            else if (!sMouseDown && wasDown)
            {
                phase = TouchPhase.Ended;
                mouseEvent = EventType.MouseUp;
            }
            else if (sMouseDown)
            {
                bool moved = oldPosition.x != sMousePosition.x || oldPosition.y != sMousePosition.y;
                phase = moved ? TouchPhase.Moved : TouchPhase.Stationary;
                mouseEvent = moved ? EventType.MouseDrag : EventType.Ignore;
            }
            else
            {
                return;
            }
            sTouches.Add(new Touch { fingerId = 0, position = sMousePosition, phase = phase, tapCount = 1 });
            if (mouseEvent != EventType.Ignore)
            {
                sFrameEvents.Insert(0, new Event { type = mouseEvent, button = 0, mousePosition = GuiMouse() });
            }
        }

        /// <summary>The GUI events of this frame, in the order they were fed (mouse first).</summary>
        internal static List<Event> TakeGUIEvents()
        {
            List<Event> events = sFrameEvents;
            sFrameEvents = new List<Event>();
            return events;
        }

        internal static void Reset()
        {
            sFedKeys.Clear();
            sFedEvents.Clear();
            sFedMouse.Clear();
            sKeysDown.Clear();
            sKeysHeld.Clear();
            sKeysUp.Clear();
            sFrameEvents = new List<Event>();
            sTouches.Clear();
            sMousePosition = new Vector2(0f, 0f);
            sMouseDown = false;
            multiTouchEnabled = false;
        }
    }
}
