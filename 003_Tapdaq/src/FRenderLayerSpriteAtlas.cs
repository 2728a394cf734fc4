using UnityEngine;
using System;
using System.Collections.Generic;

public class FRenderLayerSpriteAtlas : FRenderLayer                                //Class inherited from FRenderLayer, used to render sprite atlases
{
    protected FAtlas mAtlas;                                                       //a reference to the FAtlas on which the textures are based
    protected FShader mShader;
    protected MeshFilter mMeshFilter;                                              //The MeshFilter component that is added to the GameObject
    protected MeshRenderer mMeshRenderer;                                          //The MeshRender component that is added to the GameObject
    protected Mesh mMesh;                                                          //The Mesh object that the MeshFilter contains
    public bool mUsingUV2_3_4;                                                      //For more data pass in the other uvs
    
    protected List<Vector3> mVertices = new List<Vector3>();           //The generic list object that will later be passed to the Mesh
    protected List<int> mTriangles = new List<int>();                  //The generic list object that will later be passed to the Mesh
    protected List<Vector2> mUVs = new List<Vector2>();                //The generic list object that will later be passed to the Mesh
    protected List<Color> mColors = new List<Color>();                 //The generic list object that will later be passed to the Mesh
    protected List<Vector4> mColors2 = new List<Vector4>();            //Passed to the Mesh as tangents
    protected List<Vector2> mUV2 = new List<Vector2>();                //The generic list object that will later be passed to the Mesh
    protected List<Vector2> mUV3 = new List<Vector2>();                //The generic list object that will later be passed to the Mesh
    protected List<Vector4> mUV4 = new List<Vector4>();                //The generic list object that will later be passed to the Mesh

    public int mAtlasGeneration;

    Material mCachedMaterial = null;                                               //Optimization: Renderqueue accessing the extremely slow material property many times per frame with no real value changes

    public bool DisconnectFrom2D;

    private Dictionary<string, Vector4> mLastMaterialValues = new Dictionary<string, Vector4>();

    //All the quads are attached to a mesh and are contained by the mGameObject
    //The RenderLayer is initialized with an atlas so it can get the texture from the atlas to the material
    public FRenderLayerSpriteAtlas(FStage stage, FAtlas atlas, FShader shader,bool usingUV2_3_4  ) : base(stage)                 //Constructor
    {
        mAtlas = atlas;                                                            //This atlas' texture goes to the bound material
        mShader = shader;
        mUsingUV2_3_4 = usingUV2_3_4;


        BatchIndex = atlas.Index * 10000 + shader.Index;

        mMeshFilter = mGameObject.AddComponent<MeshFilter>();                      //Add a MeshFilter and get the reference
        mMeshRenderer = mGameObject.AddComponent<MeshRenderer>();                  //Add a MeshRenderer and get the reference
        mMeshRenderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
        mMeshRenderer.receiveShadows = false;


        mMesh = mMeshFilter.mesh;                                                  //The MeshFilter's Mesh
        mMesh.MarkDynamic();


        Material material;
        bool updateTexture = true;

        if (mShader.CustomMaterial == null)  {
            material = new Material(mShader.Shader);

        } else {
            if (mShader.UpdateCustomMaterialWithAtlas) {
                material = new Material(mShader.CustomMaterial);
            } else {
                material = mShader.CustomMaterial;
                updateTexture = false;
            }

        }

        if( updateTexture ) { 

            bool firstLoad;
            material.mainTexture = mAtlas.GetOrLoadTexture(out firstLoad);//The bound material uses the texture of the atlas
            if (firstLoad) {
                DumpUsedImages(mAtlas);
            }
        }
        mMeshRenderer.GetComponent<Renderer>().sharedMaterial = material;              //Set Unity to use the new material

        if (updateTexture) {
            mTrackedMaterials.Add(material);
        }


        UpdateTransform();
    }


    public List<Vector3> vertices { get { return mVertices; } }                    //To access vertices of the quad
    public List<Vector2> uvs { get { return mUVs; } }                              //To access uvs of the quad
    public List<Color> colors { get { return mColors; } }                          //To access colors of the quad
  
    public List<Vector4> colors2 { get { return mColors2; } }
    public List<Vector2> uv2 { get { return mUV2; } }
    public List<Vector2> uv3 { get { return mUV3; } }
    public List<Vector4> uv4 { get { return mUV4; } }



    public int indexCount { get { return mTriangles.Count; } }                   //To access the number of triangle indices

    public Material GetSharedMaterial() {

        if (mMeshRenderer != null)
        {       
            return mMeshRenderer.sharedMaterial;
        }
        return null;
    }

    public void HackSharedTexture() {
        if (mMeshRenderer != null)
        {
            Material material = mMeshRenderer.sharedMaterial;

            Texture texture = material.mainTexture;

            material.mainTexture = null;
            material.mainTexture = texture;

        }
    }

    public Material GetUniqueMaterial() {


        if (mMeshRenderer != null)
        {       
            return mMeshRenderer.material;
        }

        return null;
    }
    
    public bool LogMaterialValue(string name, Vector4 value) {
        
        Vector4 old;
        if (mLastMaterialValues.TryGetValue(name, out old) && old == value)
        {
            return false;
        }
        mLastMaterialValues[name] = value;

        return true;

    }

    private List<Material> mTrackedMaterials = new List<Material>();

    public override void Destroy()                                                 //Override of the overridable destroy method on the FRenderLayer
    {

        if (mMeshRenderer != null)
        {
            foreach (Material mat in mMeshRenderer.materials)
            {
                UnityEngine.Object.Destroy(mat);
            }

            foreach (Material mat in mMeshRenderer.sharedMaterials)
            {
                UnityEngine.Object.Destroy(mat);
            }
        }

        if (mTrackedMaterials != null)
        {
            foreach (Material mat in this.mTrackedMaterials)
            {
                UnityEngine.Object.Destroy(mat);
            }

            mTrackedMaterials.Clear();

        }


        if (mCachedMaterial != null) {
            UnityEngine.Object.Destroy(mCachedMaterial);
            mCachedMaterial = null;
        }

        UnityEngine.Object.Destroy(mMesh);


        UnityEngine.Object.Destroy(mMeshFilter);
        UnityEngine.Object.Destroy(mMeshRenderer);
        
         
        base.Destroy();                                                            //Call the FRenderLayer Destroy method
    }

    public void DebugMeTrackingTest() {

        for (int i = 0; i < mRenderLayerTracking.Count; i ++) { 
            FNode.RLTracking test = mRenderLayerTracking[i];
            
            if (test.mNode.DebugMe)
            {
            }
        }
    }

    protected void ClearLists() { 
        mVertices.Clear(); 
        mTriangles.Clear(); 
        mUVs.Clear(); 
        mColors.Clear(); 
        mColors2.Clear();

        mUV2.Clear();
        mUV3.Clear();
        mUV4.Clear();
    }

    public override void UpdateTextureIfNeeded() {
        if (!FAtlasManager.AtlasUnloadingEnabled) {
            return;
        }

        if (mAtlas != null) {
            if (mAtlas.mGeneration != mAtlasGeneration) { 
                UpdateTexture();
            } 

            mAtlas.mLastFrameUsed = Time.frameCount;
            mAtlas.mLastUseTime = Time.realtimeSinceStartup;
        }

    }


    public void UnlinkAtlases(List<FAtlas> unlink) {
            
        if (Destroyed) return;

        if (unlink.Contains(mAtlas) && !mAtlas.IsLoaded && mMeshRenderer != null) {
            Material mat =mMeshRenderer.sharedMaterial;

            if (mat != null && mat.mainTexture != null) {
                mat.mainTexture = null;
            }
        }
    }

    public override void UpdateTexture() {

        if (Destroyed) return;

        
        

        base.UpdateTexture();

        mAtlasGeneration = mAtlas.mGeneration;
        mCachedMaterial = null;

        bool firstLoad;
        if (mAtlas != null && !mAtlas.IsLoaded) { 

            if (mAtlas.GetOrLoadTexture(out firstLoad) == null) {
                return;
            }

            if (firstLoad) {
                DumpUsedImages(mAtlas);
            }

        }


        if (mAtlas == null || !mAtlas.IsLoaded) {
            return;
        }



        if (mShader.CustomMaterial != null) {
            //its up to the user to manage the custom shader
            return;
        }

        //else we need to update the atlas for the editor
        
        Material material = mMeshRenderer.GetComponent<Renderer>().sharedMaterial;
        if (material.mainTexture == mAtlas.Texture) {
            return;
        }

        Material newMaterial = new Material(mShader.Shader);
        mTrackedMaterials.Add(newMaterial);
        newMaterial.mainTexture = mAtlas.GetOrLoadTexture(out firstLoad);                            //The bound material uses the texture of the atlas

        if (!mTrackedMaterials.Contains(material)) {
            UnityEngine.Object.Destroy(material);
        }

        mMeshRenderer.GetComponent<Renderer>().sharedMaterial = newMaterial;

        if (firstLoad) {
            DumpUsedImages(mAtlas);
        }
    }


    public override void Open()                                                    //Reset the renderLayer for editing
    {

        if (mOpen)
        {
            return;
        }

        mOpen = true;
        ClearLists();
        mGameObject.layer = 31;
        Futile.AddCurrentCameraRenderLayer(this);
    }

    public override void Open3D()                                                  //Reset the renderLayer for editing
    {
        mOpen = true;

        ClearLists();

        base.Open3D();
    }

    public override void Close()                                                   //Mark the renderLayer as ready to be drawn
    {

        if (mOpen == false)
        {
            return;
        }

        mOpen = false;

        UpdateLayerMesh();

        if (!this.mLayerDirtyHoldOneFrame) { 
            this.mLayerDirty = false;
        }
        this.mLayerDirtyHoldOneFrame = false;


    }

    public override void Update() {  }                                             //Not used

    public void BakeMesh3D()                                                       //Hack if the user wants a 2d snapshot of the mesh after its been updated
    {
        UpdateLayerMesh();
        DisconnectFrom2D = true;
    }

    public void HackUpdateMeshProperties()  {
        if (FStage.HackOldMode)
        {
            return;
        }
        UpdateLayerMesh();
    }

    protected override void UpdateLayerMesh() {
        mMesh.Clear();
        mMesh.SetVertices(mVertices);
        mMesh.SetUVs(0, mUVs);

        if (mUsingUV2_3_4)
        {
            mMesh.SetUVs(1, mUV2);
            mMesh.SetUVs(2, mUV3);
            mMesh.SetUVs(3, mUV4);
        }

        mMesh.SetColors(mColors);
        mMesh.SetTangents(mColors2);
        mMesh.SetTriangles(mTriangles, 0);

    }

    protected override void RecalculateBounds() {                                  //A method for updating the Mesh bounds (wasn't working when added directly in Open)
        mMesh.RecalculateBounds();                                                 //This is because it needs to be updated after the changes are passed to the Mesh MeshFilter
    }

    public override string ComputeName() {

        if (mGameObject.activeSelf) {
            return string.Format("FRenderLayer {0} ({1}) [{4}] ({2} {3})", 
                                 mDepth, mStage.Name, mAtlas.Name, mShader.Name,mTriangles.Count/3);
        }else {
            return string.Format("FRenderLayer X ({0}) ({1} {2})", mStage.Name, mAtlas.Name,mShader.Name);
        }
    }

    public override void UpdateRenderQueue()                                       //An overridable method to update the renderQueue of the material
    {                                                                              //Takes the current depth on the FRenderLayer and applies it to the renderQueue
        if (Destroyed) {
            return;
        }

        if (mCachedMaterial == null) {
            mCachedMaterial = mMeshRenderer.GetComponent<Renderer>().material;
        }

        mCachedMaterial.renderQueue = 3000 + mDepth;
    }

    public override void SetCameraLayer(int layer) {
        this.mGameObject.layer = layer;
    }

    public bool CanFitTriangles(int numberNeeded) {
        int vertsNeeded = numberNeeded * 3;
        return CanFitVertices(vertsNeeded);
    }


    public bool CanFitQuads(int numberNeeded) {
        int vertsNeeded = numberNeeded * 4;
        return CanFitVertices(vertsNeeded);
    }

    public bool CanFitVertices(int verticesNeeded) {

        int totalVerts = mVertices.Count + verticesNeeded;
        if (totalVerts > 65535)
        {
            return false;

        }

        return true;
    }

    
    public void AddSimpleTriList(int startVertIndex, int count) {
        for (int i = 0; i < count; i ++) {
            mTriangles.Add(startVertIndex + i);
        }
    }


    public void AddSimpleTriList(int startVertIndex) {
        AddSimpleTriList(startVertIndex, mVertices.Count - startVertIndex);
    }


    public void AddSimpleQuadList(int startVertIndex, int count) {

        int numQuads = count / 4;

        for (int i = 0; i < numQuads; i++)
        {
            mTriangles.Add(startVertIndex);
            mTriangles.Add(startVertIndex + 1);
            mTriangles.Add(startVertIndex + 2);

            mTriangles.Add(startVertIndex);
            mTriangles.Add(startVertIndex + 2);
            mTriangles.Add(startVertIndex + 3);

            startVertIndex += 4;
        }
    }

    public void AddSimpleQuadList(int startVertIndex) {

        int count = mVertices.Count - startVertIndex;

        if (count > 0)
            AddSimpleQuadList(startVertIndex, count);
        else {
            //corrupt scene...
        }
    }


    public void RemoveByTracking(FNode.RLTracking tracking) {

        int tstart = tracking.mStartingVert;
        int ttris = tracking.mNumTris;
        int tverts = tracking.mNumVerts;

        int indicesToRemove = ttris * 3;
        int istart = tracking.mStartingIndex;

        //if there are no other quads, clear all and return
        if (mRenderLayerTracking.Count == 1 && mRenderLayerTracking[0] == tracking ) { //only one quad on this renderlayer

            ClearLists();

        } else {

                    //otherwise, start removing the vertices
            RemoveGeometry(tstart, tverts, istart, ttris);

        }

       int index = this.mRenderLayerTracking.IndexOf(tracking);

        //and fix the following node's starting vertices
        //take into account nodes that finished before you...
        if (index < 0) {
            //key was not found
            return;
        }

        for (int i = index +1; i < mRenderLayerTracking.Count; i ++) { 
            FNode.RLTracking next = mRenderLayerTracking[i];

            next.mStartingVert-= tverts;
            next.mStartingIndex -= indicesToRemove;
        }

        mRenderLayerTracking.RemoveAt(index);

        SetLayerMeshDirty();
    }

    public void RemoveSimpleQuadList(int startVertIndex, int numQuads)
    {

        int vertsToRemove = numQuads * 4;
        int trisStart = (startVertIndex / 4) * 6;

        int indicesToRemove = numQuads * 6;


        if (this.mVertices != null && this.mVertices.Count >= (startVertIndex + vertsToRemove))
        {
        }
        else
        {
            return;
        }

        if (mVertices.Count < startVertIndex + vertsToRemove || startVertIndex < 0)
        {
            return;
        }

        mVertices.RemoveRange(startVertIndex, vertsToRemove);
        mUVs.RemoveRange(startVertIndex, vertsToRemove);

        if (this.mColors != null && this.mColors.Count >= (startVertIndex + vertsToRemove)) {
           mColors.RemoveRange(startVertIndex, vertsToRemove);
        }

        if (this.mColors2 != null && this.mColors2.Count >= (startVertIndex + vertsToRemove)) {
            mColors2.RemoveRange(startVertIndex, vertsToRemove);
        }

        if (mUsingUV2_3_4)
        {
            mUV2.RemoveRange(startVertIndex, vertsToRemove);
            mUV3.RemoveRange(startVertIndex, vertsToRemove);
            mUV4.RemoveRange(startVertIndex, vertsToRemove);
        }

        mTriangles.RemoveRange(trisStart, indicesToRemove);

        int startTri = trisStart;

        for (int i = startTri; i < mTriangles.Count; i++)
        {
            mTriangles[i] = mTriangles[i] - vertsToRemove;
        }
    }

    public void RemoveGeometry(int startVertIndex, int verts, int triangleIndex, int numTriangles) {

        
        if (this.mVertices != null && this.mVertices.Count >= startVertIndex + verts){
        } else {
            return;
        }

        if (mVertices.Count < startVertIndex + verts || startVertIndex < 0) {
            return;
        }


        mVertices.RemoveRange(startVertIndex, verts);
        mUVs.RemoveRange(startVertIndex, verts);

        if (this.mColors != null && this.mColors.Count >= (startVertIndex + verts)) { 
               mColors.RemoveRange(startVertIndex, verts);
        }

        if (this.mColors2 != null && this.mColors2.Count >= (startVertIndex + verts)) {
            mColors2.RemoveRange(startVertIndex, verts);
        }

        if (mUsingUV2_3_4)
        {
            mUV2.RemoveRange(startVertIndex, verts);
            mUV3.RemoveRange(startVertIndex, verts);
            mUV4.RemoveRange(startVertIndex, verts);
        }

        mTriangles.RemoveRange(triangleIndex, numTriangles * 3);

        int startTri = triangleIndex;

        for (int i = startTri; i < mTriangles.Count; i++)
        {
            mTriangles[i] = mTriangles[i] - verts;
        }
    }
   

    public Mesh GetMesh() {
        return mMesh;
    }


}
