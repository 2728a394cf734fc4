/*
 * A scroll-list row that shows one console history line as wrapped text, coloured by its history
 * type. The constructor fixes the row width from the given size and sets the row height to the
 * wrapped text height. Layout then docks the label inside the row. Output, warning and error lines
 * get an extra 20-unit indent beyond the margin, so they sit under the command that produced them.
 */
using System;

using UnityEngine;

public class FConsoleHistoryItem : FUIScrollListItem
{
	public const float cHeight = 30.0f;
	public static readonly Vector2 cDefaultMargin = new Vector2(8.0f, 8.0f);
	public static readonly Color cColorCommand = Color.white;
	public static readonly Color cColorSavedCommand = Color.grey;
	public static readonly Color cColorOutput = new Color(0.52f, 0.48f, 0.85f);
	public static readonly Color cColorWarning = Color.yellow;
	public static readonly Color cColorError = Color.red;
	
	/// <summary>
	/// Width of the row, taken once from the constructor's size.x; it is also the label's clip
	/// width, so text wraps at this width.
	/// </summary>
	protected readonly float cItemWidth;
	
	protected FConsoleHistoryType mType;
	protected FLabel mTextDisplay;
	protected string mText = string.Empty;
	
	public FConsoleHistoryItem(Vector2 size, string text, FConsoleHistoryType textType)
	{
		cItemWidth = size.x;
		mType = textType;
		mText = text;
		
		mTextDisplay = new FLabel("FixedWidth", string.Empty, 20.0f, false, false, false);
		mTextDisplay.SetParent(this, false);
		mTextDisplay.JustificationX = FNode.Sides.Left;
		mTextDisplay.JustificationY = FNode.Sides.Top;
		mTextDisplay.Text = text;
		mTextDisplay.Color = GetItemTextColor(textType);
		mTextDisplay.Wrap = true;
		// ClipWidth and Wrap are set before TextHeight is read below, so the measured height
		// covers every wrapped line.
		mTextDisplay.TextParams.ClipWidth = cItemWidth;
		
		// An empty string gives a zero-height row without querying the label.
		float textHeight = 0.0f;
		if (!string.IsNullOrEmpty(mTextDisplay.Text))
		{
			textHeight = mTextDisplay.TextHeight;
		}
		
		// The row height is exactly the text height, with no vertical margin added.
		ItemSize = new Vector2(cItemWidth, textHeight);
		
	}
	
	public string Text
	{
		get { return mText; }
	}
	
	public FConsoleHistoryType Type
	{
		get { return mType; }
	}
	
	public bool IsCommand
	{
		get { return ((mType == FConsoleHistoryType.Command) || (mType == FConsoleHistoryType.CommandSaved)); }
	}
	
	/// <summary>
	/// Left empty, so the row does nothing with the container's collider.
	/// </summary>
	public override void SetParentContainerCollider(FUICollider parentCollider)
	{
	}
	
	public override void Layout()
	{
		bool isOutput = ((mType == FConsoleHistoryType.CommandOutput) ||
						 (mType == FConsoleHistoryType.CommandWarning) ||
						 (mType == FConsoleHistoryType.CommandError));
		
		// With the 8-unit margin, output lines start at 28 and commands at 8. For a 1000-wide row,
		// an output label is 1000 - 28 - 8 = 964 wide.
		float horizOffset = (isOutput ? (cDefaultMargin.x + 20.0f) : cDefaultMargin.x);
		
		mTextDisplay.DockInside(this, InnerDock.TopLeft, ItemSize.x - horizOffset - cDefaultMargin.x, ItemSize.y, horizOffset, 0);
		
	}
	
	/// <summary>
	/// Command and any unlisted type both come out white.
	/// </summary>
	private Color GetItemTextColor(FConsoleHistoryType textType)
	{
		switch (textType)
		{
			case FConsoleHistoryType.Command:
				return cColorCommand;
					
			case FConsoleHistoryType.CommandSaved:
				return cColorSavedCommand;
				
			case FConsoleHistoryType.CommandOutput:
				return cColorOutput;
				
			case FConsoleHistoryType.CommandWarning:
				return cColorWarning;
				
			case FConsoleHistoryType.CommandError:
				return cColorError;
				
			default:
				return Color.white;
		}
	}
}
