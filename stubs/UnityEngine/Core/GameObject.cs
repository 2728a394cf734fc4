// Stand-in for UnityEngine.GameObject: components, active flags, tags, lookups and cloning.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        /// <summary>Every GameObject of the live scene (not templates), in creation order.</summary>
        internal static readonly List<GameObject> sLiveObjects = new List<GameObject>();

        internal readonly List<Component> mComponents = new List<Component>();
        internal Transform mTransform;
        internal bool mActiveSelf = true;
        internal bool mActiveInHierarchy;
        internal bool mIsTemplate;
        internal bool mInLiveList;
        internal bool mDontDestroyOnLoad;
        internal int mSceneHandle;
        private string mGOName = "";

        /// <summary>
        /// This stub accepts any string as a tag, while Unity throws for a tag that is not defined
        /// in the project's tag list.
        /// </summary>
        public string tag { get; set; } = "Untagged";
        /// <summary>
        /// Any int is stored as the layer here, while Unity logs an error for a value outside 0 to
        /// 31.
        /// </summary>
        public int layer { get; set; }

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            mGOName = name ?? "";
            mTransform = new Transform();
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
            mSceneHandle = SceneManager.ActiveSceneHandle;
            EnterScene();
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type t in components)
            {
                AddComponent(t);
            }
        }

        /// <summary>A GameObject that starts out of the live scene (used for templates and clones).</summary>
        private GameObject(string name, bool template)
        {
            mGOName = name ?? "";
            mTransform = new Transform();
            mTransform.mGameObject = this;
            mComponents.Add(mTransform);
            mIsTemplate = template;
            mSceneHandle = SceneManager.ActiveSceneHandle;
        }

        internal static GameObject CreateOutOfScene(string name)
        {
            return new GameObject(name, true);
        }

        internal override string GetName()
        {
            return mGOName;
        }

        internal override void SetName(string value)
        {
            mGOName = value ?? "";
        }

        public Transform transform
        {
            get { return mTransform; }
        }

        public bool activeSelf
        {
            get { return mActiveSelf; }
        }

        public bool activeInHierarchy
        {
            get { return mActiveInHierarchy; }
        }

        public void SetActive(bool value)
        {
            if (mActiveSelf == value)
            {
                return;
            }
            mActiveSelf = value;
            RefreshActive();
        }

        // ---- scene membership and activation ----

        /// <summary>Puts this object (and its children) in the live scene unless it hangs under a template.</summary>
        internal void EnterScene()
        {
            Transform p = mTransform.mParent;
            mIsTemplate = p != null && p.mGameObject.mIsTemplate;
            SetTemplateRecursive(mIsTemplate);
            RefreshActive();
        }

        internal void SetTemplateRecursive(bool template)
        {
            mIsTemplate = template;
            if (!template && !mInLiveList && !mDestroyed)
            {
                sLiveObjects.Add(this);
                mInLiveList = true;
            }
            else if (template && mInLiveList)
            {
                sLiveObjects.Remove(this);
                mInLiveList = false;
            }
            foreach (Transform child in mTransform.mChildren)
            {
                child.mGameObject.SetTemplateRecursive(template);
            }
        }

        /// <summary>Recomputes activeInHierarchy here and below, sending Awake/OnEnable/OnDisable as it changes.</summary>
        internal void RefreshActive()
        {
            Transform p = mTransform.mParent;
            bool parentActive = p == null || p.mGameObject.mActiveInHierarchy;
            bool now = mActiveSelf && parentActive && !mIsTemplate && !mDestroyed;
            if (now != mActiveInHierarchy)
            {
                mActiveInHierarchy = now;
                Component[] comps = mComponents.ToArray();
                foreach (Component c in comps)
                {
                    if (now)
                    {
                        c.OnBecameActive();
                    }
                    else
                    {
                        c.OnBecameInactive();
                    }
                }
            }
            Transform[] children = mTransform.mChildren.ToArray();
            foreach (Transform child in children)
            {
                child.mGameObject.RefreshActive();
            }
        }

        internal override void DestroyNow()
        {
            if (mDestroyed)
            {
                return;
            }
            Transform[] children = mTransform.mChildren.ToArray();
            foreach (Transform child in children)
            {
                child.mGameObject.DestroyNow();
            }
            if (mActiveInHierarchy)
            {
                mActiveInHierarchy = false;
                foreach (Component c in mComponents.ToArray())
                {
                    c.OnBecameInactive();
                }
            }
            foreach (Component c in mComponents.ToArray())
            {
                c.DestroyComponentNow();
            }
            mComponents.Clear();
            if (mTransform.mParent != null)
            {
                mTransform.mParent.mChildren.Remove(mTransform);
                mTransform.mParent = null;
            }
            if (mInLiveList)
            {
                sLiveObjects.Remove(this);
                mInLiveList = false;
            }
            mTransform.mDestroyed = true;
            mDestroyed = true;
        }

        // ---- components ----

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        /// <summary>
        /// RequireComponent is honoured, but DisallowMultipleComponent is not checked, so a second
        /// copy of such a type is added here, while Unity refuses to add it.
        /// </summary>
        public Component AddComponent(Type componentType)
        {
            if (componentType == typeof(Transform))
            {
                return mTransform;
            }
            foreach (RequireComponent req in componentType.GetCustomAttributes(typeof(RequireComponent), true))
            {
                foreach (Type needed in new[] { req.m_Type0, req.m_Type1, req.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            Component c = (Component)Activator.CreateInstance(componentType, true);
            c.mGameObject = this;
            mComponents.Add(c);
            if (mActiveInHierarchy)
            {
                c.OnBecameActive();
            }
            return c;
        }

        internal void AttachClonedComponent(Component c)
        {
            c.mGameObject = this;
            mComponents.Add(c);
        }

        public T GetComponent<T>()
        {
            return (T)(object)GetComponent(typeof(T));
        }

        public Component GetComponent(Type type)
        {
            foreach (Component c in mComponents)
            {
                if (!c.mDestroyed && type.IsInstanceOfType(c))
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> result = new List<T>();
            CollectComponents(typeof(T), result);
            return result.ToArray();
        }

        private void CollectComponents<T>(Type type, List<T> into)
        {
            foreach (Component c in mComponents)
            {
                if (!c.mDestroyed && type.IsInstanceOfType(c))
                {
                    into.Add((T)(object)c);
                }
            }
        }

        public T GetComponentInChildren<T>()
        {
            return (T)(object)GetComponentInChildren(typeof(T), false);
        }

        private Component GetComponentInChildren(Type type, bool includeInactive)
        {
            if (includeInactive || mActiveInHierarchy || (mIsTemplate && mActiveSelf))
            {
                Component c = GetComponent(type);
                if (c != null)
                {
                    return c;
                }
            }
            foreach (Transform child in mTransform.mChildren)
            {
                Component c = child.mGameObject.GetComponentInChildren(type, includeInactive);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        public T[] GetComponentsInChildren<T>()
        {
            List<T> result = new List<T>();
            CollectInChildren(typeof(T), false, result);
            return result.ToArray();
        }

        public void GetComponentsInChildren<T>(List<T> result)
        {
            result.Clear();
            CollectInChildren(typeof(T), false, result);
        }

        private void CollectInChildren<T>(Type type, bool includeInactive, List<T> into)
        {
            if (!includeInactive && !mActiveInHierarchy && !mIsTemplate)
            {
                return;
            }
            if (!includeInactive && mIsTemplate && !mActiveSelf)
            {
                return;
            }
            CollectComponents(type, into);
            foreach (Transform child in mTransform.mChildren)
            {
                child.mGameObject.CollectInChildren(type, includeInactive, into);
            }
        }

        public T GetComponentInParent<T>()
        {
            return (T)(object)GetComponentInParent(typeof(T));
        }

        /// <summary>
        /// This stub searches parents whether or not they are active, while Unity's
        /// GetComponentInParent skips inactive objects unless includeInactive is true.
        /// </summary>
        public Component GetComponentInParent(Type type)
        {
            for (Transform t = mTransform; t != null; t = t.mParent)
            {
                Component c = t.mGameObject.GetComponent(type);
                if (c != null)
                {
                    return c;
                }
            }
            return null;
        }

        // ---- find ----

        /// <summary>Finds an active object by name, or by a path such as "Root/Child".</summary>
        public static GameObject Find(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (name.Contains("/"))
            {
                string path = name.TrimStart('/');
                int slash = path.IndexOf('/');
                string rootName = slash < 0 ? path : path.Substring(0, slash);
                foreach (GameObject go in sLiveObjects.ToArray())
                {
                    if (go.mTransform.mParent == null && go.mActiveInHierarchy && go.name == rootName)
                    {
                        if (slash < 0)
                        {
                            return go;
                        }
                        Transform found = go.mTransform.Find(path.Substring(slash + 1));
                        if (found != null && found.mGameObject.mActiveInHierarchy)
                        {
                            return found.mGameObject;
                        }
                    }
                }
                return null;
            }
            foreach (GameObject go in sLiveObjects)
            {
                if (go.mActiveInHierarchy && go.name == name)
                {
                    return go;
                }
            }
            return null;
        }

        // ---- messages ----

        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options)
        {
            bool received = BroadcastTo(methodName, parameter);
            if (!received && options == SendMessageOptions.RequireReceiver)
            {
                Debug.LogError("BroadcastMessage " + methodName + " has no receiver!");
            }
        }

        private bool BroadcastTo(string methodName, object parameter)
        {
            if (!mActiveInHierarchy)
            {
                return false;
            }
            bool received = SendToComponents(methodName, parameter);
            foreach (Transform child in mTransform.mChildren.ToArray())
            {
                received |= child.mGameObject.BroadcastTo(methodName, parameter);
            }
            return received;
        }

        private bool SendToComponents(string methodName, object value)
        {
            bool received = false;
            foreach (Component c in mComponents.ToArray())
            {
                if (c.mDestroyed || !(c is MonoBehaviour))
                {
                    continue;
                }
                MethodInfo m = MessageCache.FindMessage(c.GetType(), methodName, value);
                if (m == null)
                {
                    continue;
                }
                received = true;
                object[] args = m.GetParameters().Length == 0 ? null : new[] { value };
                MessageCache.Invoke(m, c, args);
            }
            return received;
        }

        // ---- cloning (Instantiate) ----

        /// <summary>Copies the hierarchy under 'source' out of the scene, recording each original -> clone in 'map'.</summary>
        internal static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject clone = CreateOutOfScene(source.name);
            clone.tag = source.tag;
            clone.layer = source.layer;
            clone.hideFlags = source.hideFlags;
            clone.mActiveSelf = source.mActiveSelf;
            map[source] = clone;
            map[source.mTransform] = clone.mTransform;
            clone.mTransform.CopyLocalFrom(source.mTransform);
            foreach (Component c in source.mComponents)
            {
                if (c is Transform || c.mDestroyed)
                {
                    continue;
                }
                Component copy = c.CloneForInstantiate();
                clone.AttachClonedComponent(copy);
                map[c] = copy;
            }
            foreach (Transform child in source.mTransform.mChildren)
            {
                GameObject childClone = CloneHierarchy(child.mGameObject, map);
                childClone.mTransform.mParent = clone.mTransform;
                clone.mTransform.mChildren.Add(childClone.mTransform);
            }
            return clone;
        }

        /// <summary>Points the cloned components' fields that referred inside the template at the clones.</summary>
        internal static void RemapClonedFields(Dictionary<Object, Object> map)
        {
            // This stub remaps every declared instance field, serialized or not, but only direct
            // references, arrays and List<> fields of Object types. Unity's Instantiate remaps
            // references held in serialized fields, including those inside nested serializable
            // classes, which this stub does not walk into.
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                Component copy = pair.Value as Component;
                if (copy == null || copy is Transform)
                {
                    continue;
                }
                for (Type t = copy.GetType(); t != null && t != typeof(Component); t = t.BaseType)
                {
                    if (t.Assembly == typeof(GameObject).Assembly && (t == typeof(MonoBehaviour) || t == typeof(Behaviour)))
                    {
                        break;
                    }
                    foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        RemapField(f, copy, map);
                    }
                }
            }
        }

        private static void RemapField(FieldInfo f, object target, Dictionary<Object, Object> map)
        {
            object value = f.GetValue(target);
            if (value == null)
            {
                return;
            }
            if (value is Object o)
            {
                if (map.TryGetValue(o, out Object mapped))
                {
                    f.SetValue(target, mapped);
                }
                return;
            }
            Type ft = value.GetType();
            if (ft.IsArray && typeof(Object).IsAssignableFrom(ft.GetElementType()))
            {
                Array src = (Array)value;
                Array copy = (Array)src.Clone();
                for (int i = 0; i < copy.Length; i++)
                {
                    Object e = copy.GetValue(i) as Object;
                    if (!ReferenceEquals(e, null) && map.TryGetValue(e, out Object mapped))
                    {
                        copy.SetValue(mapped, i);
                    }
                }
                f.SetValue(target, copy);
            }
            else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) && typeof(Object).IsAssignableFrom(ft.GetGenericArguments()[0]))
            {
                IList src = (IList)value;
                IList copy = (IList)Activator.CreateInstance(ft);
                foreach (object e in src)
                {
                    Object eo = e as Object;
                    if (!ReferenceEquals(eo, null) && map.TryGetValue(eo, out Object mapped))
                    {
                        copy.Add(mapped);
                    }
                    else
                    {
                        copy.Add(e);
                    }
                }
                f.SetValue(target, copy);
            }
        }
    }
}
