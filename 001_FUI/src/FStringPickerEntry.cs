/*
 * Builds and lays out one row of the string picker's scroll list and reports taps back to its
 * owning FPageStringPicker. The constructor creates a full-size collider, a sliced background, an
 * optional icon, the name label, an optional new-label and a wrapping details label. Colors are
 * set from the current and selectable flags. Placement happens later: SetParentContainerCollider
 * docks the labels around the icon or the left edge, and Layout sizes the background. Both read
 * the parent's EntrySize and EntryMargin at call time, so changes to those take effect on the next
 * layout.
 */
using System;
using UnityEngine;

//FStringPickerEntry class to encapsulate items inside FStringPicker.
public class FStringPickerEntry : FUIScrollListItem
{
	/// <summary>
	/// ItemSize is copied from the parent's EntrySize here, so the parent must have its entry size
	/// set before entries are built.
	/// </summary>
	public FStringPickerEntry(FPageStringPicker parent, int index, string name, string visibleName, string details, string icon, Vector2 defaultIconSize, bool current, bool selectable, bool isNew)
	{
		mPageStringPickerParent = parent;
		mIndex = index;
		mEntryName = name;
		mSelectable = selectable;

		ItemSize = mPageStringPickerParent.EntrySize;
		mDefaultIconSize = defaultIconSize;

		//Fake button
		mCollider = new FUICollider("StringPicker." + index + ".Collider", false);
		mCollider.SetParent(this, false);
		mCollider.AddSignalRelease(HandleRelease);
		// The collider fills the whole item, so a release anywhere on the row reaches
		// HandleRelease.
		mCollider.ExpandToFill(this, 0f, 0f);

		//Background
		mBackground = new FSlicedSprite("StringPicker." + index + ".Background", "Button002.png", -1);
		mBackground.SetParent(this, false);

		//Determine whether there's an icon
		if (!String.IsNullOrEmpty(icon) && Futile.AtlasManager.GetElementWithName(icon, true) != null)
		{
			// An icon exists only when the name is non-empty and the atlas holds that element;
			// otherwise mIcon stays null and the no-icon layout branch is used.
			mIcon = new FSprite();
			mIcon.Name = "StringPicker." + index + ".Icon";
			mIcon.SetParent(this, false);
			mIcon.SetSprite(icon);
			if (mSelectable)
				mIcon.Color = Color.white;
			else
				mIcon.Color = Color.grey;
		}

		//Entry label
		mEntryLabel = new FLabel("StringPicker." + index + ".EntryLabel", "DefaultStyle", string.Empty, 48f, false, true, false);
		mEntryLabel.SetParent(this, false);

		//If this matches the current,  then highlight it.
		if (current)
			mEntryLabel.Color = FColorNames.Get("UI.TextColor.Emphasis");
		else
			mEntryLabel.Color = FColorNames.Get("UI.TextColor.Title");

		//Text
		mEntryLabel.Text = visibleName;
		// Long names are shrunk rather than clipped to stay inside the label's bounds.
		mEntryLabel.ShrinkToFitContainer(true);

		//New label component.
		if (isNew)
		{
			mNewLabel = FApp.HUD.AllocateNewLabel("StringPicker." + index + ".NewLabel");
			mNewLabel.SetParent(this, false);
		}

		//Details label.
		string d = (!String.IsNullOrEmpty(details)) ? details : string.Empty;
		// A null details string becomes empty so the label always has text to measure.
		mDetailsLabel = new FLabel("StringPicker." + index + ".Details", "DefaultStyle", d, 36f, false, true, false);
		mDetailsLabel.SetParent(this, false);
		mDetailsLabel.Wrap = true;

		if (current)
			mDetailsLabel.Color = FColorNames.Get("UI.TextColor.Emphasis");
		else
			mDetailsLabel.Color = FColorNames.Get("UI.TextColor.Detail");
	}

	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
		if (mCollider != null)
			mCollider.SetParentContainerCollider(parentCollider);

		//Icon Layout
		if (mIcon != null)
		{
			//Determine our scale to match the original aspect ratio of our texture.
			Vector2 iconScale = new Vector2(mPageStringPickerParent.EntrySize.y - 8, mPageStringPickerParent.EntrySize.y - 8);
			// Non-square source sizes shrink the shorter axis to keep the aspect ratio. For
			// example, with EntrySize.y 128 and a 256x128 default size, the icon is 120x120, and y
			// is multiplied by 0.5, giving 120x60.
			if (mDefaultIconSize.x != mDefaultIconSize.y)
			{
				if (mDefaultIconSize.x > mDefaultIconSize.y)
					iconScale.y *= mDefaultIconSize.y / mDefaultIconSize.x;
				else
					iconScale.x *= mDefaultIconSize.x / mDefaultIconSize.y;
			}
			// The left inset is twice EntryMargin.x.
			mIcon.DockInside(this, InnerDock.Left, iconScale, mPageStringPickerParent.EntryMargin.x + mPageStringPickerParent.EntryMargin.x, 0);

			//Entry label sizes with icon
			mEntryLabel.DockCustom(mIcon, HorizSide.Right, mPageStringPickerParent.EntryMargin.x,
								   this, HorizSide.Right, -mPageStringPickerParent.EntryMargin.x, mBackground, VertSide.Top, -mPageStringPickerParent.EntryMargin.y,
								   mBackground, VertSide.Top, -48f - mPageStringPickerParent.EntryMargin.y);

			// The label is docked again using its measured TextHeight, replacing the fixed 48
			// height above; the details label then hangs from this bottom edge.
			mEntryLabel.DockCustom(mIcon, HorizSide.Right, mPageStringPickerParent.EntryMargin.x,
								   this, HorizSide.Right, -mPageStringPickerParent.EntryMargin.x, mBackground, VertSide.Top, -mPageStringPickerParent.EntryMargin.y,
								   mBackground, VertSide.Top, -mEntryLabel.TextHeight - mPageStringPickerParent.EntryMargin.y);

			// For example, an entry width of 608, an icon width of 120 and a margin of 12 give a
			// clip width of 608 - 120 - 12 - 12 = 464.
			mDetailsLabel.TextParams.ClipWidth = mPageStringPickerParent.EntrySize.x - mIcon.Width - mPageStringPickerParent.EntryMargin.x - mPageStringPickerParent.EntryMargin.x;
			mDetailsLabel.DockCustom(mIcon, HorizSide.Right, mPageStringPickerParent.EntryMargin.x,
									 this, HorizSide.Right, -mPageStringPickerParent.EntryMargin.x, mEntryLabel, VertSide.Bottom, 0, this, VertSide.Bottom, mPageStringPickerParent.EntryMargin.y);
		}
		//Layout entry text within container
		else
		{
			//Entry label sizes without icon
			mEntryLabel.DockCustom(this, HorizSide.Left, mPageStringPickerParent.EntryMargin.x,
								   this, HorizSide.Right, -mPageStringPickerParent.EntryMargin.x, mBackground, VertSide.Top, -mPageStringPickerParent.EntryMargin.y,
								   mBackground, VertSide.Top, -64f - mPageStringPickerParent.EntryMargin.y);

			// This re-docks the label to its measured text height, as in the icon branch,
			// replacing the fixed 64 height.
			mEntryLabel.DockCustom(this, HorizSide.Left, mPageStringPickerParent.EntryMargin.x,
								   this, HorizSide.Right, -mPageStringPickerParent.EntryMargin.x, mBackground, VertSide.Top, -mPageStringPickerParent.EntryMargin.y,
								   mBackground, VertSide.Top, -mEntryLabel.TextHeight - mPageStringPickerParent.EntryMargin.y);

			mDetailsLabel.DockCustom(this, HorizSide.Left, mPageStringPickerParent.EntryMargin.x,
									 this, HorizSide.Right, -mPageStringPickerParent.EntryMargin.x, mEntryLabel, VertSide.Bottom, 0f, this, VertSide.Bottom, mPageStringPickerParent.EntryMargin.y);
		}

		//New label component.
		if (mNewLabel != null)
			mNewLabel.DockInside(this, InnerDock.TopRight, ItemSize.x, ItemSize.y / 2f);
	}

	//Layout background
	public override void Layout()
	{
		// The background is centered and sized to the parent's EntrySize, not to ItemSize.
		mBackground.DockInside(this, InnerDock.Center, mPageStringPickerParent.EntrySize, 0f, 0f);
	}

	//This is triggered because of our overlapping fake button collider.
	protected void HandleRelease(FUICollider collider, FTouch touch)
	{
		//Selection handling -- force slot change if we wanted something ELSE.
		if (mPageStringPickerParent != null && mSelectable)
			mPageStringPickerParent.SelectEntry(mIndex, false);
	}

	//Variables
	protected FUICollider mCollider = null;
	protected FSlicedSprite mBackground = null;
	/// <summary>
	/// This is the index passed back to SelectEntry, and it is also used in child node names.
	/// </summary>
	protected int mIndex = -1;
	protected string mEntryName;
	protected FLabel mEntryLabel;
	protected FLabel mDetailsLabel;
	protected FSprite mIcon;
	protected Vector2 mDefaultIconSize = Vector2.zero;
	protected FPageStringPicker mPageStringPickerParent;
	protected FLabel mNewLabel;
	protected bool mSelectable = true;
}
