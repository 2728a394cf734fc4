/*
 * Caches loaded Unity assets by path and runs a queue of pending asset and bundle loads that a
 * caller advances by calling UpdateQueue. Each queued FQueuedAssetReqest moves through eState as
 * its bundle-create, resource or bundle-asset request completes, sharing an FAssetLoadResultUnion
 * with FAssetBundleManager. Finished assets go into mPreloadedResources, which holds a weak
 * reference plus an optional strong one per path. GetPreloadedAsset blocks, sleeping and polling a
 * queued request until it ends or times out, while GetPreloadedAssetAsync returns the in-flight
 * union for the caller to poll. All state is static and nothing here takes a lock.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Threading;

/// <summary>
/// Holds whichever async request is loading a path, the finished object, and the request that
/// claimed it; mOwner lets a second request handed the same union see that another one already owns
/// it.
/// </summary>
public class FAssetLoadResultUnion
{
	public AssetBundleCreateRequest mAssetBundleCreateRequest;
	public ResourceRequest mResourceRequest;
	public AssetBundleRequest mAssetBundleRequest;
	public UnityEngine.Object mLoadResult;
	public object mOwner;

	/// <summary>
	/// Builds a one-line debug summary of each non-null request's done flag and progress, skipping
	/// the null ones.
	/// </summary>
	public string GetStatusString()
	{
		string status = "status: ";
		if (mAssetBundleCreateRequest != null)
		{
			status += string.Format("abc: done:{0}, progress:{1} , ", mAssetBundleCreateRequest.isDone, mAssetBundleCreateRequest.progress);
		}
		if (mResourceRequest != null)
		{
			status += string.Format("rr: done:{0}, progress:{1} , ", mResourceRequest.isDone, mResourceRequest.progress);
		}
		if (mAssetBundleRequest != null)
		{
			status += string.Format("abr: done:{0}, progress:{1} , ", mAssetBundleRequest.isDone, mAssetBundleRequest.progress);
		}
		return status;
	}
}

/// <summary>
/// One queued load for a path or a bundle; Update advances State as requests complete, and Retry
/// starts over until Retries runs out.
/// </summary>
public class FQueuedAssetReqest
{
	public FQueuedAssetReqest(string path, bool aysnc)
	{
		State = eState.NotRequested;
		mPath = path;
		Async = aysnc;
		AsyncBundle = aysnc;
	}

	public void StartTimer() { }
	public double GetElapsed()	{
		return 0.0;
	}

	public void LogTime(int category)
	{
		
	}

	/// <summary>
	/// Marks this as a bundle-only load and starts reading the bundle from a local file; if the
	/// entry already has a request, nothing starts and State stays NotRequested.
	/// </summary>
	public void StartBundleRequest(FAssetBundleEntry entry)
	{
		BundleOnly = true;
		BundleEntry = entry;
		if (entry.mBundleRequest == null)
		{
			AssetBundleCreateRequest bundleReq = entry.PreLoadBundleFromLocalFileAsync();
			FAssetLoadResultUnion lr = new FAssetLoadResultUnion();
			lr.mAssetBundleCreateRequest = bundleReq;
			LoadResultUnion = lr ;
			State = eState.BundleRequestWaiting;
		}
	}

	public void MakeRequest()
	{
		if (this.Async) 
        {
			LoadResultUnion = null ;

            LoadResultUnion = FAssetBundleManager.GetAsync<UnityEngine.Object>(this.mPath);
			if (LoadResultUnion != null )
			{
				// The first request to receive this union claims it; any later request sharing it
				// becomes DupeRequest and is dropped by UpdateQueue.
				if (LoadResultUnion.mOwner == null )
				{
					LoadResultUnion.mOwner = this ;
				}
				if (LoadResultUnion.mOwner != this )
				{
					State = eState.DupeRequest ;
					return;				
				}
				// These checks run in order and later ones overwrite earlier ones, so a union with
				// both a result and a pending asset request ends in RequestedWaiting, and a
				// pending bundle-create loses to an asset request.
				if (LoadResultUnion.mLoadResult != null )
				{
					State = eState.Finished ;
				}				
				if (LoadResultUnion.mAssetBundleCreateRequest != null )
				{
					State = eState.BundleRequestWaiting ;
				}
				if (LoadResultUnion.mAssetBundleRequest != null || LoadResultUnion.mResourceRequest != null )
				{
					State = eState.RequestedWaiting ;
				}
			}
			else 
			{
				// No union came back, so the request stays NotRequested and UpdateQueue asks again
				// later, spending one retry each time.
				State = eState.NotRequested;
				Retries--;
				if (Retries <= 0)
				{
					State = eState.Failed;
				}
			}
		}
		else 
		{
			// The sync path loads immediately and writes into the existing union; a null result
			// only costs a retry.
			UnityEngine.Object result =  FAssetBundleManager.Get<UnityEngine.Object>(this.mPath);
			if (result != null)
			{
				LoadResultUnion.mLoadResult = result;
				State = eState.Finished;
			}
			else
			{
				Retries--;
				if (Retries <= 0)
				{
					State = eState.Failed;
				}
			}
		}
	}		


    /// <summary>
    /// True when nothing is in flight: no union at all, or a union with none of the three requests
    /// set, such as one that only carries a finished result.
    /// </summary>
    public bool AsyncFizzled()
	{
		if (LoadResultUnion == null )
		{
			return true;
		}
		if (LoadResultUnion.mAssetBundleCreateRequest == null && LoadResultUnion.mAssetBundleRequest == null && LoadResultUnion.mResourceRequest == null) 
        {
			return true;
		}
		return false;
	}

	/// <summary>
	/// Polls the current request and, when checkFizzled is set, first retries an empty union.
	/// UpdateQueue calls it each frame and GetPreloadedAsset calls it in its sleep loop.
	/// </summary>
	public void Update(bool checkFizzled)
	{
		if (State == eState.Failed)
		{
			return;
		}
		if (checkFizzled)
		{
			if (AsyncFizzled())
			{
				Retry();
				return;
			}
		}		
		
		if (LoadResultUnion == null )
		{
			return ;	
		}
		if (State == eState.BundleRequestWaiting)
		{
			if (LoadResultUnion.mAssetBundleCreateRequest != null)
			{
                
				// Completion is accepted either from isDone or from progress reaching exactly 1.
				if(LoadResultUnion.mAssetBundleCreateRequest.isDone || LoadResultUnion.mAssetBundleCreateRequest.progress == 1.0f)
				{
					if (LoadResultUnion.mAssetBundleCreateRequest.assetBundle != null)
					{
						if (BundleOnly)
						{
							State = eState.Finished;
							return;
						}
						// The bundle is now in memory, so a full load asks for the asset itself
						// with a fresh union; that usually moves State to RequestedWaiting,
						// letting the block below check it in this same call.
						LoadResultUnion = new FAssetLoadResultUnion();
						MakeRequest();
					}
					else 
					{
						Retry();
					}
				}
			}			
		}
					
		if (State == eState.RequestedWaiting)
		{
			if (LoadResultUnion.mResourceRequest != null)
			{
				if(LoadResultUnion.mResourceRequest.isDone || LoadResultUnion.mResourceRequest.progress == 1.0f)
				{
					// The asset is stored before the null check, so mLoadResult matches the value
					// State was decided on.
					LoadResultUnion.mLoadResult = LoadResultUnion.mResourceRequest.asset;
					if (LoadResultUnion.mResourceRequest.asset != null)
					{
						State = eState.Finished;
					}
					else 
					{
						Retry();
					}
                }
			}
			if (LoadResultUnion.mAssetBundleRequest != null)
			{
				if(LoadResultUnion.mAssetBundleRequest.isDone || LoadResultUnion.mAssetBundleRequest.progress == 1.0f)
				{
					LoadResultUnion.mLoadResult = LoadResultUnion.mAssetBundleRequest.asset;
					if (LoadResultUnion.mAssetBundleRequest.asset != null)
					{
						State = eState.Finished;
					}
					else 
					{
						Retry();						
					}					
				}
			}
		}
	}	

	/// <summary>
	/// Discards the current union and starts again, re-reading the bundle file for bundle-only
	/// loads; returns whether retries remain. Retries drops here and also in MakeRequest on a null
	/// union, so one retry can use two of the five.
	/// </summary>
	private bool Retry()
	{
		LoadResultUnion = new FAssetLoadResultUnion();
		if (BundleOnly && BundleEntry != null)
		{
			// The entry's request is cleared first so the preload call starts a new one.
			BundleEntry.mBundleRequest = null;
			LoadResultUnion.mAssetBundleCreateRequest = BundleEntry.PreLoadBundleFromLocalFileAsync();
		}
		else
			MakeRequest();
		Retries--;
		if (Retries == 0)
		{
			State = eState.Failed;
			return false;
		}
		return true;
	}

	public string mPath;
	
	public enum eState
	{
		NotRequested,
		BundleRequestWaiting,
		RequestedWaiting,
		Finished,
		Failed,		
		DupeRequest,
	}

	public eState State;

    public bool BundleOnly;
    public FAssetBundleEntry BundleEntry;

	/// <summary>
	/// Budget shared by MakeRequest and Retry.
	/// </summary>
	public int Retries = 5;
	
	/// <summary>
	/// The initializer gives the sync path in MakeRequest a union to write into.
	/// </summary>
	public FAssetLoadResultUnion LoadResultUnion = new FAssetLoadResultUnion();	
	public bool Async;	
    public bool AsyncBundle;

}

public class FAssetPreloader
{

	/// <summary>
	/// Pairs a weak reference with an optional strong one: with the strong one set the cached
	/// object stays in memory, without it the object can be collected and the entry then reads as
	/// empty. JITMaxCache forces the strong reference on.
	/// </summary>
	class MultiRef
	{
		public System.WeakReference mWeakRef;
		public object mDirectRef;
		public bool mKeepAlive;
		public MultiRef(object obj, bool keepAlive)
		{
			mWeakRef = new System.WeakReference(obj, false);
			if (FConfigCore.JITMaxCache)
				keepAlive = true;

			if (keepAlive)
			{
				mDirectRef = obj;
			}
			else 
			{
				mDirectRef = null;
			}
		}

		public void UpdateRef(object obj)
		{
			mWeakRef = new System.WeakReference(obj, false);
			if (mKeepAlive)
				mDirectRef = obj;
			else
				mDirectRef = null;
		}

		/// <summary>
		/// Copies the weak target into the strong slot; if the object was already collected, that
		/// is null.
		/// </summary>
		public void UpgradeToDirectRef()
		{
			mDirectRef = true; // force touch
			mDirectRef = mWeakRef.Target;			
		}

		public void ClearDirectRef()
		{
			mDirectRef = null;
		}

		public bool IsAlive()
		{
			return mWeakRef.IsAlive;
		}

		/// <summary>
		/// Returns null when the object was collected or is not a T.
		/// </summary>
		public T GetRef<T>() where T:class
		{
			if (!IsAlive())
				return null;
			T result;
			result = mWeakRef.Target as T;
			return result;
		}
	}

	/// <summary>
	/// Nothing here removes entries; a dead one is refilled in place by SetPreloaded.
	/// </summary>
	static Dictionary<string, MultiRef> mPreloadedResources = new Dictionary<string, MultiRef>();
	
	/// <summary>
	/// Pending loads in insertion order; UpdateQueue only ever starts the first two entries.
	/// </summary>
	static List<FQueuedAssetReqest> mPreloadQueue = new List<FQueuedAssetReqest>();
	
	public static bool Log = false ;

	public static bool AppInitFinished = false;
	
	/// <summary>
	/// Advances every request, moves finished assets into the cache and registers finished bundles,
	/// drops finished, failed and duplicate requests, then starts at most one new request.
	/// </summary>
	public static void UpdateQueue()
	{
		if (!FConfigCore.AssetJITPreload)
			return;

		if (FConfigCore.JITLog)
			Log = true;
		else 
			Log = false;

		// Removals are applied after the loop so indices stay valid while iterating.
		List<FQueuedAssetReqest> removals = null;
		
		for (int i=0; i<mPreloadQueue.Count; i++)
		{
			FQueuedAssetReqest qr = mPreloadQueue[i];


			qr.Update(false);
			
			if (qr.State == FQueuedAssetReqest.eState.Finished )
			{
				// loaded item
				if (qr.LoadResultUnion.mLoadResult != null )
				{
					RegisterLoaded(qr.mPath, qr.LoadResultUnion.mLoadResult, true);
					if (removals == null)
						removals = new List<FQueuedAssetReqest>();
					removals.Add(qr);
				}
								
				
				// loaded bundle
				if (qr.BundleOnly)
				{
	                if (qr.BundleEntry != null)
	                {
						FAssetBundleManager.RegisterAsyncBundle(qr.BundleEntry);
	                }
					if (removals == null)
						removals = new List<FQueuedAssetReqest>();
					removals.Add(qr);
				}				
			}
			if (qr.State == FQueuedAssetReqest.eState.DupeRequest || qr.State == FQueuedAssetReqest.eState.Failed)
			{
				if (removals == null)
					removals = new List<FQueuedAssetReqest>();
				removals.Add(qr);
			}
		}			
		
		if (removals != null)
		{
			for (int i=0; i<removals.Count; i++)
			{
				mPreloadQueue.Remove(removals[i]);
			}
		}
		
		// Only indices 0 and 1 are examined: the first NotRequested one is started and the method
		// returns, and reaching index 1 without one also returns. For example, a queue of
		// RequestedWaiting, RequestedWaiting, NotRequested starts nothing this call.
		for (int i=0; i<mPreloadQueue.Count; i++)
		{
			FQueuedAssetReqest qr = mPreloadQueue[i];
			
			if (qr.State == FQueuedAssetReqest.eState.NotRequested)
			{
				qr.MakeRequest();
				return;
			}
			if (i > 0)
				return;
		}		
	}
	
	public static void ClearRecords()
	{
		mPreloadQueue.Clear();
	}
	
	public static int GetQueueLength()
	{
		if (mPreloadQueue == null)
			return 0;
		
		return mPreloadQueue.Count;
	}

	/// <summary>
	/// Returns a cached asset, or blocks the calling thread until its queued request finishes,
	/// fails or times out; a path that is neither cached nor queued returns null at once.
	/// </summary>
	public static UnityEngine.Object GetPreloadedAsset(string path)
	{
		UnityEngine.Object result = GetPreloaded(path);
		if (result != null )
			return result;
		
		// JIT - if it's not preloaded.. wait for it in the queue
        int timeoutCount = FConfigCore.JITTimeoutCount;

		FQueuedAssetReqest qr = GetFromQueue(path);
		
		int waitCount = 0 ;
		int logCount = 51 ;
		// Only the two waiting states loop, so a queued request still NotRequested returns null
		// without waiting.
		while ( 
			qr != null 
		    && 
			(
			     qr.State == FQueuedAssetReqest.eState.BundleRequestWaiting 
			  || qr.State == FQueuedAssetReqest.eState.RequestedWaiting
			)		
		)
		{
		    if (FConfigCore.DontWaitOnAsyncLoading)
		        break;
            Log = true;
			// The wait is bounded by JITTimeoutCount polls of at least 5 ms each; a count of 200
			// means about a second, after which the request is marked Failed and UpdateQueue drops
			// it.
			if (waitCount > timeoutCount )
			{
				qr.State = FQueuedAssetReqest.eState.Failed;
				break;
			}
			if (Log)
			{
				logCount++;
                
				if (logCount > 50)
				{
					logCount = 0 ;
				}
			}
			waitCount++;
            Thread.Sleep(5);
			qr.Update(true);
			if (qr.State == FQueuedAssetReqest.eState.Failed)
				return null;
			// A duplicate shares its union with the owning request, so the wait switches to
			// polling the owner.
			if (qr.State == FQueuedAssetReqest.eState.DupeRequest && qr.LoadResultUnion != null  )
			{
				qr = qr.LoadResultUnion.mOwner as FQueuedAssetReqest ;
			}
		}
		
		if (qr != null && qr.State == FQueuedAssetReqest.eState.Finished && qr.LoadResultUnion != null )
		{
			return qr.LoadResultUnion.mLoadResult;
		}
		
		return null;
	}


	/// <summary>
	/// Non-blocking form: a cached asset comes back wrapped in a new union, a queued request
	/// returns its live union for the caller to poll, and failed, idle or unqueued paths give null.
	/// </summary>
	public static FAssetLoadResultUnion GetPreloadedAssetAsync(string path)
	{
		UnityEngine.Object result = GetPreloaded(path);
		if (result != null )
		{
			return new FAssetLoadResultUnion { mLoadResult = result } ;
		}
		// JIT - if it's not preloaded.. wait for it in the queue
		FQueuedAssetReqest qr = GetFromQueue(path);
		if (qr != null)
		{
			if(qr.State == FQueuedAssetReqest.eState.Failed)
			{
				return null;
			}
			if (qr.AsyncFizzled())
			{
				return null;
			}
			return qr.LoadResultUnion;
		}

		return null;		
	}
	
	public static void RegisterLoaded(string path, UnityEngine.Object loaded, bool preloaded)
	{
		SetPreloaded(path, loaded, preloaded);
	}
	
	static int HackDepth = 0;
	/// <summary>
	/// Loads synchronously through FAssetBundleManager and caches the result with a strong
	/// reference, with HackDepth set to 1 around the load; a cached hit returns before loading.
	/// </summary>
	public static UnityEngine.Object PreloadAssetInternal(string path)
	{
		HackDepth = 1;
		UnityEngine.Object result = GetPreloaded(path);
		if (result != null )
			return result;
		
		result = FAssetBundleManager.Get<UnityEngine.Object>(path);
		SetPreloaded(path, result, true );
		HackDepth = 0;
		return result;
	}
	
	/// <summary>
	/// Same as PreloadAssetInternal without HackDepth; a null load result is still stored.
	/// </summary>
	public static UnityEngine.Object PreloadAsset(string path)
	{
		UnityEngine.Object result = GetPreloaded(path);
		if (result != null )
			return result;
		
		result = FAssetBundleManager.Get<UnityEngine.Object>(path);
		SetPreloaded(path, result, true );
		return result;
	}

	/// <summary>
	/// Linear search by exact path that returns the first match.
	/// </summary>
	public static FQueuedAssetReqest GetFromQueue(string path)
	{
		for (int i=0; i<mPreloadQueue.Count; i++)
		{
			if (mPreloadQueue[i].mPath == path)
			{
				return mPreloadQueue[i];
			}
		}
		return null;		
	}
	

	/// <summary>
	/// Adds a request only when the path is neither cached nor queued, so repeated calls do
	/// nothing; an existing request keeps its own async flag.
	/// </summary>
	public static void QueuePreloadAsset(string path, bool async)
	{
		UnityEngine.Object result = GetPreloaded(path);
		if (result != null )
		{	
			return;
		}
		
		FQueuedAssetReqest qr = GetFromQueue(path);
		if (qr == null )
		{	
			qr = new FQueuedAssetReqest(path, async);
			mPreloadQueue.Add(qr);
		}
	}	
	
	/// <summary>
	/// Queues a bundle-only load unless the entry already has a bundle request; the queue is not
	/// searched for a matching request.
	/// </summary>
	public static void QueuePreloadAssetBundle(FAssetBundleEntry entry)
	{
		string path = string.Empty;
		
		if (entry.mBundleRequest != null)
		{
			return;
		}
		
		FQueuedAssetReqest qr = new FQueuedAssetReqest(path, true);
        qr.StartBundleRequest(entry);
		
		mPreloadQueue.Add(qr);
		
	}

    /// <summary>
    /// Drops every strong reference so cached objects become collectable; the entries stay and read
    /// as empty once their objects are collected.
    /// </summary>
    public static void ClearMultiRefs()
    {
        var e = mPreloadedResources.GetEnumerator();
        while (e.MoveNext())
        {
            e.Current.Value.ClearDirectRef();
        }
    }

	
	/// <summary>
	/// Returns the cached object while its weak target is alive, otherwise null.
	/// </summary>
	private static UnityEngine.Object GetPreloaded(string path)
	{
		MultiRef mr;
		if (mPreloadedResources.TryGetValue(path, out mr))
        {
			if (mr.mWeakRef.IsAlive)
			{	
				var o = mr.mWeakRef.Target as UnityEngine.Object ;
				return o ;
			}
		}
		return null; ;
	}

	/// <summary>
	/// A live entry is kept unchanged, so the first object loaded for a path wins; a dead entry is
	/// refilled and, for preloads, pinned with a strong reference, and a new entry is pinned when
	/// preloaded is true.
	/// </summary>
	private static void SetPreloaded(string path, UnityEngine.Object obj, bool preloaded)
	{
		MultiRef mr;
		if ( mPreloadedResources.TryGetValue(path, out mr))
        {
			if (!mr.mWeakRef.IsAlive)
			{
				mr.UpdateRef(obj);
				if (preloaded)
					mr.UpgradeToDirectRef();
            }
		}
		else
		{
			bool keepAlive = preloaded;
			mr = new MultiRef(obj, keepAlive);
			
            mPreloadedResources[path] = mr ;
		}
	}
}
