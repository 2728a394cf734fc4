using System;
using System.Diagnostics;
using System.Collections.Generic;
using UnityEngine;

public class FRenderLayer                                                          //A class that wraps a Mesh and renders a portion of the stage (one material for now)
{
    protected GameObject mGameObject;                                              //The GameObject to which we will add all our MeshRendering components
    protected Transform mTransform;                                                //Reference for the transform of the gameObject
    protected FStage mStage;                                                       //The stage which the RenderLayer belongs to

    protected int mDepth = -1;                                                     //The depth of the renderLayer.
                                                                                   //Used a lot by inherited classes to update the renderQueue

    protected bool mNeedsRecalculateBoundsIfTransformed = false;
    public int BatchIndex = 0;                                              //Used by the renderer to estimate if the render layer can be batched with other render layers

    protected bool mOpen;                                                          //Is the renderLayer open for modifications

    public int LastFrameEdited = -1;
    public int LastFrameRendered = -1;
    public int LastFrameAccessed = -1;                           //For unloading atlases when we are done with the associated renderlayers

    public bool Destroyed;
    public bool IsInOldList;
    public bool mLayerDirty;
    public bool mLayerDirtyHoldOneFrame;
    public List<FNode> mBoundNodes = new List<FNode>();

    //for root motion
    public bool UseRootMotion;
    public FNode RootMotionParent;
    public float RootMotionBakedRotation;
    public Vector3 RootMotionPosition = Vector3.zero;
    public Vector3 RootMotionBakedCentering = Vector3.zero;
    public Vector2 RootMotionBakedScale = Vector2.one;

    public bool SortingDirty;
    public bool ShouldSortByZ;
    public int mGeneration;
    public bool mLayerMeshDirty;

    //Debug
    public static int DebugStat_RLCreated = 0;
    public static int DebugStat_RLDestoryed = 0;

    public int VirtualCloseFrame;
    public bool RemoveFromLiveLayer;
    public bool RemoveFromAllLayers;

    public List<FNode.RLTracking> mRenderLayerTracking = new List<FNode.RLTracking>();

    //All the quads are attached to a mesh and are contained by the mGameObject
    public FRenderLayer(FStage stage)
    {
        DebugStat_RLCreated++;
        mStage = stage;
        mGameObject = new GameObject("FRenderLayer (" + mStage.Name + ")");                                                                                          //Instantiating a GameObject dynamically introduces a lot of
        mTransform = mGameObject.transform;                                    //overhead, but we are just doing it once, no biggie
        mTransform.parent = Futile.Instance.gameObject.transform;              //Similarly make our FRenderLayer(s) children of the Futile gameObject                                   
        mGameObject.layer = 31;
        mGameObject.SetActive(false);                                                          //Turn off the mesh so we don't erroneously draw something
    }

    public bool IsOpen { get { return mOpen; } }                                               //Utility property to see if the RenderLayer is open
    //Property for accessing the private depth variable
    public int depth
    {
        get { return mDepth; }
        set
        {
            if (mDepth != value)
            {
                mDepth = value;
                UpdateRenderQueue();
            }
        }

    }

    public virtual int NumDepthsUsed{ get{ return 1; } }

    //Property for accessing the name of the gameObject
    public string Name
    {
        get { return mGameObject.name; }
        set { mGameObject.name = value; }
    }

    public void DebugSetObjectName(string name)
    {
        mGameObject.name = name;
    }

    public bool DebugMeBoundNodes()
    {
        bool retVal = false;



        for (int i = 0; i < mBoundNodes.Count; i++)
        {
            FNode node = mBoundNodes[i];

            if (node.DebugMe)
            {
                retVal = true;
            }

        }

        return retVal;
    }


    public void SetRenderMatrix(FMatrix matrix)
    {
        Vector3 offset = new Vector3(matrix.tx, matrix.ty, 0);
        GameObject renderGO = GetRenderGO();

        if (renderGO != null)
        {
            renderGO.transform.position = offset;
            renderGO.transform.localScale = Vector3.one;
            renderGO.transform.localRotation = Quaternion.identity;
        }
    }

    public void SetBakedOffsets(Vector3 centering, Vector2 scale, float rotation)
    {
        RootMotionBakedCentering = centering;
        RootMotionBakedScale = scale;
        RootMotionBakedRotation = rotation;
    }

    public void TempClearRootPosition()
    {
        
        GameObject renderGO = GetRenderGO();

        if (renderGO != null)
        {
            renderGO.transform.position = Vector3.zero;
            renderGO.transform.localScale = Vector3.one;
            renderGO.transform.localRotation = Quaternion.identity;
        }
    }


    public void SetRootPosition( Vector3 pos)
    {
        RootMotionPosition = pos;

        GameObject renderGO = GetRenderGO();

        if (renderGO != null)
        {
            renderGO.transform.position = pos;

            RootMotionPosition = pos;
        }
    }

    public void SetRootScale(Vector3 scale)
    {
        GameObject renderGO = GetRenderGO();

        if (renderGO != null)
        {
            renderGO.transform.localScale = scale;
        }
    }

    public void SetRootRotation(float rotation)
    {
        GameObject renderGO = GetRenderGO();

        if (renderGO != null)
        {
            Quaternion rot = Quaternion.identity;

            if (rotation != 0)
            {
                rot = Quaternion.Euler(0, 0, rotation);
            }
            
            renderGO.transform.localRotation = rot;
        }
    }

    
    public void SetRootMatrix(FMatrix matrix)
    {
        GameObject renderGO = GetRenderGO();

        if (renderGO != null)
        {
        }
    }

    public void ClearBakedRootInfo()
    {
        RootMotionBakedCentering = Vector3.zero;
        RootMotionBakedScale = Vector2.one;
        RootMotionBakedRotation  = 0;
    }

    public void SetRootTransform(Vector3 pos,Vector2 scale,float rotation)
    {
        RootMotionPosition = pos;
        GameObject renderGO = GetRenderGO();

        if (renderGO != null)
        {
            renderGO.transform.position = pos;
           

            renderGO.transform.localScale = new Vector3 (scale.x, scale.y,1);
            renderGO.transform.localRotation = Quaternion.Euler(0, 0, rotation);

            RootMotionPosition = pos;
        }
    }


    public void SetLayerDirty() {
        this.mLayerDirtyHoldOneFrame = true; //lasts at least one frame
        this.mLayerDirty = true;

        for (int i = 0; i < mBoundNodes.Count; i++)
        {
            FNode node = mBoundNodes[i];

            node.mRenderLayerDirty = true;
        } 

    }


    public bool NeedsRerender() { 

        return false; 
    }

    //executing overridden methods
    public virtual void UpdateRenderQueue() { }                                    //An overridable method to update the renderQueue of the material, used by derived classes

    public virtual void Destroy()                                                  //An overridable method to get rid of the renderlayer
    {      

        if (!Destroyed)
        {
            DebugStat_RLDestoryed++;
            ClearRLTracking();
            mBoundNodes.Clear();
        }
       

        Destroyed = true;

        UnityEngine.Object.Destroy(mGameObject);
    }

    public virtual void UpdateTransform()                                          //An overridable method to update the position rotation and scale of the FRenderLayer
    {
        mTransform.position = mStage.Transform.Position;
        mTransform.rotation = mStage.Transform.Rotation;
        mTransform.localScale = mStage.Transform.LocalScale;

        if (mNeedsRecalculateBoundsIfTransformed)
        {
            mNeedsRecalculateBoundsIfTransformed = false;
            RecalculateBounds();
        }
    }

    public virtual void UpdateTexture()                                            //A method for dynamically updating the texture on the Material            
    {

    }

    public virtual void UpdateTextureIfNeeded()                                            //A method for dynamically updating the texture on the Material            
    {

    }

    protected virtual void RecalculateBounds()                                     //A method for updating the Mesh bounds, doesn't run often but a performance hog
    {                                                                              //This is because it checks every vertex and finds the min max

    }

    public virtual void TestBounds() {

    }

    public virtual void AddToWorld()                                               //Adding: Turning on the GameObject with the Mesh
    {
        mGameObject.SetActive(true);
    }

    public virtual void RemoveFromWorld()                                          //Removing: Turning off the GameObject with the Mesh
    {
        mGameObject.SetActive(false);
        Clear();
    }

    public bool IsActive() {

        if (mGameObject == null)
        {
            return false;
        }

        return mGameObject.activeSelf;
    }

    public virtual void Clear() {

    }

    public virtual string ComputeName()
    {

        if (mGameObject.activeSelf )
            return string.Format("FRenderLayer {0} ({1})", mDepth, mStage.Name);
        else
            return string.Format("FRenderLayer X ({0})", mStage.Name);
    }

    [Conditional("UPDATE_NAME")]
    public virtual void UpdateName()                                               //An overridable function used to update the name of the GameObject
    {

        string s = string.Empty;
        foreach (FNode node in mBoundNodes) s += node.Name;

        s = s.Substring(0, Mathf.Min(s.Length, 60));

        mGameObject.name = ComputeName() + s;
    }

    public virtual void Open() {                                                   //An overridable function used to open the render layer for editing

       
    }
    
    public virtual void Open3D()                                                   //Overridable for open 3d
    {
       
    }
    
    public virtual void Close() { }                                                //An overridable function to close the render layer for editing

    public virtual void Update() { }                                               //An overridable function to update the renderLayer (not used for SpriteAtlas at the moment)

    public virtual void SetCameraLayer(int layer) { }                              //Change the layer of the gameObject
    
    public GameObject GetRenderGO()
    {
        return mGameObject;
    }

    
    public void SetBoundNodeSortingDirty() {
        SortingDirty = true;

        for (int i = 0; i < mBoundNodes.Count; i ++) { 

            FNode node = mBoundNodes[i];

            if (node != null) { 
                
                FRenderLayer layer = node.GetLastRenderLayer();


                if (layer != null && layer != this) {

                    layer.SetBoundNodeSortingDirty();
                }
            }

        }
    }

    public void SetLayerMeshDirty()
    {
        if (FStage.HackOldMode)
        {
            return;
        }

        this.mLayerMeshDirty = true;

    }

    public void UpdateLayerMeshIfNeeded()  {
        if (mLayerMeshDirty)
        {
            mLayerMeshDirty = false;
            UpdateLayerMesh();
        }

    }

    protected virtual void UpdateLayerMesh()  {}   



    public bool CanRLShare() {

        if (mRenderLayerTracking.Count == 1 && mRenderLayerTracking[0].mNode.NoRenderLayerSharing)
        {
            return false;
        }

        return true;
    }

    public void ClearRLTracking() {

        for (int i = 0; i < mRenderLayerTracking.Count; i ++ ) { 
            FNode.RLTracking tracking = mRenderLayerTracking[i];
            if (tracking.mNode != null)
            {
                tracking.mNode.RemoveTrackingReference(tracking);
            }
        }
        
     
        mRenderLayerTracking.Clear();
    }

    public void DumpUsedImages(FAtlas atlas) {
        
    }


    public void DumpInfo() {

    }


}
