// Stand-in for UnityEngine.Object: the base of every engine object (names, destroy, find, instantiate).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Gives each engine object an instance ID and a weak entry in a shared list. Register prunes
    /// that list of collected or destroyed entries once it reaches a threshold, then sets the next
    /// threshold to twice the surviving count, never below 1024. Equality, == and the bool
    /// conversion treat a destroyed object as equal to null. Destroy hands the object to
    /// EngineLoop, while DestroyImmediate runs DestroyNow at once. Instantiate either copies a
    /// plain object member by member or clones a whole GameObject hierarchy, remaps references
    /// through the clone map and enters the clone into the scene.
    /// </summary>
    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public class Object
    {
        private static int sNextInstanceID = 1;
        private static readonly List<WeakReference<Object>> sAllObjects = new List<WeakReference<Object>>();
        private static int sCompactAt = 1024;

        internal int mInstanceID;
        internal bool mDestroyed;
        internal bool mDestroyPending;
        private string mName = "";

        public HideFlags hideFlags { get; set; }

        public Object()
        {
            mInstanceID = sNextInstanceID++;
            Register(this);
        }

        /// <summary>Gives a MemberwiseClone copy its own identity.</summary>
        internal void InitAsCopy()
        {
            mInstanceID = sNextInstanceID++;
            mDestroyed = false;
            mDestroyPending = false;
            Register(this);
        }

        private static void Register(Object obj)
        {
            lock (sAllObjects)
            {
                if (sAllObjects.Count >= sCompactAt)
                {
                    sAllObjects.RemoveAll(w => !w.TryGetTarget(out Object o) || o.mDestroyed);
                    sCompactAt = Math.Max(1024, sAllObjects.Count * 2);
                }
                sAllObjects.Add(new WeakReference<Object>(obj));
            }
        }

        /// <summary>Every object not yet destroyed (live, inactive and templates).</summary>
        internal static List<Object> AllObjects()
        {
            List<Object> result = new List<Object>();
            lock (sAllObjects)
            {
                foreach (WeakReference<Object> w in sAllObjects)
                {
                    if (w.TryGetTarget(out Object o) && !o.mDestroyed)
                    {
                        result.Add(o);
                    }
                }
            }
            return result;
        }

        internal static void ResetAll()
        {
            lock (sAllObjects)
            {
                foreach (WeakReference<Object> w in sAllObjects)
                {
                    if (w.TryGetTarget(out Object o))
                    {
                        o.mDestroyed = true;
                    }
                }
                sAllObjects.Clear();
                sCompactAt = 1024;
            }
        }

        internal virtual string GetName()
        {
            return mName;
        }

        internal virtual void SetName(string value)
        {
            mName = value;
        }

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        public int GetInstanceID()
        {
            return mInstanceID;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object))
            {
                return false;
            }
            return CompareObjects(this, o);
        }

        public override int GetHashCode()
        {
            return mInstanceID;
        }

        private static bool IsNullOrDead(Object o)
        {
            return ReferenceEquals(o, null) || o.mDestroyed;
        }

        private static bool CompareObjects(Object a, Object b)
        {
            bool aNull = IsNullOrDead(a);
            bool bNull = IsNullOrDead(b);
            if (aNull && bNull)
            {
                return true;
            }
            if (aNull || bNull)
            {
                return false;
            }
            return ReferenceEquals(a, b);
        }

        public static bool operator ==(Object a, Object b)
        {
            if (ReferenceEquals(a, b))
            {
                return true;
            }
            return CompareObjects(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsNullOrDead(exists);
        }

        // ---- destroy ----

        /// <summary>Destroys the object at the end of the frame.</summary>
        public static void Destroy(Object obj)
        {
            if (IsNullOrDead(obj))
            {
                return;
            }
            EngineLoop.ScheduleDestroy(obj, 0f);
        }

        public static void DestroyImmediate(Object obj)
        {
            if (IsNullOrDead(obj))
            {
                return;
            }
            obj.DestroyNow();
        }

        /// <summary>Runs the destruction itself; scene objects override to tell their components.</summary>
        internal virtual void DestroyNow()
        {
            mDestroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            if (IsNullOrDead(target))
            {
                return;
            }
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).gameObject;
            }
            if (go != null)
            {
                Transform root = go.transform;
                while (root.parent != null)
                {
                    root = root.parent;
                }
                root.gameObject.mDontDestroyOnLoad = true;
            }
        }

        // ---- find ----

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            return (T[])FindObjectsOfType(typeof(T));
        }

        /// <summary>Returns an array whose element type is 'type', so callers may cast it to T[].</summary>
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            if (typeof(Component).IsAssignableFrom(type) || type == typeof(GameObject) || type.IsInterface)
            {
                foreach (GameObject go in GameObject.sLiveObjects)
                {
                    if (go.mDestroyed || !go.activeInHierarchy)
                    {
                        continue;
                    }
                    if (type.IsInstanceOfType(go))
                    {
                        found.Add(go);
                    }
                    foreach (Component c in go.mComponents)
                    {
                        if (!c.mDestroyed && type.IsInstanceOfType(c))
                        {
                            found.Add(c);
                        }
                    }
                }
            }
            if (!typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject))
            {
                foreach (Object o in AllObjects())
                {
                    if (!(o is GameObject) && !(o is Component) && type.IsInstanceOfType(o))
                    {
                        found.Add(o);
                    }
                }
            }
            return ToTypedArray(found, type);
        }

        internal static Object[] ToTypedArray(List<Object> list, Type type)
        {
            Type elementType = typeof(Object).IsAssignableFrom(type) ? type : typeof(Object);
            Object[] result = (Object[])Array.CreateInstance(elementType, list.Count);
            for (int i = 0; i < list.Count; i++)
            {
                result[i] = list[i];
            }
            return result;
        }

        // ---- instantiate ----

        public static Object Instantiate(Object original)
        {
            return InstantiateCore(original, null, false, Vector3.zero, Quaternion.identity, null, false);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return InstantiateCore(original, null, true, position, rotation, null, false);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        private static Object InstantiateCore(Object original, Transform parent, bool setPose, Vector3 position, Quaternion rotation, object unused, bool worldSpace)
        {
            if (IsNullOrDead(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            GameObject sourceGO = original as GameObject;
            Component sourceComponent = original as Component;
            if (sourceComponent != null)
            {
                sourceGO = sourceComponent.gameObject;
            }
            if (sourceGO == null)
            {
                Object copy = (Object)original.MemberwiseClone();
                copy.InitAsCopy();
                copy.name = original.name + "(Clone)";
                Register(copy);
                return copy;
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>(ReferenceEqualityComparer.Instance);
            GameObject clone = GameObject.CloneHierarchy(sourceGO, map);
            clone.name = sourceGO.name + "(Clone)";
            GameObject.RemapClonedFields(map);
            if (parent != null)
            {
                clone.transform.SetParentNoActivate(parent, worldSpace);
            }
            if (setPose)
            {
                clone.transform.position = position;
                clone.transform.rotation = rotation;
            }
            clone.EnterScene();
            if (sourceComponent != null)
            {
                return map[sourceComponent];
            }
            return clone;
        }
    }
}
