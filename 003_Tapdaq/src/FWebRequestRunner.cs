/*
 * Lazily creates one GameObject, kept across scene loads, whose component runs a coroutine per web
 * request. Each coroutine calls FWebRequest.Update once per frame until Update returns false after
 * the request leaves the Waiting state.
 */
using UnityEngine;
using System.Collections;

public class FWebRequestRunner : MonoBehaviour
{
    protected static FWebRequestRunner mInstance;

    public static FWebRequestRunner Instance
    {
        get
        {
            if (mInstance == null)
            {
                var go = new GameObject("WebRequestRunner");
                mInstance = go.AddComponent<FWebRequestRunner>();
                DontDestroyOnLoad(go);
            }
            return mInstance;
        }
    }

    public static void AddRequest(FWebRequest request)
    {
        Instance.StartCoroutine(WaitForRequest(request));
    }

    protected static IEnumerator WaitForRequest(FWebRequest request)
    {
        while (request.Update()) { yield return null; }
    }
}
