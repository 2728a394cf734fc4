/*
 * Hosts a persistent GameObject whose Update pumps a shared dispatcher and work queue every frame,
 * so other code can hand actions and coroutines to Unity's main thread. Init must run during play
 * before Start or WaitForUnityWebRequest is called, because both use Instance to start coroutines.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;
using UnityEngine.Networking;

public class FUnityServices : MonoBehaviour
{
	public static FUnityServices Instance;

	public static void Init()
	{
		// Outside play mode no object is created, and Instance stays null.
		if (Application.isPlaying)
		{
			GameObject go = new GameObject("zPluginUnityServices");
	
			UnityEngine.Object.DontDestroyOnLoad(go);
				
			Instance = go.AddComponent<FUnityServices>();
		}
	}
	
	protected static FDispatcher mDispatcher = new FDispatcher();
	protected static FWorkQueue mWorkQueue = new FWorkQueue(4);

	public static FDispatcher Dispatcher
	{
		get { return mDispatcher; }
	}
	
	public static FWorkQueue WorkQueue
	{
		get { return mWorkQueue; }
	}
	
	public void Update()
	{	
		mDispatcher.ExecutePendingActions(true);	
		mWorkQueue.Update();	
	}

	public static void ExecuteOnMainThread(Action action)
	{
		Dispatcher.Invoke(action);
	}
	
	public static void WaitForUnityWebRequest(UnityWebRequest uwr, Action<UnityWebRequest> onFinished)
	{
		Instance.StartCoroutine(DoWaitForUnityWebRequest(uwr, onFinished));
	}
	
	public static Coroutine Start(IEnumerator coroutine)
	{
		return Instance.StartCoroutine(coroutine);
	}
	
	protected static IEnumerator DoWaitForUnityWebRequest(UnityWebRequest uwr, Action<UnityWebRequest> onFinished)
	{
		uwr.SendWebRequest();

		// Polls once per frame; onFinished runs when the request completes or reports a network
		// error, so callers must check the result themselves.
		while (!uwr.isDone && !uwr.isNetworkError)
		{
            yield return null;
		}

		onFinished(uwr);
	}
}
