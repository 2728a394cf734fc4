// Stand-in for UnityEngine.Component, Behaviour, MonoBehaviour and ScriptableObject (life cycle and coroutines).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject mGameObject;

        public GameObject gameObject
        {
            get { return mGameObject; }
        }

        public Transform transform
        {
            get { return mGameObject == null ? null : mGameObject.mTransform; }
        }

        internal override string GetName()
        {
            return mGameObject == null ? "" : mGameObject.name;
        }

        internal override void SetName(string value)
        {
            if (mGameObject != null)
            {
                mGameObject.name = value;
            }
        }

        public T GetComponent<T>()
        {
            return mGameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return mGameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return mGameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return mGameObject.GetComponentsInChildren<T>();
        }

        public T GetComponentInParent<T>()
        {
            return mGameObject.GetComponentInParent<T>();
        }

        /// <summary>Called when the owner becomes active in the hierarchy (or the component is added to an active owner).</summary>
        internal virtual void OnBecameActive()
        {
        }

        /// <summary>Called when the owner stops being active in the hierarchy.</summary>
        internal virtual void OnBecameInactive()
        {
        }

        /// <summary>Destroys this component now (OnDestroy for behaviours); the owner list is handled by the caller or here.</summary>
        internal virtual void DestroyComponentNow()
        {
            mDestroyed = true;
        }

        internal override void DestroyNow()
        {
            if (mDestroyed)
            {
                return;
            }
            if (this is Transform)
            {
                Debug.LogError("Destroying the transform component is not permitted. Destroy the GameObject instead.");
                return;
            }
            if (mGameObject != null && mGameObject.mActiveInHierarchy)
            {
                OnBecameInactive();
            }
            DestroyComponentNow();
            if (mGameObject != null)
            {
                mGameObject.mComponents.Remove(this);
            }
        }

        /// <summary>A shallow copy of this component with the engine's own bookkeeping reset.</summary>
        internal virtual Component CloneForInstantiate()
        {
            // A memberwise copy shares arrays, lists and object references with the original and
            // copies unserialized private fields too, unlike Unity's Instantiate, which copies
            // only serialized fields, gives arrays and lists their own copies and remaps
            // references inside the copied hierarchy.
            Component copy = (Component)MemberwiseClone();
            copy.InitAsCopy();
            copy.mGameObject = null;
            copy.ResetCloneState();
            return copy;
        }

        internal virtual void ResetCloneState()
        {
        }
    }

    public class Behaviour : Component
    {
        private bool mEnabled = true;

        public bool enabled
        {
            get { return mEnabled; }
            set
            {
                if (mEnabled == value)
                {
                    return;
                }
                mEnabled = value;
                OnEnabledChanged();
            }
        }

        public bool isActiveAndEnabled
        {
            get { return mEnabled && gameObject.activeInHierarchy; }
        }

        internal virtual void OnEnabledChanged()
        {
        }
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool mAwoken;
        internal bool mOnEnableCalled;
        internal bool mStarted;
        internal bool mStartQueued;
        internal MessageCache.Messages mMessages;

        internal MessageCache.Messages Messages
        {
            get
            {
                if (mMessages == null)
                {
                    mMessages = MessageCache.Get(GetType());
                }
                return mMessages;
            }
        }

        internal override void ResetCloneState()
        {
            mAwoken = false;
            mOnEnableCalled = false;
            mStarted = false;
            mStartQueued = false;
        }

        internal override void OnBecameActive()
        {
            if (!mAwoken)
            {
                mAwoken = true;
                EngineLoop.RegisterBehaviour(this);
                MessageCache.Invoke(Messages.Awake, this, null);
                if (mDestroyed || mGameObject == null || !mGameObject.mActiveInHierarchy)
                {
                    return;
                }
            }
            if (enabled && !mOnEnableCalled)
            {
                mOnEnableCalled = true;
                MessageCache.Invoke(Messages.OnEnable, this, null);
                EngineLoop.QueueStart(this);
            }
        }

        internal override void OnBecameInactive()
        {
            EngineLoop.StopCoroutinesOf(this);
            if (mOnEnableCalled)
            {
                mOnEnableCalled = false;
                MessageCache.Invoke(Messages.OnDisable, this, null);
            }
        }

        internal override void OnEnabledChanged()
        {
            if (mGameObject == null || !mGameObject.mActiveInHierarchy || !mAwoken || mDestroyed)
            {
                return;
            }
            if (enabled && !mOnEnableCalled)
            {
                mOnEnableCalled = true;
                MessageCache.Invoke(Messages.OnEnable, this, null);
                EngineLoop.QueueStart(this);
            }
            else if (!enabled && mOnEnableCalled)
            {
                mOnEnableCalled = false;
                MessageCache.Invoke(Messages.OnDisable, this, null);
            }
        }

        internal override void DestroyComponentNow()
        {
            if (mDestroyed)
            {
                return;
            }
            EngineLoop.StopCoroutinesOf(this);
            if (mOnEnableCalled)
            {
                mOnEnableCalled = false;
                MessageCache.Invoke(Messages.OnDisable, this, null);
            }
            if (mAwoken)
            {
                MessageCache.Invoke(Messages.OnDestroy, this, null);
            }
            mDestroyed = true;
            EngineLoop.UnregisterBehaviour(this);
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (mGameObject == null || !mGameObject.mActiveInHierarchy || mDestroyed)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
                return null;
            }
            return EngineLoop.StartCoroutine(this, routine, null);
        }

        public void StopCoroutine(Coroutine routine)
        {
            if (routine != null)
            {
                routine.Stop();
            }
        }

        public void StopAllCoroutines()
        {
            EngineLoop.StopCoroutinesOf(this);
        }

    }

    public class ScriptableObject : Object
    {
    }
}
