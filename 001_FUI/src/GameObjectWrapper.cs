/*
 * Wraps one Unity GameObject, either used as given or cloned from a source such as an asset-bundle
 * prefab. It drives the object's animation through an FAnimRunner component or its Animators, and
 * also its transform and a fade-out component. Destruction is deferred: Dispose and the finalizer
 * hand the wrapper to FDelayedDestroyQueue, and DelayedDispose destroys the object and clears the
 * reference. Most members use the wrapped object directly, so it must be set and not yet
 * destroyed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GameObjectWrapper: IDelayedDispose
{
	protected GameObject mGameObject;
	protected GameObject mBasePrefab;
	protected FAnimDef mAnimDef;
	protected bool mAttachedToWorld;
	protected float mAnimSpeed=1.0f;
	
	public GameObjectWrapper()
	{
	}
	
	/// <summary>
	/// Loads the prefab by name and wraps a clone of it at the origin, keeping the prefab itself as
	/// BasePrefab.
	/// </summary>
	public GameObjectWrapper(string prefabName)
		: this()
	{
		mBasePrefab=FAssetBundleManager.Get<GameObject>(prefabName);
		SetGameObject(mBasePrefab,true);
	}
	
	public GameObjectWrapper(GameObject gameObj,bool clone=false,GameObject basePrefab=null,Vector3 pos=default(Vector3))
		: this()
	{
		// basePrefab is stored as passed, even when null, whatever object is wrapped.
		SetGameObject(gameObj,clone,pos);
		mBasePrefab=basePrefab;
	}
	
	public FAnimDef AnimDef
	{
		get {return mAnimDef;}
		set {mAnimDef=value;}
	}
	
	public GameObject GO
	{
		get {return(mGameObject);}
	}
	
	public GameObject BasePrefab
	{
		get {return(mBasePrefab);}
	}
	
	public bool AttachedToWorld
	{
		get {return(mAttachedToWorld);}
		set {mAttachedToWorld=value;}
	}
	
	public float AnimSpeed
	{
		get {return(mAnimSpeed);}
	}
	
	public Vector3 Position
	{
		get {return(mGameObject.transform.position);}
		set {SetPosition(value);}
	}
	
	~GameObjectWrapper()
	{
		InternalDispose();
	}
	
	public void SetGameObject(GameObject gameObj,bool clone=false,Vector3 pos=default(Vector3))
	{
		if(clone)
		{
			mGameObject=gameObj.Clone(pos);
		}
		else
		{
			mGameObject=gameObj;
		}
	}
	
	//-------------------------------------------------------------------
	public void Dispose()
	{
		InternalDispose();
		// Stops the finalizer from queuing this wrapper a second time once Dispose has queued it.
		GC.SuppressFinalize(this);
	}
	
	//-------------------------------------------------------------------
	protected void InternalDispose()
	{
		FDelayedDestroyQueue.RequestDelayedDispose(this,false);
	}
	
	//-------------------------------------------------------------------
	public virtual void DelayedDispose()
	{
		// After the field is set to null, GetStringDetails returns an empty string and
		// GetCurrentAnimTypeID returns -1.
		UnityEngine.Object.Destroy(mGameObject);
		mGameObject=null;
	}
	
	//-------------------------------------------------------------------
	public float GetAnimLength(string name,bool recursive)
	{
		float length=mGameObject.GetAnimLength(name,1.0f);
		return(length);
	}
	
	//-------------------------------------------------------------------
	public void SetAnimSpeed(float speed,bool recursive)
	{
		mAnimSpeed=speed;
		mGameObject.SetAnimSpeed(speed);
	}
	
	//-------------------------------------------------------------------
	public FAnimState PlayAnimType(int animType,int optionalAnimEntryIndex,float animSpeed,int actionID,bool recursive,IAnimTagResponder responder)
	{
		// Without an AnimDef nothing plays, null is returned and AnimSpeed keeps its old value.
		if(mAnimDef==null)
		{
			return(null);
		}
		
		mAnimSpeed=animSpeed;
			
		FAnimRunner runner=mGameObject.GetComponent<FAnimRunner>();
		// The runner is added on first use and given the AnimDef only then, so a runner that
		// already exists keeps the AnimDef it was created with.
		if(runner==null)
		{
			runner=mGameObject.AddComponent<FAnimRunner>();
			runner.AnimDef=mAnimDef;
		}
	
		runner.TagResponder=responder;
		return(runner.PlayAnim(animType,optionalAnimEntryIndex,animSpeed,actionID));
	}
	
	//-------------------------------------------------------------------
	public float PlayAnim(string name,bool recursive)
	{
		float length=mGameObject.PlayAnim(name,1.0f);
		return(length);
	}

	//-------------------------------------------------------------------
	public void SetAnimatorBool(string paramName,bool paramValue,bool recursive=true)
	{
		// GetComponentsInChildren searches the object itself and its descendants (active ones by
		// default), so every such Animator gets the same parameter.
		Animator[] animators=mGameObject.GetComponentsInChildren<Animator>();
		for(int i=0;i<animators.Length;i++)
		{
			animators[i].SetBool(paramName,paramValue);
		}
	}
	
	//-------------------------------------------------------------------
	public void SetAnimatorFloat(string paramName,float paramValue,bool recursive=true)
	{
		Animator[] animators=mGameObject.GetComponentsInChildren<Animator>();
		for(int i=0;i<animators.Length;i++)
		{
			animators[i].SetFloat(paramName,paramValue);
		}
	}
	
	//-------------------------------------------------------------------
	public void SetAnimatorInt(string paramName,int paramValue,bool recursive=true)
	{
		Animator[] animators=mGameObject.GetComponentsInChildren<Animator>();
		for(int i=0;i<animators.Length;i++)
		{
			animators[i].SetInteger(paramName,paramValue);
		}
	}
	
	//-------------------------------------------------------------------
	public void SetPosition(Vector3 p)
	{
		mGameObject.transform.position=p;
	}

	//-------------------------------------------------------------------
	public void SetRotation(Quaternion q)
	{
		mGameObject.transform.rotation=q;
	}
	
	//-------------------------------------------------------------------
	public string GetStringDetails()
	{
		if(mGameObject==null)
		{
			return(string.Empty);
		}	
		
		return(mGameObject.name);
	}

	//--------------------------------------------------------------------
	public int GetCurrentAnimTypeID()
	{
		// -1 means there is no wrapped object or no FAnimRunner yet, for example before the first
		// PlayAnimType call.
		if(mGameObject==null)
		{
			return -1;
		}
		
		FAnimRunner animRunner=mGameObject.GetComponent<FAnimRunner>();
		if(animRunner==null)
		{
			return -1;
		}
		
		return(animRunner.GetCurrentAnimTypeID());
	}
	
	//--------------------------------------------------------------------
	public int GetCurrentAnimActionID()
	{
		FAnimRunner animRunner=mGameObject.GetComponent<FAnimRunner>();
		if(animRunner==null)
		{
			return -1;
		}
		return(animRunner.GetCurrentAnimActionID());
	}
	
	//--------------------------------------------------------------------
	public void SetCurrentAnimActionID(int actionID)
	{
		FAnimRunner animRunner=mGameObject.GetComponent<FAnimRunner>();
		if(animRunner!=null)
		{
			animRunner.SetCurrentAnimActionID(actionID);
		}
	}
	
	//-------------------------------------------------------------------
	public void BeginFadeLifespan(float delaySeconds,float fadeSeconds,float lingerSeconds)
	{
		if(GO==null)
		{
			return;
		}
		
		// Adds a new FFadeLifespan on every call and copies the three times to it right after
		// adding it.
		FFadeLifespan fadeLifespan=GO.AddComponent<FFadeLifespan>();
		fadeLifespan.FadeDelay=delaySeconds;
		fadeLifespan.FadeTime=fadeSeconds;
		fadeLifespan.Linger=lingerSeconds;
	}

//--------------------------------------------------------------------
	protected IEnumerator DoLifespan(float timeInSeconds)
	{
		// WaitForSeconds waits in scaled game time; after that the wrapper is disposed through the
		// delayed queue.
		yield return new WaitForSeconds(timeInSeconds);
		Dispose();
	}

//--------------------------------------------------------------------
	public void SetForward(Vector3 f)
	{
		// Turns the object about the world up axis only. Vector3.Angle gives 0..180 degrees, and
		// the sign of f's x part chooses the direction. For example, f = (1,0,0) gives 90, f =
		// (-1,0,0) gives -90, and f = (0,0,-1) gives 180 because Mathf.Sign(0) is 1.
		float angle=Vector3.Angle(Vector3.forward,f);
    	float sign=Mathf.Sign(Vector3.Dot(f,Vector3.right));
    	float signedAngle=angle*sign;
		
    	SetRotation(Quaternion.AngleAxis(signedAngle,Vector3.up));
	}
	
	//-------------------------------------------------------------------
	public void Rotate(float x,float y,float z)
	{
		mGameObject.transform.Rotate(x,y,z);
	}
	
	//-------------------------------------------------------------------
	public void Rotate(Vector3 rotate,float modifier)
	{
		// Each Euler component is scaled by the modifier: (0, 90, 0) with modifier 0.5 turns 45
		// degrees about the local y axis.
		mGameObject.transform.Rotate(rotate.x*modifier,rotate.y*modifier,rotate.z*modifier);
	}
	
}
