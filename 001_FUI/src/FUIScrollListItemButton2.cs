/*
 * Wraps an FUIButton as a scroll-list row: the button is parented into and stretched over the row,
 * and the row's naming, container clipping and hit testing all go through the button and its
 * collider.
 */
using UnityEngine;

public class FUIScrollListItemButton2 : FUIScrollListItem
{
	protected FUIButton mButton;

    public FUIScrollListItemButton2(FUIButton button) : base()
    {
        mButton = button;
		mButton.SetParent(this);
		mButton.ExpandToFill(this);
        base.Name = mButton.Name + ".ScrollListItem";
	}

    public FUICollider Collider
    {
		get { return mButton.Collider; }
	}

    public override void SetParentContainerCollider( FUICollider parentCollider )
    {
		// Both checks matter because the row may hold a button with no collider, and then there is
		// nothing to connect to the list's container collider.
		if ( mButton != null && mButton.Collider != null ) {
			mButton.Collider.SetParentContainerCollider( parentCollider );
		}
	}

    /// <summary>
    /// Left empty because the button was already expanded to fill the row in the constructor.
    /// </summary>
    public override void Layout()
    {
	}

    public override bool IsMouseOver( Vector2 mousePos )
    {
		if( mButton != null && mButton.Collider.ContainsPoint( mousePos, null ) ) {
			return true;
		}
		else {
			return false;
		}
	}
}
