/*
 * Base modal page: a dialog node, an optional collider and an optional background sprite, all
 * sized to the full screen on every layout. Subclasses get links to back and next pages, title
 * strings, and transition overloads that register completion callbacks, each added only once.
 * While the page is on stage, HandleUpdate is subscribed to Futile's update signal. When
 * PregameAreaValid is set, showing the page activates its PregameArea, or deactivates all areas
 * when that area is null. IsPointOverNode tests a position against a node's extents converted from
 * its parent's space.
 */
using UnityEngine;
using System;

public class FPageShell : FUIPage
{
	public static readonly Vector2 cStackSize = new Vector2(420, 450);
	public static readonly Vector2 cStackMargin = new Vector2(32, 32);
	public static readonly Vector2 cStackButtonSize = new Vector2(420, 108);
	public static readonly Vector2 cStackButtonMargin = new Vector2(8, 16);

	public const float cPanelMargin = 16;

	protected FUICollider mDialogCollider;
	protected FNode mDialog;
	protected FSprite mBackground;

	/// <summary>
	/// Links to neighbouring shell pages, set by callers; this class itself does not follow them.
	/// </summary>
	protected FPageShell mBackPage;
	protected FPageShell mNextPage;

	protected Action mTransitionInComplete;
	protected Action mTransitionOutComplete;

	protected Vector2 mDialogSize = Vector2.zero;

	protected string mBackgroundImage = string.Empty;
	protected string mTitleText = string.Empty;
	protected string mTitleDetailsText = string.Empty;
	protected bool mDestroyWorldOnTransitionInComplete = true;

	public FPageShell(string name, string backgroundImage = null, bool useCollider = true)
	    : base(name)
	{
		Modal = true;

		mBackgroundImage = backgroundImage;

		if (useCollider)
		{
			mDialogCollider = new FUICollider(Name + ".DialogCollider", false);
			mDialogCollider.SetParent(this);
		}

		mDialog = new FNode(Name + ".Dialog");
		mDialog.SetParent(this);

		if (!string.IsNullOrEmpty(mBackgroundImage))
		{
			mBackground = new FSprite(Name + ".BackgroundImage", mBackgroundImage);
			mBackground.SetParent(mDialog);
			mBackground.DisableRenderLayerSharingRecursive();
		}

		// Off by default, so HandleAddedToStage leaves the pregame scenes alone unless a subclass
		// or caller turns it on.
		PregameAreaValid = false;
    }

	public FNode Dialog { get { return mDialog; } }

	public FPageShell BackPage { get { return mBackPage; } set { mBackPage = value; } }

	public FPageShell NextPage { get { return mNextPage; } set { mNextPage = value; } }

	public virtual string TitleText
	{
		get
		{
			return mTitleText;
		}
	}

    public string TitleDetailsText
    {
        get
        {
            return mTitleDetailsText;
        }
    }

    public string PregameArea { get; set; }
    public bool PregameAreaValid { get; set; }

    public override void LayoutPage()
    {
        base.LayoutPage();

		// The dialog always matches the current screen size, so a screen change is picked up on
		// the next layout.
		mDialogSize.x = Futile.Screen.Width;
		mDialogSize.y = Futile.Screen.Height;

        if (mDialog != null)
        {
            mDialog.DockInside(this, InnerDock.Center, mDialogSize);
        }

        if (mDialogCollider != null)
        {
            mDialogCollider.DockInside(mDialog, InnerDock.Center, mDialogSize);
        }

		if (mBackground != null)
		{
			mBackground.DockInside(mDialog, InnerDock.Center, mDialogSize);
		}

		MarkDirtyRecursive();
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Removing before adding means a second HandleAddedToStage still leaves one update
		// subscription.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);

		if (PregameAreaValid)
		{
			bool alreadyShowingWorld = true;

			// Because alreadyShowingWorld is true, the area is activated whenever PregameArea is
			// non-null; a null area deactivates all areas instead.
			if (alreadyShowingWorld && PregameArea != null)
			{
				FPregameSceneManager.ActivateArea(PregameArea);
			}
			else
			{
				FPregameSceneManager.DeactivateAll();
			}
		}
    }

	public virtual void SetupSpindle()
	{
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		// Drops the update subscription made when the page was added to the stage.
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}

	public virtual void DataCleared()
	{
	}

	#region Transitions

	protected override void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		base.OnCompleteTransitionIn(tween);

        if (mTransitionInComplete != null)
        {
            mTransitionInComplete();
        }
	}

	protected override void OnCompleteTransitionOut(AbstractGoTween tween)
	{
		base.OnCompleteTransitionOut(tween);

		if (mTransitionOutComplete != null)
		{
			mTransitionOutComplete();
		}
	}

	public override void StopAllTransitions()
	{
		// Only tweens targeting mDialog are stopped.
		if (mDialog != null)
		{
			Go.killAllTweensWithTarget(mDialog);
		}
	}

	public override void TransitionIn()
	{
		TransitionIn(mDialog);
	}

	public void TransitionIn(Action transitionInAction)
	{
		if (null != transitionInAction)
		{
			// Removing before adding keeps a callback from running twice when the same transition
			// is requested again.
			mTransitionInComplete -= transitionInAction;
			mTransitionInComplete += transitionInAction;
		}

		TransitionIn(mDialog);
	}

	public override void TransitionOut()
	{
		TransitionOut(mDialog);
	}

	public void TransitionOut(Action transitionOutAction)
	{
		if (null != transitionOutAction)
		{
			mTransitionOutComplete -= transitionOutAction;
			mTransitionOutComplete += transitionOutAction;
		}

		TransitionOut(mDialog);
	}

	#endregion

	#region New Content	

	public virtual int GetNewStuffCount()
	{
		return 0;
	}

	/// <summary>
	/// Moves the extents' centre from parent space to global space, then tests inclusive bounds on
	/// each axis that is not ignored. With extents of 100 by 50 centred at global (200,300), the
	/// point (240,310) is inside, while (260,310) is outside because xMax is 250. Ignoring an axis
	/// turns the test into a row or column check.
	/// </summary>
	protected bool IsPointOverNode(Vector2 position, FNode node, bool ignoreX = false, bool ignoreY = false)
	{
		// A null node, or a node with no parent, gives false, because its extents cannot be placed
		// on the screen.
		if (node == null || node.Parent == null)
			return false;

		var nodeScreenRect = node.Extents;
		nodeScreenRect.center = node.Parent.LocalToGlobal(nodeScreenRect.center);

		var ret = true;

		if (!ignoreX)
		{
			if (nodeScreenRect.xMin > position.x || nodeScreenRect.xMax < position.x)
				ret = false;
		}
		if (!ignoreY)
		{
			if (nodeScreenRect.yMin > position.y || nodeScreenRect.yMax < position.y)
				ret = false;
		}

		return ret;
	}

	#endregion
}
