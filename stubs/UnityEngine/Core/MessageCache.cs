// Stand-in for the engine's message lookup: finds Unity messages (Awake, Update...) by reflection, cached per type.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    /// <summary>
    /// Looks up engine message methods on a script type by reflection and caches the results. Get
    /// fills a Messages record once per type, walking from the type up its base classes and
    /// stopping at MonoBehaviour, ScriptableObject or Object. FindMessage caches by type, name and
    /// whether a value is given, and rechecks a cached one-parameter method against each new value.
    /// Invoke calls a found method, gives null when there is none, and logs any exception thrown
    /// inside instead of passing it on.
    /// </summary>
    internal static class MessageCache
    {
        internal sealed class Messages
        {
            public MethodInfo Awake, OnEnable, Start, Update, LateUpdate, FixedUpdate, OnGUI, OnDisable, OnDestroy;
            public MethodInfo OnApplicationQuit, OnApplicationPause, OnApplicationFocus;
            public MethodInfo OnPreCull, OnPreRender, OnPostRender;
        }

        private const BindingFlags cFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
        private static readonly Dictionary<Type, Messages> sCache = new Dictionary<Type, Messages>();
        private static readonly Dictionary<(Type, string, int), MethodInfo> sByName = new Dictionary<(Type, string, int), MethodInfo>();

        internal static Messages Get(Type type)
        {
            lock (sCache)
            {
                if (!sCache.TryGetValue(type, out Messages m))
                {
                    m = new Messages
                    {
                        Awake = Find(type, "Awake", 0),
                        OnEnable = Find(type, "OnEnable", 0),
                        Start = Find(type, "Start", 0),
                        Update = Find(type, "Update", 0),
                        LateUpdate = Find(type, "LateUpdate", 0),
                        FixedUpdate = Find(type, "FixedUpdate", 0),
                        OnGUI = Find(type, "OnGUI", 0),
                        OnDisable = Find(type, "OnDisable", 0),
                        OnDestroy = Find(type, "OnDestroy", 0),
                        OnApplicationQuit = Find(type, "OnApplicationQuit", 0),
                        OnApplicationPause = Find(type, "OnApplicationPause", 1),
                        OnApplicationFocus = Find(type, "OnApplicationFocus", 1),
                        OnPreCull = Find(type, "OnPreCull", 0),
                        OnPreRender = Find(type, "OnPreRender", 0),
                        OnPostRender = Find(type, "OnPostRender", 0),
                    };
                    sCache[type] = m;
                }
                return m;
            }
        }

        /// <summary>The most derived method of that name taking 'argCount' parameters, on any access level, below the engine's own classes.</summary>
        private static MethodInfo Find(Type type, string name, int argCount)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject) && t != typeof(Object); t = t.BaseType)
            {
                foreach (MethodInfo m in t.GetMethods(cFlags))
                {
                    if (m.Name == name && !m.IsGenericMethodDefinition && m.GetParameters().Length == argCount)
                    {
                        return m;
                    }
                }
            }
            return null;
        }

        /// <summary>For SendMessage/StartCoroutine(string): a method with no parameter or with one that accepts 'value'.</summary>
        internal static MethodInfo FindMessage(Type type, string name, object value)
        {
            int key = value == null ? 0 : 1;
            lock (sCache)
            {
                if (sByName.TryGetValue((type, name, key), out MethodInfo cached))
                {
                    if (cached == null || value == null || cached.GetParameters().Length == 0 || cached.GetParameters()[0].ParameterType.IsInstanceOfType(value))
                    {
                        return cached;
                    }
                }
                MethodInfo found = null;
                for (Type t = type; t != null && t != typeof(Object) && found == null; t = t.BaseType)
                {
                    foreach (MethodInfo m in t.GetMethods(cFlags))
                    {
                        if (m.Name != name || m.IsGenericMethodDefinition)
                        {
                            continue;
                        }
                        ParameterInfo[] ps = m.GetParameters();
                        if (ps.Length == 1 && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value)))
                        {
                            found = m;
                            break;
                        }
                        if (ps.Length == 0 && found == null)
                        {
                            found = m;
                        }
                    }
                }
                sByName[(type, name, key)] = found;
                return found;
            }
        }

        /// <summary>Calls a message; an exception thrown inside is logged and swallowed, as the engine does.</summary>
        internal static object Invoke(MethodInfo method, object target, object[] args)
        {
            if (method == null)
            {
                return null;
            }
            try
            {
                return method.Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, target as Object);
            }
            catch (Exception e)
            {
                Debug.LogException(e, target as Object);
            }
            return null;
        }
    }
}
