/*
 * Keeps a capped, oldest-first list of debris GameObjects on one persistent tracker object. Init
 * must run first, and before it every static call returns without doing anything. AddItem appends
 * an object and hooks RemoveItem to its destroy event. CheckCap fades out the oldest entries once
 * the cap is exceeded, Update destroys tracked objects that have fallen below y = -500, and
 * ClearAll fades or destroys everything. The linked list keeps insertion order while the hash set
 * gives a quick duplicate check, so both must hold the same objects.
 */
using System.Collections.Generic;
using TorneVik;
using UnityEngine;

public class FDebrisTracker : MonoBehaviour
{
    protected LinkedList<GameObject> mItems = new LinkedList<GameObject>();
    protected HashSet<GameObject> mItemSet = new HashSet<GameObject>();
    protected static FDebrisTracker mInstance;

    protected int mItemCap;

    protected const float cFadeTime = 0.2f;

    public static FDebrisTracker Instance
    {
        get { return mInstance; }
    }

    /// <summary>
    /// DontDestroyOnLoad keeps the tracker alive across scene loads. Calling Init again replaces
    /// mInstance with a new tracker.
    /// </summary>
    public static void Init(int itemCap)
    {
        GameObject go = new GameObject("zzzDebrisTracker");
        mInstance = go.AddComponent<FDebrisTracker>();
        UnityEngine.Object.DontDestroyOnLoad(go);
        mInstance.mItemCap = itemCap;
    }

    public static void AddItem(GameObject item)
    {
        if(mInstance == null)
        {
            return;
        }

        // An object that is already tracked is ignored, so it is neither counted twice against the
        // cap nor hooked twice.
        if(mInstance.mItemSet.Contains(item))
        {
            return;
        }

        mInstance.mItems.AddLast(item);
        mInstance.mItemSet.Add(item);
        item.AddOnDestroyEvent(RemoveItem);

        mInstance.CheckCap();
    }

    public static void RemoveItem(GameObject item)
    {
        if (mInstance == null)
        {
            return;
        }

        mInstance.mItems.Remove(item);
        mInstance.mItemSet.Remove(item);
        item.RemoveOnDestroyEvent(RemoveItem);
    }

    public static void ClearAll(bool fadeOut)
    {
        if(mInstance == null)
        {
            return;
        }

        // This loop does not remove entries from mItems or mItemSet.
        foreach(GameObject go in mInstance.mItems)
        {
            if(fadeOut)
            {
                go.FadeLifespan(0f, cFadeTime);
            }
            else
            {
                UnityEngine.Object.Destroy(go);
            }
        }
    }

    protected void CheckCap()
    {
        // Removes entries from the front, where the oldest are, until the count is back at the
        // cap. With a cap of 3, adding a fourth object fades the first over cFadeTime and drops it
        // from both collections. A cap of 0 or less empties the list on every add.
        while(mItems.Count > mItemCap)
        {
            GameObject go = FCoreUtil.First(mItems);
            // An entry may already be destroyed. It is still removed from both collections, and
            // only the fade is skipped.
            if(go != null)
            {
                go.FadeLifespan(0f, cFadeTime);
            }

            mItemSet.Remove(FCoreUtil.First(mItems));
            mItems.RemoveFirst();
        }
    }

    /// <summary>
    /// Unhooks RemoveItem from every surviving item, so destroying them later no longer calls back
    /// into the tracker.
    /// </summary>
    protected void OnDestroy()
    {
        foreach(GameObject go in mItems)
        {
            if(go == null)
            {
                continue;
            }

            go.RemoveOnDestroyEvent(RemoveItem);
        }
    }

    void Update()
    {
        if (mInstance == null)
            return;

        List<GameObject> badObjects = null;
        // Matches are collected first and destroyed after the loop, and the list is allocated only
        // when some object is below -500.
        foreach (GameObject go in mInstance.mItems)
        {
            if (go != null)
            {
                if (go.transform.position.y < -500f)
                {
                    if (badObjects == null)
                        badObjects = new List<GameObject>();

                    badObjects.Add(go);
                }
            }
        }

        if (badObjects != null)
        {
            foreach (GameObject go in badObjects)
            {
                Destroy(go);
            }
        }
    }
}
