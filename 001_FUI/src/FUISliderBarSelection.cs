/*
 * A slider bar with the same IButtonSelectionInterface forwarding as the button version. Its
 * interact icon is attached only while shown, docked 64x64 outside the bar's top-right corner.
 * Unlike the button version, it does not reset the icon's sprite when showing it.
 */
using UnityEngine;


public class FUISliderBarSelection : FUISliderBar, IButtonSelectionInterface
{
	protected FSprite mInteractIcon;

	public FUISliderBarSelection(string name) : base(name)
	{
		string texture = "BlackSquare.png";

		mInteractIcon = new FSprite(Name + ".InteractIcon", texture);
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
		if (mInteractIcon != null)
		{
			mInteractIcon.SetParent(this, false);
			mInteractIcon.DockOutside(this, OuterDock.TopRight, 64.0f, 64.0f);
		}
	}

	public void HideInteractButton()
	{
		if (mInteractIcon != null)
		{
			mInteractIcon.Unparent();
		}
	}
}
