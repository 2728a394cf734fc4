// Stand-in for UnityEngine.SceneManagement: scenes are not written, so loading one makes an empty scene of that name.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1
    }

    public struct Scene
    {
        private readonly int mHandle;

        internal Scene(int handle)
        {
            mHandle = handle;
        }

        public int handle
        {
            get { return mHandle; }
        }

        public string name
        {
            get { return SceneManager.NameOf(mHandle); }
        }

        public bool IsValid()
        {
            return SceneManager.IsLoaded(mHandle) || mHandle == SceneManager.DontDestroyOnLoadHandle;
        }

        public override bool Equals(object other)
        {
            return other is Scene s && s.mHandle == mHandle;
        }

        public override int GetHashCode()
        {
            return mHandle;
        }
    }

    public static class SceneManager
    {
        private class SceneInfo
        {
            public string Name;
            public int BuildIndex;
        }

        internal const int DontDestroyOnLoadHandle = -1;
        private static readonly Dictionary<int, SceneInfo> sLoaded = new Dictionary<int, SceneInfo>();
        private static int sNextHandle = 1;
        private static int sActiveHandle;

        public static event Action<Scene, LoadSceneMode> sceneLoaded;
        public static event Action<Scene> sceneUnloaded;
        static SceneManager()
        {
            Reset();
        }

        internal static int ActiveSceneHandle
        {
            get { return sActiveHandle; }
        }

        internal static string NameOf(int handle)
        {
            if (handle == DontDestroyOnLoadHandle)
            {
                return "DontDestroyOnLoad";
            }
            return sLoaded.TryGetValue(handle, out SceneInfo info) ? info.Name : null;
        }

        internal static bool IsLoaded(int handle)
        {
            return sLoaded.ContainsKey(handle);
        }

        public static bool SetActiveScene(Scene scene)
        {
            if (!sLoaded.ContainsKey(scene.handle))
            {
                return false;
            }
            sActiveHandle = scene.handle;
            return true;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (KeyValuePair<int, SceneInfo> pair in sLoaded)
            {
                if (pair.Value.Name == name)
                {
                    return new Scene(pair.Key);
                }
            }
            return new Scene(0);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            // Here the scene is swapped in before LoadScene returns, so sceneLoaded has already
            // fired by then; Unity finishes this load only in the next frame.
            DoLoad(sceneName, -1, mode);
        }

        /// <summary>The load happens at the start of the next frame; the operation is done then.</summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode = LoadSceneMode.Single)
        {
            AsyncOperation op = new AsyncOperation();
            op.mOnComplete = () => DoLoad(sceneName, -1, mode);
            EngineLoop.QueueOperation(op);
            return op;
        }

        private static void DoLoad(string sceneName, int buildIndex, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                EngineLoop.DestroySceneObjects();
                List<int> old = new List<int>(sLoaded.Keys);
                sLoaded.Clear();
                foreach (int handle in old)
                {
                    Action<Scene> unloaded = sceneUnloaded;
                    if (unloaded != null)
                    {
                        unloaded(new Scene(handle));
                    }
                }
            }
            int newHandle = sNextHandle++;
            sLoaded[newHandle] = new SceneInfo { Name = sceneName, BuildIndex = buildIndex };
            if (mode == LoadSceneMode.Single)
            {
                sActiveHandle = newHandle;
            }
            Action<Scene, LoadSceneMode> loaded = sceneLoaded;
            if (loaded != null)
            {
                loaded(new Scene(newHandle), mode);
            }
        }

        internal static void Reset()
        {
            sLoaded.Clear();
            sNextHandle = 1;
            sActiveHandle = sNextHandle++;
            sLoaded[sActiveHandle] = new SceneInfo { Name = "Main", BuildIndex = 0 };
            sceneLoaded = null;
            sceneUnloaded = null;
        }
    }
}
