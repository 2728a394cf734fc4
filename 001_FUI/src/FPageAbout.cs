/*
 * Shows a modal About dialog that fills a vertical scroll list from the "Data/TextNuggets" XML
 * asset, fading in and out. The list is built only the first time the page reaches the stage with
 * no items. AddAboutItemsToList turns each About-category element into one list item per line of
 * text, and only the first of those items carries the title and icon. LayoutPage docks every part,
 * resizes the items, lays out the list again and scrolls it to the top. The close button and
 * Escape both go through CloseDialog, which plays a sound and fades the dialog out.
 */
using System;
using UnityEngine;

using System.Text;
using System.Xml;


public class FPageAbout : FUIPage
{
	protected static readonly Vector2 cDialogSize = new Vector2(740f, 640f);
	protected static readonly Vector2 cTitleLabelSize = new Vector2(740f, 72f);
	protected static readonly Vector2 cTitleLabelOffset = new Vector2(0f, -32f);
	protected static readonly Vector2 cScrollListSize = new Vector2(660f, 480f);
	protected static readonly Vector2 cScrollListOffset = new Vector2(0f, 32f);
	/// <summary>
	/// Items are 32 narrower than the list, so each is 660 - 32 = 628 wide and 200 tall.
	/// </summary>
	protected static readonly Vector2 cScrollListItemSize = new Vector2(cScrollListSize.x - 32f, 200f);
	
	protected FUICollider mCollider;
	protected FNode mDialog;
	protected FSlicedSprite mBackground;
	protected FLabel mTitleLabel;
	protected FUIButton mCloseButton;
	
	protected FUIScrollListGrid mScrollList;

	public FPageAbout( string name )
		: base( name )
	{
		Modal = true;
		SepiaUnder = true;
		
		// The collider gets no size here; LayoutPage docks it over the full screen.
		mCollider = new FUICollider("AboutCollider", false);
		mCollider.SetParent(this, false);
		
		mDialog = new FNode("AboutDialog");
		mDialog.SetParent(this, false);

		mBackground = new FSlicedSprite("Dialog002.png");
		mBackground.SetParent(mDialog, false);
		mBackground.ExpandToFill(mDialog);
		
		mTitleLabel = new FLabel("DefaultStyle", FLoc.GetString("About.Title"), 72.0f);
		mTitleLabel.Color = FColorNames.Get("UI.TextColor.Title");
		mTitleLabel.Justify(FNode.Sides.Top, FNode.Sides.Center);
		mTitleLabel.Text = FLoc.GetString("About.Title");
		mTitleLabel.SetParent(mDialog, false);
		
		mCloseButton = new FUIButton( Name + "CloseButton" );
		mCloseButton.SetParent( mDialog, false );
		mCloseButton.SetBackground( "ButtonClose.png" );
		mCloseButton.AddHandleRelease(HandleCloseButton);
		
		mScrollList = new FUIScrollListGrid("AboutScrollList", FUIScrollListGrid.Orientations.Vertical, true);
		// The third size is 32 wide and as tall as the list, 480.
		mScrollList.UpdateSizes(cScrollListSize, cScrollListItemSize, new Vector2(32f, cScrollListSize.y));
		mScrollList.SetParent(mDialog, false);

		TransitionStyle = TransitionStyles.Fade;
	}	
	
	public override void LayoutPage()
	{
		base.LayoutPage();
		
		mCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size, 0.0f, 0.0f);

		mDialog.DockInside(this, InnerDock.Center, cDialogSize, 0.0f, 0.0f);
		mTitleLabel.DockInside(mDialog, InnerDock.TM, cTitleLabelSize, cTitleLabelOffset);
		mCloseButton.DockInside(mDialog, InnerDock.TL, FUI.Buttons.BackButtonSize, FUI.Buttons.BackButtonOffset);
		
		// Do not add to tab list
		mScrollList.DockInside(mDialog, InnerDock.BM, cScrollListSize, cScrollListOffset);
		
		// Each item is re-measured and has render-layer sharing turned off before
		// LayoutListContents runs, so the list places items by their refreshed sizes.
		for(int i = 0; i < mScrollList.NumberItems; i++)
		{
			FAboutListItem item = mScrollList.GetItem(i) as FAboutListItem;
			
			if(item != null)
			{
				item.RefreshItemSize();
				item.DisableRenderLayerSharingRecursive(true);
			}
		}
		mScrollList.LayoutListContents(true, false);

		MarkDirtyRecursive();
		
		// This runs after marking dirty, so every layout pass returns the view to the first item.
		mScrollList.ScrollToTop();
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		
		// Items are loaded once; later visits keep the existing list and skip the XML load.
		if(mScrollList.NumberItems <= 0)
		{
			AddAboutItemsToList();
		}
		
		// Layout has to follow item creation so that the new items get resized and positioned.
		LayoutPage();
		
		TransitionIn( mDialog );
	}
	
	protected void HandleCloseButton( FUIButton button )
	{
		CloseDialog();
	}
	
	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		
		TransitionOut( mDialog );
	}
	
	private void AddAboutItemsToList()
	{
		// Clearing first keeps a repeated call from duplicating entries.
		mScrollList.RemoveItems(true);
		
		XmlElement rootNode = FUtil.LoadXmlAsset("Data/TextNuggets");
		if(rootNode != null)
		{
			foreach (XmlNode childNode in rootNode.ChildNodes)
			{
				// Comments, whitespace and other non-element children are skipped.
				if (childNode.NodeType != XmlNodeType.Element)
					continue;

				XmlElement eachElement = childNode as XmlElement;
				
				string category = eachElement.GetAttrib("Category");
				if(string.IsNullOrEmpty(category))
					continue;

				// The match ignores case, so "about" or "ABOUT" also qualifies.
				if(string.Compare( category, "About", StringComparison.OrdinalIgnoreCase ) == 0)
				{
					string title = eachElement.GetAttrib("Title");
					string locTitle = eachElement.GetAttrib("LocTitle");
					// A literal Title takes precedence; the LocTitle key is looked up only when
					// Title fails FCoreUtil.Valid. Text and LocText follow the same rule below.
					if(!FCoreUtil.Valid(title) && FCoreUtil.Valid(locTitle))
					{
						title = FLoc.GetString(locTitle);
					}
					
					string text = eachElement.GetAttrib("Text");
					string locText = eachElement.GetAttrib("LocText");
					if(!FCoreUtil.Valid(text) && FCoreUtil.Valid(locText))
					{
						text = FLoc.GetString(locText);
					}
					// Unescape all of those \n for real new lines
					if(!string.IsNullOrEmpty(text))
					{
						text = System.Text.RegularExpressions.Regex.Unescape(text);
					}
					
					// For "A\nB\nC" three items are made: the first shows the icon and title, and
					// the last gets extra bottom padding. A single line gets both.
					string[] textSplit = text.Split( new string[] { "\r\n", "\n" }, StringSplitOptions.None );
					for(int i = 0; i < textSplit.Length; i++)
					{
						bool showIcon = (i == 0);
						bool showExtraBottomPadding = (i == (textSplit.Length - 1));
						FAboutListItem newItem = new FAboutListItem( cScrollListItemSize, title, textSplit[i], showIcon, showExtraBottomPadding );
						mScrollList.AddItem( newItem );
						
						// Only set this big title once
						if(title != null)
						{
							title = null;
						}
					}
				}
			}
		}
		
		mScrollList.LayoutListContents(true, false);
		mScrollList.MarkDirtyRecursive();		
		mScrollList.ScrollToTop();
	}
	
	public override void HandleKeyEvent( float deltaTime, FKeyEvent e )
	{
		if(e == null)
			return;

		// Escape is consumed here and closes the dialog; any other key passes through untouched.
		if(e.ConsumeMatchingKeyEvent(this, KeyCode.Escape))
		{
			CloseDialog();
			return;
		}		
	}

	public override void HandleGamepadEvent( float deltaTime, FGamepadEvent e )
	{
		if(e == null)
			return;
	}
}
