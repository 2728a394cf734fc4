/*
 * Base for nodes that draw an atlas element, and owner of that element's use count. The count goes
 * up only while the node is on stage: on entering the stage, on an element swap while on stage,
 * and down again on leaving or on swapping away. Init assigns the element, falls back to the
 * default shader, stores the vertex count and then calls the HandleElementChanged hook that
 * subclasses override. DynamicElementUVsExpired lets subclasses notice when the element's Age has
 * moved on since they last looked.
 */
using UnityEngine;

/// <summary>
/// An FNode subclass which renders textures.
/// </summary>
public class FFacetNode : FNode
{
    protected FAtlasElement mElement;
    protected FShader mShader;
    protected int mNumberOfVerticesNeeded;

    /// <summary>
    /// The element Age seen at the last DynamicElementUVsExpired check.
    /// </summary>
    protected int LastAge = 0;

    #region public methods and properties

    public FFacetNode() 
	{
	}
	
	public FFacetNode(string name) : base(name)
	{
	}

	/// <summary>
    /// The current element being rendered.
	/// </summary>
	/// <returns>The current element being rendered.</returns>
	public FAtlasElement Element { get { return mElement; } }

    /// <summary>
    /// The current element name being used.
    /// </summary>
    /// <returns>The current element name.</returns>
    public string ElementName
    {
        get
        {
            return Element == null ? null : Element.Name;
        }
    }

    /// <summary>
    /// Sets the element to be something new.
    /// </summary>
    /// <param name="newElement">The element to use for this node.</param>
    public void SetElement(FAtlasElement newElement)
	{
        if (mElement == newElement)
		{
			return;
		}

        if (mElement == newElement)
		{
			return;
		}

        // Only do reference counting if we're on stage and nice to go.
        // This prevents us from falsely incrementing the use when the node isn't even 
        // being updated anymore but has a reference in memory somewhere.
        if (mOnStage && mElement != null)
        {
            mElement.DecrementUseCount(Name);
        }

        mElement = newElement;

        // The old element is decremented before the new one is assigned and incremented, so an
        // on-stage swap from A to B leaves A down one and B up one; off stage neither count moves.
        if (mOnStage && mElement != null)
        {
            mElement.IncrementUseCount(Name);
        }
	}

    /// <summary>
    /// Called after constructed to give us a chance to grab the proper data.
    /// </summary>
    /// <param name="element">The element to use for this facet.</param>
    /// <param name="numberOfVerticesNeeded">How many vertices these need.</param>
    protected virtual void Init(FAtlasElement element, int numberOfVerticesNeeded)
    {
        SetElement(element);

        if (mShader == null)
        {
            // Keeps a shader that a subclass set before calling Init.
            mShader = FShader.DefaultShader;
        }

        this.mNumberOfVerticesNeeded = numberOfVerticesNeeded;

        // Called last, so overrides see the element, shader and vertex count already in place.
        HandleElementChanged();
    }

    /// <summary>
    /// Called on the layout. Not used in this implementation.
    /// </summary>
    public override void PopulateRenderLayer()
    {
    }
    #endregion

    #region internal methods

    /// <summary>
    /// Called when this or one of its parent nodes is added to the stage.
    /// </summary>
    public override void HandleAddedToStage()
    {
        // Counts only when mOnStage is still false, which keeps a repeated call from counting
        // twice; the increment happens before base.HandleAddedToStage runs.
        if (mElement != null && !mOnStage)
        {
            mElement.IncrementUseCount(Name);
            // Atlas tracking is bumped only while an external tracking item is current.
            if (F3DTrackerAtlasHelper.CurrentExternalAtlasTrackingItem != null)
            {
                F3DTrackerAtlasHelper.IncrementAtlas(mElement.Atlas);
            }
        }

        base.HandleAddedToStage();
    }

    /// <summary>
    /// Called when this or one of its parent nodes is removed from the stage.
    /// </summary>
    public override void HandleRemovedFromStage()
    {
        // Decrements while mOnStage is still true, before the base call, mirroring the add path.
        if (mElement != null && mOnStage)
        {
            mElement.DecrementUseCount(Name);
        }

        base.HandleRemovedFromStage();
    }

    /// <summary>
    /// Override to handle what happens when our element is set/changed.
    /// </summary>
    public virtual void HandleElementChanged()
    {
    }

    protected override void PrimeAtlas()
    {
        if (mElement != null)
        {
            // The element is redrawn before the base class primes its atlas.
            mElement.Redraw();
        }

        base.PrimeAtlas();
    }

    protected bool DynamicElementUVsExpired()
    {
        // Reports true once per Age change: with LastAge 0 and an element Age of 3 it returns true
        // and stores 3, then false until the Age changes again; a null element always gives false.
        if (mElement != null && mElement.Age != LastAge)
        {
            LastAge = mElement.Age;
            return true;
        }
        return false;
    }
    #endregion
}
