using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class FRaycaster {

	protected List<FRaycastResult> mRaycastResults = new List<FRaycastResult>();
	protected List<GameObject> mGOResults = new List<GameObject>();
	protected RaycastHit[] mHits;
	protected Ray mRay;
	protected bool mSort = true;
	protected int mLayerMask;

	public Func<Camera> GetCamera;

	//Construct with the appropriate layermask to do the raycast with
	public FRaycaster( int layerMask ) {
		mLayerMask = layerMask;
	}

	//returns the list of raycast hit results
	public List<FRaycastResult> RaycastResults {
		get {
			return mRaycastResults;
		}
	}

	//returns the list of gameobjects hit by the raycast
	public List<GameObject> GOResults {
		get {
			return mGOResults;
		}
	}

	//allows you to get or set the layermask to do the raycast with
	public int LayerMask {
		get {
			return mLayerMask;
		}
		set {
			mLayerMask = value;
		}
	}

	//Allows you to get or set whether the results should be sorted -- defaults to true
	public bool Sort {
		get {
			return mSort;
		}
		set {
			mSort = value;
		}
	}

	//Clears the built in lists
	protected virtual void ClearLists() {
		mRaycastResults.Clear();
		mGOResults.Clear();
	}

	//Override this in a subclass to do something when a GO is added to the results list
	protected virtual void AddGameObjectResult(GameObject go) {
		mGOResults.Add(go);
	}
		
	//Does the raycast itself.
	public void GetHits( Vector3 screenPoint ) {
		ClearLists();
		if (GetCamera == null) {
			return;
		}
		Camera cam = GetCamera();
		if (cam == null) {
			return;
		}

		//Creates our UnityEngine.Ray from our UnityEngine.Camera...
		Ray inputRay = cam.ScreenPointToRay( screenPoint );
		//..which we use to get all the hits in the given layers.
		mHits = Physics.RaycastAll( inputRay, 1000, mLayerMask );

		//we create intermediate FRaycastResult objects that can have additional custom info added to them.
		foreach( var hit in mHits ) {
			mRaycastResults.Add( new FRaycastResult( hit ) );
		}
			
		if( mSort ) {
			mRaycastResults.Sort();
		}
			
		//For each result in the FRaycastResults list, add it to the gameobject list.
		for (int i = 0; i < mRaycastResults.Count; ++i ) {
			AddGameObjectResult( mRaycastResults[i].Collider.gameObject );
		}
	}
}
