using System;
using System.Collections.Generic;
using UnityEngine;

public class FLineNode : FFacetNode
{
    protected float mLineWidth = 1.0f;
    protected List<Vector2> mPoints = new List<Vector2>();
    protected List<Color> mColors = new List<Color>();
    
    protected List<Vector2> mLocalVertices = new List<Vector2>();
    
    protected bool mIsMeshDirty = true;
    protected bool mAreLocalVerticesDirty = true;
    
    public FLineNode(float lineWidth = 1.0f) 
    {
        LineWidth = lineWidth;
        
        FAtlasElement element = Futile.AtlasManager.GetElementWithName("WhiteSquare.png", false);
        Init(element, 0);
    }
    
    #region Properties
    public float LineWidth
    {
        get 
        {
            return mLineWidth;
        }
        set
        {
            mLineWidth = value;
            mAreLocalVerticesDirty = true;
        }
    }
    
    public List<Vector2> Points
    {
        get 
        {
            return mPoints;
        }
    
        set
        {
            mPoints = value;
            mAreLocalVerticesDirty = true;
        }
    }
    
    public List<Color> Colors
    {
        get
        {
            return mColors;
        }
        
        set
        {
            mColors = value;
            mAreLocalVerticesDirty = true;
        }
    }
    
    #endregion
    
    public override void Invalidate()
    {
        mAreLocalVerticesDirty = true;
    }
    
    public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
    {
        if(wasMatrixDirty || shouldForceDirty || shouldUpdateDepth) 
            mIsMeshDirty = true;
        
        if(mIsMeshDirty || mRenderLayerDirty || (mLastRenderLayer != null && mLastRenderLayer.NeedsRerender())) 
        {
            mRenderLayerDirty = false;

            PopulateRenderLayer();
        } 
        else 
        {
            //set the last render layer again before this goes so it doesn't get freed
            mStage.Renderer.HackUpdateCameraRenderLayer(mLastRenderLayer);
        }
    }
    
    public override void RedrawPrep(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty)
    {
        if(!mAreLocalVerticesDirty)
        {
            return;
        }
        
        int oldNumberOfVerticesNeeded = mNumberOfVerticesNeeded;
       
        UpdateLocalVertices();
        
        if(oldNumberOfVerticesNeeded != mNumberOfVerticesNeeded) mStage.HandleFacetsChanged();
    }
    
    protected virtual void UpdateLocalVertices()
    {
        mAreLocalVerticesDirty = false;
        mIsMeshDirty = true;
        
        if(mPoints.Count < 2) 
        {
            mNumberOfVerticesNeeded = 0;
            return;
        }

        mNumberOfVerticesNeeded = 4*(mPoints.Count - 1);
        
        mLocalVertices.Clear();
        
        Vector2 prevNormal = new Vector2(mPoints[0].y - mPoints[1].y, mPoints[1].x - mPoints[0].x);
        prevNormal.Normalize();
        
        Vector2 nextNormal; //need to declare this here so it persists from loop to loop
        
        int prevPointIndex = 0;
        float halfLineWidth = 0.5f * LineWidth;
        
        // to calculate the width of the line at a given point,
        // we need to inspect the angle between the segment that
        // ends at that point and the segment that begins there.
        // In the first and last segments there is only one normal to rely on,
        // which gives us a classic derivation of thickness
        for(int i = 1; i < mPoints.Count ; i++)
        {            
            Vector2 point = mPoints[i];
           
            //avg the normals of the previous and next lines, which gives us the bisector of whatever angle those two lines make
            Vector2 currentNormal = new Vector2(mPoints[prevPointIndex].y - mPoints[i].y, point.x - mPoints[prevPointIndex].x);
            currentNormal.Normalize();
            
            //the last one is special - it should have the same normals as the second to last
            if(i == (mPoints.Count - 1))
            {
                nextNormal = currentNormal;
            }
            else
            {
                //figure out the normal average
                Vector2 d1 = mPoints[i] - mPoints[prevPointIndex];
                d1.Normalize();
                        
                Vector2 d2 = mPoints[i+1] - mPoints[i];
                d2.Normalize();
                        
                //now we have normals that are more or less parallel
                Vector2 avgNorm = d1 + d2;
                        
                float norm = avgNorm.magnitude;
                        
                if(norm > FMath.Epsilon)
                {
                    avgNorm *= (1.0f/norm);
                            
                    //flip it to get the normal
                    nextNormal = new Vector2(-avgNorm.y,avgNorm.x);
                            
                    //we need to scale it so that it's the proper width at this point
                    float dot = Vector2.Dot(nextNormal,currentNormal);
                            
                    float scale;
                            
                    if(dot < 0.05f)
                    {
                        scale = 20f;
                    }
                    else
                    {
                        scale = 1.0f/dot;
                    }
                    
                    nextNormal *= scale;
                }
                else
                {
                    //take an arbitrary normal - this is the scenario of the user double-backing on themselves, which is an edge case
                    nextNormal = new Vector2(-d1.y,d1.x);
                }
            }

            mLocalVertices.Add(mPoints[prevPointIndex]-halfLineWidth*prevNormal);
            mLocalVertices.Add(mPoints[prevPointIndex]+halfLineWidth*prevNormal);
            mLocalVertices.Add(mPoints[i]+halfLineWidth*nextNormal);
            mLocalVertices.Add(mPoints[i]-halfLineWidth*nextNormal);

            prevNormal = nextNormal;
            prevPointIndex++;
        }
    }
    
    public override void PopulateRenderLayer ()
    {
        if(mOnStage)
        {
            mIsMeshDirty = false;
            
            FRenderLayer oldHLRL = mLastRenderLayer;
            
            FRenderLayerSpriteAtlas newRL;
            mStage.Renderer.GetRenderLayerSpriteAtlas(out newRL, NoRenderLayerSharing, mElement.Atlas, mShader, mNumberOfVerticesNeeded, false, mShouldSortByZ, false, default(Vector3));
            
            Bookkeeping1(oldHLRL, newRL);

            mLastRenderLayer = newRL;
            
            Bookkeeping(oldHLRL, newRL);

            int indexOfVertices = newRL.vertices.Count;
            
            int baseForIndices = indexOfVertices;
            
            int numberOfQuads = mNumberOfVerticesNeeded/4;
            int numberOfIndices = 2 * numberOfQuads;

            NewRLTracking(newRL, baseForIndices, newRL.indexCount, numberOfIndices, numberOfQuads * 4);

            List<Vector3> verticeList = newRL.vertices;
            List<Vector2> uvList = newRL.uvs;
            List<Color> colorList = newRL.colors;
            List<Vector4> colorList2 = newRL.colors2;
            
            Vector4 additiveTintVector = ConcatenatedAdditiveTintColor;
            
            // apply matrix transformations once, and cache the result
            Vector3[] cachedPositionTransformations = new Vector3[mLocalVertices.Count];
            for(int i = 0; i < mLocalVertices.Count; i++)
            {
                mConcatenatedMatrix.ApplyVector3FromLocalVector2(out cachedPositionTransformations[i], mLocalVertices[i], 0);
            }
            
            Vector2 centerUVCoodinate = 0.5f*(mElement.uvBottomLeft + mElement.uvTopRight);
            
            for(int i = 0; i < mNumberOfVerticesNeeded; i++)
            {
                verticeList.Add(cachedPositionTransformations[i]);
                uvList.Add(centerUVCoodinate);
                colorList2.Add(additiveTintVector);
            }

            for(int z = 0; z < numberOfQuads; z++)
            {
                //apply per-vertice color for gradient, each color is multiplied by the concatenated alpha after color is set
                colorList.Add(mColors[z]*mConcatenatedColor);
                colorList.Add(mColors[z]*mConcatenatedColor);

                colorList.Add(mColors[z+1]*mConcatenatedColor);
                colorList.Add(mColors[z+1]*mConcatenatedColor);
            }
            
            newRL.AddSimpleQuadList(indexOfVertices);
        }

        base.PopulateRenderLayer();
    }
    
    public void AddPoint(Vector2 p, Color c)
    {
        Points.Add(p);
        Colors.Add(c);
        mAreLocalVerticesDirty = true;
    }
}
