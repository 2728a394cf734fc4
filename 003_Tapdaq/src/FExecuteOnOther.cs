/*
 * Lets code outside a GameObject react to its destroy, enable and disable callbacks. The component
 * keeps one event per callback and raises it with its own GameObject when Unity calls OnDestroy,
 * OnEnable or OnDisable. The extension methods reach the component from any GameObject. They add
 * through GetOrCreateComponent and remove only through GetComponent, so a removal on an object
 * without the component does nothing and adds nothing.
 */
using System;
using UnityEngine;

public class FExecuteOnOther : MonoBehaviour
{
    protected event Action<GameObject> mOnDestroyEvent;
    protected event Action<GameObject> mOnEnableEvent;
    protected event Action<GameObject> mOnDisableEvent;

    public void AddOnDestroyEvent( Action<GameObject> func )
    {
        // Unsubscribing first means a delegate added twice is held and raised only once; removing
        // one that was never added has no effect.
        mOnDestroyEvent -= func;
        mOnDestroyEvent += func;
    }

    public void RemoveOnDestroyEvent( Action<GameObject> func )
    {
        mOnDestroyEvent -= func;
    }

    public void OnDestroy()
    {
        // With no subscribers the event is null, and invoking it would throw.
        if( mOnDestroyEvent != null )
        {
            mOnDestroyEvent( gameObject );
        }
    }

    public void AddOnEnableEvent( Action<GameObject> func )
    {
        mOnEnableEvent -= func;
        mOnEnableEvent += func;
    }

    public void RemoveOnEnableEvent( Action<GameObject> func )
    {
        mOnEnableEvent -= func;
    }

    public void OnEnable()
    {
        if( mOnEnableEvent != null )
        {
            mOnEnableEvent( gameObject );
        }
    }

    public void AddOnDisableEvent( Action<GameObject> func )
    {
        mOnDisableEvent -= func;
        mOnDisableEvent += func;
    }

    public void RemoveOnDisableEvent( Action<GameObject> func )
    {
        mOnDisableEvent -= func;
    }

    public void OnDisable()
    {
        if( mOnDisableEvent != null )
        {
            mOnDisableEvent( gameObject );
        }
    }
}

public static class FExecuteOnOtherExtensions
{
    /// <summary>
    /// All three add methods go through GetOrCreateComponent, so events registered on one object
    /// share the component it returns.
    /// </summary>
    public static void AddOnDestroyEvent( this GameObject go, Action<GameObject> func )
    {
        FExecuteOnOther execOnOther = go.GetOrCreateComponent<FExecuteOnOther>();
        execOnOther.AddOnDestroyEvent( func );
    }

    public static void RemoveOnDestroyEvent( this GameObject go, Action<GameObject> func )
    {
        FExecuteOnOther execOnOther = go.GetComponent<FExecuteOnOther>();
        if( execOnOther == null )
        {
            return;
        }

        execOnOther.RemoveOnDestroyEvent( func );
    }

    public static void AddOnEnableEvent( this GameObject go, Action<GameObject> func )
    {
        FExecuteOnOther execOnOther = go.GetOrCreateComponent<FExecuteOnOther>();
        execOnOther.AddOnEnableEvent( func );
    }

    public static void RemoveOnEnableEvent( this GameObject go, Action<GameObject> func )
    {
        FExecuteOnOther execOnOther = go.GetComponent<FExecuteOnOther>();
        if( execOnOther == null )
        {
            return;
        }

        execOnOther.RemoveOnEnableEvent( func );
    }

    public static void AddOnDisableEvent( this GameObject go, Action<GameObject> func )
    {
        FExecuteOnOther execOnOther = go.GetOrCreateComponent<FExecuteOnOther>();
        execOnOther.AddOnDisableEvent( func );
    }

    public static void RemoveOnDisableEvent( this GameObject go, Action<GameObject> func )
    {
        FExecuteOnOther execOnOther = go.GetComponent<FExecuteOnOther>();
        if( execOnOther == null )
        {
            return;
        }

        execOnOther.RemoveOnDisableEvent( func );
    }
}
