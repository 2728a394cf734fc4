/*
 * Draws a rectangle filled with a colour gradient from a list of stops along its height or its
 * width. Changes to stops, size or direction only mark the local vertices dirty. The per-frame
 * update then rebuilds one quad per adjacent pair of stops and tells the stage when the vertex
 * count changes. Redraw writes those quads into a sprite-atlas render layer in screen space, with
 * every vertex sampling the centre of the white atlas element, so colour comes only from the
 * stops.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A gradient stop: Location is a fraction along the gradient axis, 0 at the minimum edge and 1 at
/// the maximum, and Color is the colour there. Stops are used in the order they were added, not
/// sorted by Location.
/// </summary>
public class FGradientPoint {
    public float Location;
    public Color Color;

    public FGradientPoint(float location, Color color) {
        this.Location = location;
        this.Color = color;
    }
}

public class FGradientNode : FFacetNode {
    protected float mWidth;
    protected float mHeight;
    protected List<FGradientPoint> mPoints = new List<FGradientPoint>();
    protected List<Vector2> mLocalVertices = new List<Vector2>();
    protected List<Color> mLocalColors = new List<Color>();
    protected bool mIsVertical = true;
    /// <summary>
    /// mIsMeshDirty means the layer must be repopulated; mAreLocalVerticesDirty means the quads
    /// must be rebuilt first.
    /// </summary>
    protected bool mIsMeshDirty = true;
    protected bool mAreLocalVerticesDirty = true;

    public FGradientNode(bool isVertical) {
        this.mIsVertical = isVertical;

        // The white square element supplies the atlas; with its UV centre on every vertex, vertex
        // colour alone sets the output.
        FAtlasElement element = Futile.AtlasManager.GetElementWithName("WhiteSquare.png");
        Init(element, 4);
    }

    public bool IsVertical {
        set {
            if (value != this.mIsVertical) {
                this.mIsVertical = value;
                this.Invalidate();
            }
        }
        get {
            return this.mIsVertical;
        }
    }

    public override float Width {
        set {
            // The value is compared first so that setting an equal size does not trigger a
            // rebuild.
            if (this.mWidth != value) {
                this.mWidth = value;
                this.Invalidate();
            }
        }
        get {
            return this.mWidth;
        }
    }

    public override float Height {
        set {
            if (this.mHeight != value) {
                this.mHeight = value;
                this.Invalidate();
            }
        }
        get {
            return this.mHeight;
        }
    }

    /// <summary>
    /// Only marks the local vertices; the rebuild waits for HandleUpdate.
    /// </summary>
    public override void Invalidate() {
        this.mAreLocalVerticesDirty = true;
    }

    public void AddPoint(float location, Color color) {
        FGradientPoint point = new FGradientPoint(location, color);
        this.mPoints.Add(point);
        this.mAreLocalVerticesDirty = true;
    }

    public void ClearPoints() {
        this.mPoints.Clear();
        this.mAreLocalVerticesDirty = true;
    }

    public override void RedrawInternal(bool shouldForceDirty, bool shouldUpdateDepth, bool wasMatrixDirty, bool wasAlphaDirty) {
        if (wasMatrixDirty || shouldForceDirty || shouldUpdateDepth) {
            this.mIsMeshDirty = true;
        }

        // The layer is repopulated when the mesh changed, the layer assignment is dirty, or the
        // last layer asks for a rerender; otherwise only the last layer is refreshed on the
        // camera.
        if (this.mIsMeshDirty || this.mRenderLayerDirty || (this.mLastRenderLayer != null && this.mLastRenderLayer.NeedsRerender())) {
            this.mRenderLayerDirty = false;
            this.PopulateRenderLayer();
        } else {
            this.mStage.Renderer.HackUpdateCameraRenderLayer(this.mLastRenderLayer);
        }
    }

    public override void HandleAddedToStage() {
        base.HandleAddedToStage();
        // Registers HandleUpdate with Futile's update signal so dirty quads are rebuilt during
        // updates.
        Futile.Instance.AddSignalUpdate(this.HandleUpdate);
    }

    protected override void HandleUpdate() {
        base.HandleUpdate();

        if (this.mAreLocalVerticesDirty) {
            int prevLength = this.mNumberOfVerticesNeeded;
            this.UpdateLocalVertices();
            // A different vertex count changes how much room the node needs in a render layer, so
            // the stage is told to regroup its facets.
            if (prevLength != this.mNumberOfVerticesNeeded) {
                this.Stage.HandleFacetsChanged();
            }
        }
    }

    protected virtual void UpdateLocalVertices() {
        this.mAreLocalVerticesDirty = false;
        // Marks the mesh dirty so the next redraw writes the rebuilt quads.
        this.mIsMeshDirty = true;

        this.mLocalVertices.Clear();
        this.mLocalColors.Clear();

        // No stops gives no vertices, and a single stop also gives 4 × 0 = 0.
        if (this.mPoints.Count < 1) {
            this.mNumberOfVerticesNeeded = 0;
            return;
        }

        // One quad per adjacent pair of stops: stops at 0, 0.5 and 1 give 8 vertices.
        this.mNumberOfVerticesNeeded = 4 * (this.mPoints.Count - 1);

        float xMin = -0.5f * this.Width;
        float xMax = 0.5f * this.Width;
        float yMin = -0.5f * this.Height;
        float yMax = 0.5f * this.Height;

        if (this.mIsVertical) {
            float height = yMax - yMin;
            for (int i = 0; i < this.mPoints.Count - 1; i++) {
                // Stops map onto the height with 0 at yMin; with a height of 100, locations 0 and
                // 0.5 give y values of -50 and 0. Each quad's colours run A, B, B, A to match its
                // vertices, so colour varies along Y only.
                float pointAY = yMin + this.mPoints[i].Location * height;
                float pointBY = yMin + this.mPoints[i + 1].Location * height;
                this.mLocalVertices.Add(new Vector2(xMin, pointAY));
                this.mLocalVertices.Add(new Vector2(xMin, pointBY));
                this.mLocalVertices.Add(new Vector2(xMax, pointBY));
                this.mLocalVertices.Add(new Vector2(xMax, pointAY));
                this.mLocalColors.Add(this.mPoints[i].Color);
                this.mLocalColors.Add(this.mPoints[i + 1].Color);
                this.mLocalColors.Add(this.mPoints[i + 1].Color);
                this.mLocalColors.Add(this.mPoints[i].Color);
            }
        } else {
            //horizontal
            float width = xMax - xMin;
            // The horizontal branch applies the same mapping along the width, and colours run A,
            // A, B, B to match the vertex order.
            for (int i = 0; i < this.mPoints.Count - 1; i++) {
                float pointAX = xMin + this.mPoints[i].Location * width;
                float pointBX = xMin + this.mPoints[i + 1].Location * width;
                this.mLocalVertices.Add(new Vector2(pointAX, yMin));
                this.mLocalVertices.Add(new Vector2(pointAX, yMax));
                this.mLocalVertices.Add(new Vector2(pointBX, yMax));
                this.mLocalVertices.Add(new Vector2(pointBX, yMin));
                this.mLocalColors.Add(this.mPoints[i].Color);
                this.mLocalColors.Add(this.mPoints[i].Color);
                this.mLocalColors.Add(this.mPoints[i + 1].Color);
                this.mLocalColors.Add(this.mPoints[i + 1].Color);
            }
        }
    }

    public override void PopulateRenderLayer() {
        // Off the stage, only the base version runs.
        if (!this.mOnStage) {
            base.PopulateRenderLayer();
            return;
        }


        this.mIsMeshDirty = false;
        FRenderLayer oldRenderLayer = this.mLastRenderLayer;
        // Requests a layer for this atlas and shader with room for the needed vertices, then
        // records the move from the old layer.
        this.mStage.Renderer.GetRenderLayerSpriteAtlas(out FRenderLayerSpriteAtlas rla, this.NoRenderLayerSharing, this.mElement.Atlas, this.mShader, this.mNumberOfVerticesNeeded, false, this.mShouldSortByZ);
        this.mLastRenderLayer = rla;
        this.Bookkeeping(oldRenderLayer, rla);

        // Captured before appending so that AddSimpleQuadList builds quads from the vertices added
        // here.
        int startVertexIndex = rla.vertices.Count;

        List<Vector3> verts = rla.vertices;
        List<Vector2> uvs = rla.uvs;
        List<Color> colors = rla.colors;
        List<Vector4> colors2 = rla.colors2;

        Vector4 addColor = ConcatenatedAdditiveTintColor;

        Vector3[] screenVerts = new Vector3[this.mLocalVertices.Count];
        for (int i = 0; i < this.mLocalVertices.Count; i++) {
            this.mConcatenatedMatrix.ApplyVector3FromLocalVector2(out screenVerts[i], this.mLocalVertices[i]);
        }

        Vector2 uvCenter = 0.5f * (this.mElement.uvBottomLeft + this.mElement.uvTopRight);
        // Loops over mNumberOfVerticesNeeded while indexing data built from mLocalVertices; both
        // come from the same UpdateLocalVertices call. Each stop colour is multiplied by
        // ConcatenatedColor, and the additive tint goes to colors2.
        for (int i = 0; i < this.mNumberOfVerticesNeeded; i++) {
            verts.Add(screenVerts[i]);
            uvs.Add(uvCenter);
            colors2.Add(addColor);
            colors.Add(this.mLocalColors[i] * this.ConcatenatedColor);
        }

        rla.AddSimpleQuadList(startVertexIndex);
        base.PopulateRenderLayer();
    }

    /// <summary>
    /// The Width and Height setters invalidate, so a resize rebuilds the quads on the next update.
    /// </summary>
    public override void SelfResizeExtents() {
        if (this.HasConstraints()) {
            if (this.CalculateExtents()) {
                Rect r = this.GetExtentsForSelfResizeOverload();
                this.Position = r.center;
                this.Width = r.width;
                this.Height = r.height;
            }
        }
    }
}
