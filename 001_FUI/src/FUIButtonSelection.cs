/*
 * A button that implements IButtonSelectionInterface by forwarding to its own node state:
 * selection flag, colour, parent, node and position. Its interact icon sprite is created in the
 * constructor but is attached only between ShowInteractButton and HideInteractButton. While
 * attached, it is docked 64x64 inside the button's left edge with a 16 offset.
 */
using UnityEngine;


public class FUIButtonSelection : FUIButton, IButtonSelectionInterface
{
	protected FSprite mInteractIcon;
	
	public FUIButtonSelection(string name) : base(name)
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
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
	}
	
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
	}

	// Change button prompts if the control method change
	public void OnPromptArtChanged()
	{
		if (mInteractIcon != null)
		{
			mInteractIcon.SetSprite("BlackSquare.png");
		}
	}

	public void ShowInteractButton()
	{
		if (mInteractIcon != null)
		{
			mInteractIcon.SetSprite("BlackSquare.png");
			mInteractIcon.SetParent(this, false);
			mInteractIcon.DockInside(this, InnerDock.Left, 64.0f, 64.0f, 16.0f);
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
