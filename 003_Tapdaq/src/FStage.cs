/*
 * A top node of Futile's tree (a child of Futile.Root) that owns the FRenderer drawing its
 * subtree. Futile.Render calls Redraw on each stage every frame: the renderer's pass is opened,
 * the subtree is redrawn (nodes that defer their redraw, like tooltips, are drawn after the rest)
 * and the pass is closed. Nodes added under a stage get it as their Stage.
 */
using System.Collections.Generic;
using UnityEngine;

public class FStage : FNode
{
    // render without the facet-change checks of the newer path
    public static bool HackOldMode = false;
    // make labels rebuild their quads every redraw
    public static bool HackDirtyQuads = false;
    // renumber node depths on every redraw
    public static bool DoFullDepthUpdate = false;

    protected FRenderer mRenderer;
    protected FStageTransform mTransform;
    protected int mIndex = -1;
    protected bool mFacetsChanged;
    protected List<FNode> mDeferredNodes = new List<FNode>();
    protected FMatrix mScreenMatrix = new FMatrix();

    public int NextNodeDepth;

    public FStage(string name) : base(name)
    {
        mStage = this;
        mRenderer = new FRenderer(this);

        mTransform.Position = Vector3.zero;
        mTransform.Rotation = Quaternion.identity;
        mTransform.LocalScale = Vector3.one;
    }

    public int Index
    {
        get { return mIndex; }
        set { mIndex = value; }
    }

    public FRenderer Renderer
    {
        get { return mRenderer; }
    }

    /// <summary>
    /// World placement of this stage's render layers.
    /// </summary>
    public FStageTransform Transform
    {
        get { return mTransform; }
        set
        {
            mTransform = value;
            mRenderer.UpdateLayerTransforms();
        }
    }

    /// <summary>
    /// The nodes' concatenated matrices already include the stage, so stage space is screen space.
    /// </summary>
    public override FMatrix ScreenConcatenatedMatrix
    {
        get { return mScreenMatrix; }
    }

    public void HandleAddedToFutile()
    {
        mStage = this;
        HandleAddedToStage();
    }

    public void HandleRemovedFromFutile()
    {
        HandleRemovedFromStage();
        mRenderer.Clear();
    }

    /// <summary>
    /// The draw order or the number of facets changed: the next redraw renumbers the depths.
    /// </summary>
    public void HandleFacetsChanged()
    {
        mFacetsChanged = true;
    }

    public void DeferNodeRedraw(FNode node)
    {
        mDeferredNodes.Add(node);
    }

    public void HandleUpdateTextures()
    {
        mRenderer.UpdateLayerTextures();
    }

    public void LateUpdate()
    {
        mRenderer.Update();
    }

    public override void Redraw(bool shouldForceDirty, bool parentMatrixDirty, bool shouldUpdateDepth)
    {
        if (mFacetsChanged || DoFullDepthUpdate)
        {
            mFacetsChanged = false;
            shouldUpdateDepth = true;
        }

        if (shouldUpdateDepth)
        {
            NextNodeDepth = 0;
        }

        mRenderer.StartRender();

        base.Redraw(shouldForceDirty, parentMatrixDirty, shouldUpdateDepth);

        // deferred nodes missed their parents' matrix updates, so they recompute theirs
        for (int i = 0; i < mDeferredNodes.Count; i++)
        {
            mDeferredNodes[i].DeferredRedraw(shouldForceDirty, true, shouldUpdateDepth);
        }
        mDeferredNodes.Clear();

        mRenderer.EndRender();
    }
}
