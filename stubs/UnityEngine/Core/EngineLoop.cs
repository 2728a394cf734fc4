// Stand-in for the engine's player loop: the driver the host and the tests call to run frames.
//
// Host-facing API (UnityEngine.EngineLoop):
//   Init(projectRoot, dataPath)  Application.persistentDataPath = dataPath (created),
//                                streamingAssetsPath = projectRoot/Assets/StreamingAssets,
//                                Resources root = projectRoot/Assets/Resources.
//   Step(deltaSeconds)           runs one whole frame: finished async operations, Start of new behaviours,
//                                FixedUpdate (fixed steps of Time.fixedDeltaTime), Update, coroutines, LateUpdate,
//                                OnGUI (once per GUI event fed through Input.Feed*, then Layout and Repaint),
//                                end-of-frame coroutines, then the destroys that are due. Log messages of other
//                                threads reach Application.logMessageReceived at the start of a frame.
//   QuitRequested                set by Application.Quit; the host ends its loop.
//   SendApplicationPause(bool) / SendApplicationFocus(bool)
//                                OnApplicationPause / OnApplicationFocus to every live behaviour.
//   Shutdown()                   OnApplicationQuit to every live behaviour, destroys every object, saves PlayerPrefs.
//   Reset()                      forgets all objects and engine state (for tests that start fresh).
// Related stand-in calls: Input.FeedKey / FeedText / FeedMouse / FeedScroll (Input.cs), Screen.SetSize (Screen.cs),
// Resources.AddTemplate / Resources.NewTemplate (Resources.cs).
// An exception thrown by a message or a coroutine step is logged through Debug.LogException and the frame goes on.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public static class EngineLoop
    {
        private static readonly List<MonoBehaviour> sBehaviours = new List<MonoBehaviour>();
        private static readonly List<MonoBehaviour> sStartQueue = new List<MonoBehaviour>();
        private static readonly List<Coroutine> sCoroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> sDestroyQueue = new List<KeyValuePair<Object, float>>();
        private static readonly List<AsyncOperation> sPendingOperations = new List<AsyncOperation>();
        private static float sFixedAccumulator;

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        public static void Init(string projectRoot, string dataPath)
        {
            Directory.CreateDirectory(dataPath);
            Application.sPersistentDataPath = Path.GetFullPath(dataPath);
            Application.sDataPath = Path.Combine(Path.GetFullPath(projectRoot), "Assets");
            Application.sStreamingAssetsPath = Path.Combine(Application.sDataPath, "StreamingAssets");
            Resources.sRoot = Path.Combine(Application.sDataPath, "Resources");
            Application.sMainThreadId = Environment.CurrentManagedThreadId;
        }

        public static void Step(float deltaSeconds)
        {
            Time.sFrameCount++;
            Time.sUnscaledDeltaTime = deltaSeconds;
            // Time.deltaTime is not clamped in this stub, so a 2-second step gives a 2-second
            // deltaTime, while Unity caps Time.deltaTime at Time.maximumDeltaTime.
            Time.sDeltaTime = deltaSeconds * Time.timeScale;
            Time.sTime += Time.sDeltaTime;
            Input.BeginFrame();

            Application.DispatchOffThreadLogs();
            CompletePendingOperations();
            RunStarts();
            RunFixedUpdates();
            RunMessage(m => m.Update);
            RunCoroutines(false);
            RunMessage(m => m.LateUpdate);
            RunCameras();
            RunOnGUI();
            RunCoroutines(true);
            ProcessDestroys();
        }

        // Each enabled camera "renders" (nothing is drawn): the scripts on its object get OnPreCull, OnPreRender
        // and OnPostRender, cameras in depth order.
        private static void RunCameras()
        {
            List<Camera> cameras = new List<Camera>(Camera.allCameras);
            cameras.Sort((a, b) => a.depth.CompareTo(b.depth));
            foreach (Camera camera in cameras)
            {
                MonoBehaviour[] scripts = camera.GetComponents<MonoBehaviour>();
                // Only OnPreCull, OnPreRender and OnPostRender are sent here, while Unity's
                // rendering also delivers OnWillRenderObject, OnRenderObject and OnRenderImage,
                // which no script receives in this stub.
                foreach (Func<MessageCache.Messages, System.Reflection.MethodInfo> message in new Func<MessageCache.Messages, System.Reflection.MethodInfo>[] { m => m.OnPreCull, m => m.OnPreRender, m => m.OnPostRender })
                {
                    foreach (MonoBehaviour b in scripts)
                    {
                        if (!b.mDestroyed && b.enabled && b.gameObject.activeInHierarchy)
                        {
                            MessageCache.Invoke(message(b.Messages), b, null);
                        }
                    }
                }
            }
        }

        public static void SendApplicationPause(bool paused)
        {
            foreach (MonoBehaviour b in sBehaviours.ToArray())
            {
                if (!b.mDestroyed && b.Messages.OnApplicationPause != null)
                {
                    MessageCache.Invoke(b.Messages.OnApplicationPause, b, new object[] { paused });
                }
            }
        }

        public static void SendApplicationFocus(bool focused)
        {
            foreach (MonoBehaviour b in sBehaviours.ToArray())
            {
                if (!b.mDestroyed && b.Messages.OnApplicationFocus != null)
                {
                    MessageCache.Invoke(b.Messages.OnApplicationFocus, b, new object[] { focused });
                }
            }
        }

        public static void Shutdown()
        {
            foreach (MonoBehaviour b in sBehaviours.ToArray())
            {
                if (!b.mDestroyed && b.Messages.OnApplicationQuit != null)
                {
                    MessageCache.Invoke(b.Messages.OnApplicationQuit, b, null);
                }
            }
            foreach (GameObject go in GameObject.sLiveObjects.ToArray())
            {
                if (!go.mDestroyed && go.transform.parent == null)
                {
                    go.DestroyNow();
                }
            }
            sCoroutines.Clear();
            sDestroyQueue.Clear();
            PlayerPrefs.Save();
        }

        public static void Reset()
        {
            sBehaviours.Clear();
            sStartQueue.Clear();
            sCoroutines.Clear();
            sDestroyQueue.Clear();
            sPendingOperations.Clear();
            sFixedAccumulator = 0f;
            GameObject.sLiveObjects.Clear();
            Object.ResetAll();
            QuitRequested = false;
            Time.Reset();
            Input.Reset();
            Resources.Reset();
            SceneManager.Reset();
            PlayerPrefs.Reset();
            Screen.Reset();
            Application.Reset();
        }

        // ---- behaviours ----

        internal static void RegisterBehaviour(MonoBehaviour b)
        {
            sBehaviours.Add(b);
        }

        internal static void UnregisterBehaviour(MonoBehaviour b)
        {
            sBehaviours.Remove(b);
            sStartQueue.Remove(b);
        }

        internal static void QueueStart(MonoBehaviour b)
        {
            if (!b.mStarted && !b.mStartQueued)
            {
                b.mStartQueued = true;
                sStartQueue.Add(b);
            }
        }

        private static bool IsLive(MonoBehaviour b)
        {
            return !b.mDestroyed && b.mOnEnableCalled && b.enabled && b.mGameObject != null && b.mGameObject.mActiveInHierarchy;
        }

        private static void RunStarts()
        {
            int guard = 0;
            while (sStartQueue.Count > 0 && guard++ < 1000)
            {
                MonoBehaviour[] batch = sStartQueue.ToArray();
                sStartQueue.Clear();
                foreach (MonoBehaviour b in batch)
                {
                    b.mStartQueued = false;
                    if (b.mStarted || b.mDestroyed)
                    {
                        continue;
                    }
                    if (!IsLive(b))
                    {
                        continue;
                    }
                    b.mStarted = true;
                    object result = MessageCache.Invoke(b.Messages.Start, b, null);
                    if (result is IEnumerator routine && IsLive(b))
                    {
                        StartCoroutine(b, routine, null);
                    }
                }
            }
        }

        private static void RunFixedUpdates()
        {
            sFixedAccumulator += Time.sDeltaTime;
            int steps = 0;
            // At most 10 fixed steps run per frame, and any leftover time is then dropped. With
            // fixedDeltaTime 0.02 and a 1-second step, this stub runs 10 FixedUpdates and throws
            // away the remaining 0.8 seconds, while Unity bounds the catch-up by
            // Time.maximumDeltaTime rather than by a step count.
            while (sFixedAccumulator >= Time.fixedDeltaTime && steps < 10)
            {
                sFixedAccumulator -= Time.fixedDeltaTime;
                steps++;
                Time.sInFixedStep = true;
                try
                {
                    RunMessage(m => m.FixedUpdate);
                }
                finally
                {
                    Time.sInFixedStep = false;
                }
            }
            if (steps == 10)
            {
                sFixedAccumulator = 0f;
            }
        }

        private static void RunMessage(Func<MessageCache.Messages, System.Reflection.MethodInfo> pick)
        {
            MonoBehaviour[] snapshot = sBehaviours.ToArray();
            foreach (MonoBehaviour b in snapshot)
            {
                if (!b.mStarted || !IsLive(b))
                {
                    continue;
                }
                System.Reflection.MethodInfo m = pick(b.Messages);
                if (m != null)
                {
                    MessageCache.Invoke(m, b, null);
                }
            }
        }

        private static void RunOnGUI()
        {
            List<Event> events = Input.TakeGUIEvents();
            // Layout and Repaint are appended once, after all fed events, so every input event
            // reaches OnGUI before any Layout pass, while Unity sends a Layout event ahead of each
            // event.
            events.Add(new Event { type = EventType.Layout });
            events.Add(new Event { type = EventType.Repaint });
            foreach (Event e in events)
            {
                Event.current = e;
                MonoBehaviour[] snapshot = sBehaviours.ToArray();
                foreach (MonoBehaviour b in snapshot)
                {
                    if (b.Messages.OnGUI != null && b.mStarted && IsLive(b))
                    {
                        MessageCache.Invoke(b.Messages.OnGUI, b, null);
                    }
                }
            }
            Event.current = null;
        }

        // ---- coroutines ----

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            Coroutine c = new Coroutine(owner, routine, methodName);
            sCoroutines.Add(c);
            c.Advance();
            if (c.mDone)
            {
                sCoroutines.Remove(c);
            }
            return c;
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine, string methodName)
        {
            foreach (Coroutine c in sCoroutines.ToArray())
            {
                if (c.mOwner == owner && ((routine != null && c.mRoutine == routine) || (methodName != null && c.mMethodName == methodName)))
                {
                    c.Stop();
                    sCoroutines.Remove(c);
                }
            }
        }

        internal static void StopCoroutinesOf(MonoBehaviour owner)
        {
            for (int i = sCoroutines.Count - 1; i >= 0; i--)
            {
                Coroutine c = sCoroutines[i];
                if (ReferenceEquals(c.mOwner, owner))
                {
                    c.Stop();
                    sCoroutines.RemoveAt(i);
                }
            }
        }

        private static void RunCoroutines(bool endOfFrame)
        {
            Coroutine[] snapshot = sCoroutines.ToArray();
            foreach (Coroutine c in snapshot)
            {
                if (c.mDone)
                {
                    sCoroutines.Remove(c);
                    continue;
                }
                if (!c.ReadyToResume(endOfFrame))
                {
                    continue;
                }
                c.Advance();
                if (c.mDone)
                {
                    sCoroutines.Remove(c);
                }
            }
        }

        // ---- async operations ----

        /// <summary>Completes 'op' at the start of the next frame (running its completion work then).</summary>
        internal static void QueueOperation(AsyncOperation op)
        {
            sPendingOperations.Add(op);
        }

        private static void CompletePendingOperations()
        {
            AsyncOperation[] ops = sPendingOperations.ToArray();
            foreach (AsyncOperation op in ops)
            {
                if (!op.allowSceneActivation)
                {
                    op.mProgress = 0.9f;
                    continue;
                }
                sPendingOperations.Remove(op);
                try
                {
                    if (op.mOnComplete != null)
                    {
                        op.mOnComplete();
                    }
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
                op.Complete();
            }
        }

        // ---- destroy ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (delay <= 0f)
            {
                if (obj.mDestroyPending)
                {
                    return;
                }
                obj.mDestroyPending = true;
            }
            sDestroyQueue.Add(new KeyValuePair<Object, float>(obj, Time.time + delay));
        }

        /// <summary>
        /// A destroy requested in Update is carried out only here, after LateUpdate, the camera
        /// messages, OnGUI and end-of-frame coroutines, so the object still gets all of those this
        /// frame. Unity completes such destroys before rendering.
        /// </summary>
        private static void ProcessDestroys()
        {
            KeyValuePair<Object, float>[] due = sDestroyQueue.ToArray();
            foreach (KeyValuePair<Object, float> entry in due)
            {
                if (entry.Value > Time.time)
                {
                    continue;
                }
                sDestroyQueue.Remove(entry);
                if (!entry.Key.mDestroyed)
                {
                    try
                    {
                        entry.Key.DestroyNow();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
            }
        }

        /// <summary>Destroys every root object not marked DontDestroyOnLoad (a Single scene load).</summary>
        internal static void DestroySceneObjects()
        {
            foreach (GameObject go in GameObject.sLiveObjects.ToArray())
            {
                if (!go.mDestroyed && go.transform.parent == null && !go.mDontDestroyOnLoad)
                {
                    go.DestroyNow();
                }
            }
        }
    }
}
