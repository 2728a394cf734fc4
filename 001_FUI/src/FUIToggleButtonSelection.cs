/*
 * A toggle button with the same IButtonSelectionInterface forwarding as the other selection types.
 * Its interact icon is hung on mLabel rather than the button itself.
 */
using UnityEngine;


public class FUIToggleButtonSelection : FUIToggleButton, IButtonSelectionInterface
{
	protected FSprite mInteractIcon;
	
	public FUIToggleButtonSelection(string name) : base(name)
	{
		string texture = "BlackSquare.png";

		mInteractIcon = new FSprite(Name+".InteractIcon", texture);
	}
	
	public void SetSelected(bool selected)
	{
		IsCurrentSelectionNodeItem = selected;
	}
	
	public void SetColor(Color color)
	{
		Color = color;
	}
	
	public FNode GetParent()
	{
		return Parent;
	}
	
	public FNode GetNode()
	{
		return this;
	}
	
	public Vector3 GetPosition()
	{
		return Position;
	}

	public void ShowInteractButton()
	{
		// FUIToggleButtonSelection inherits FUIToggleButton, which uses FLabel instead of FSpriteWithLabel
		if (mInteractIcon != null && mLabel != null)
		{
			mInteractIcon.SetParent(mLabel, false);
			mInteractIcon.DockOutside(mLabel, OuterDock.TopRight, 64.0f, 64.0f);
		}
	}

	public void HideInteractButton()
	{
		// Unparents the icon whether or not it was shown.
		if (mInteractIcon != null)
		{
			mInteractIcon.Unparent();
		}
	}
}
