/*
 * Keeps a list of selectable buttons and moves a highlight between them with a gamepad direction.
 * Adding the node to the stage selects the first button in gamepad mode, or clears the highlight
 * otherwise, and subscribes HandleUpdate to Futile's update signal until the node is removed. Each
 * update, the deadzone-filtered mNav drives SetSelectedButton(Vector2). That method finds the
 * nearest button lying roughly in that direction and marks it through the index overload.
 * PressSelectedButton acts on the button at mSelectedButton, choosing the action by its concrete
 * type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FUIButtonSelectionNode : FNode
{
	protected const float cSelectionChangeInterval = 0.2f;

	/// <summary>
	/// Index into mSelectableButtons. ClearSelectedButton sets it to -1, meaning no highlight, and
	/// the press and direction code treat any out-of-range value the same way.
	/// </summary>
	protected int mSelectedButton;

	protected List<IButtonSelectionInterface> mSelectableButtons = new List<IButtonSelectionInterface>();

	/// <summary>
	/// Wall-clock time before which a new direction is ignored; MinValue lets the first move go
	/// through at once.
	/// </summary>
	protected DateTime mSelectionChangeCooldown = DateTime.MinValue;

	/// <summary>
	/// Navigation direction read every update. Nothing in this class writes it, so it stays zero
	/// unless a derived class sets it.
	/// </summary>
	protected Vector2 mNav = Vector2.zero;

	public FUIButtonSelectionNode(string n) : base(n)
	{
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		if (FInputManager.GamepadMode)
		{
			if (mSelectableButtons.Count > 0)
			{
				SetSelectedButton(0);
			}
		}
		else
		{
			ClearSelectedButton();
		}

		Futile.Instance.AddSignalUpdate(HandleUpdate);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
	}

	protected override void HandleUpdate()
	{
		if (FInputManager.GamepadMode)
		{
			Vector2 vector = FInputManager.RadialDeadzoneFilter(mNav, 0.25f);
			if (!FUtil.Approximately(vector, Vector2.zero))
			{
				var dateTime = DateTime.Now;
				if (dateTime >= mSelectionChangeCooldown)
				{
					SetSelectedButton(vector);
					// With the stick held, the highlight steps at most once every 0.2 seconds
					// instead of once per frame.
					mSelectionChangeCooldown = dateTime.AddSeconds(0.2f);
				}
			}
		}
		else
		{
			ClearSelectedButton();
		}
	}

	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
	}

	protected virtual void PressSelectedButton()
	{
		if (mSelectedButton < 0 || mSelectedButton >= mSelectableButtons.Count)
		{
			return;
		}

		FUIButton fuibutton = mSelectableButtons[mSelectedButton] as FUIButton;
		if (fuibutton != null)
		{
			fuibutton.CheckHandleRelease();
			return;
		}

		// Toggle buttons flip their state instead of firing a release, and scroll items are
		// selected with both flags true. An entry that matches none of the three casts does
		// nothing.
		FUIToggleButton fuitoggleButton = mSelectableButtons[mSelectedButton] as FUIToggleButton;
		if (fuitoggleButton != null)
		{
			fuitoggleButton.Checked = !fuitoggleButton.Checked;
			return;
		}

		FUIScrollListItem fuiscrollListItem = mSelectableButtons[mSelectedButton] as FUIScrollListItem;
		if (fuiscrollListItem != null)
		{
			fuiscrollListItem.Select(true, true);
			return;
		}
	}

	public virtual void SetSelectedButton(int selection)
	{
		int num = mSelectableButtons.Count;
		if (selection < 0 || selection >= num)
		{
			return;
		}

		mSelectedButton = selection;
		for (int i = 0; i < num; i++)
		{
			IButtonSelectionInterface buttonSelectionInterface = mSelectableButtons[i];
			if (buttonSelectionInterface == null)
			{
				continue;
			}

			if (i == mSelectedButton)
			{
				buttonSelectionInterface.SetColor(Color.white);
				buttonSelectionInterface.ShowInteractButton();
				buttonSelectionInterface.SetSelected(true);
			}
			else
			{
				buttonSelectionInterface.SetColor(Color.grey);
				buttonSelectionInterface.HideInteractButton();
				buttonSelectionInterface.SetSelected(false);
			}
		}
	}

	public virtual void ClearSelectedButton()
	{
		int num = mSelectableButtons.Count;
		mSelectedButton = -1;
		for (int i = 0; i < num; i++)
		{
			IButtonSelectionInterface buttonSelectionInterface = mSelectableButtons[i];
			if (buttonSelectionInterface == null)
			{
				continue;
			}

			buttonSelectionInterface.SetColor(Color.white);
			buttonSelectionInterface.HideInteractButton();
			buttonSelectionInterface.SetSelected(false);
		}
	}

	protected void SetSelectedButton(Vector2 dir)
	{
		int num = mSelectableButtons.Count;
		if (num == 0)
		{
			return;
		}

		// With no valid current selection, any direction just selects the first button.
		if (mSelectedButton < 0 || mSelectedButton >= num)
		{
			SetSelectedButton(0);
			return;
		}

		FNode fnode = (mSelectableButtons[mSelectedButton].GetParent() != null) ? mSelectableButtons[mSelectedButton].GetParent() : mSelectableButtons[mSelectedButton].GetNode();
		Vector2 a = fnode.LocalToScreen((Vector2)mSelectableButtons[mSelectedButton].GetPosition());
		float num2 = 2000f;
		int num3 = -1;
		int num4 = 0;
		foreach (IButtonSelectionInterface buttonSelectionInterface in mSelectableButtons)
		{
			fnode = ((buttonSelectionInterface.GetParent() != null) ? buttonSelectionInterface.GetParent() : buttonSelectionInterface.GetNode());
			Vector2 vector = fnode.LocalToScreen((Vector2)buttonSelectionInterface.GetPosition());
			Vector2 vector2 = vector - a;
			// A candidate must lie within about 41 degrees of dir (cosine at least 0.75) and be
			// closer than the best so far. The current button has a zero offset, whose normalized
			// value is zero, so it never qualifies. Example: dir (1,0) and offset (100,50) give
			// dot 0.894 and distance 111.8, so the button is accepted; offset (100,100) gives dot
			// 0.707, so it is rejected. Nothing beyond 2000 screen units is chosen.
			if (Vector2.Dot(vector2.normalized, dir.normalized) >= 0.75f && num2 > vector2.magnitude)
			{
				num2 = vector2.magnitude;
				num3 = num4;
			}
			num4++;
		}

		// If no button qualified, num3 is -1, which the index overload rejects, so the highlight
		// stays where it was.
		SetSelectedButton(num3);
	}

	public void AddSelectableNode(IButtonSelectionInterface node)
	{
		if (mSelectableButtons.Contains(node))
		{
			return;
		}

		mSelectableButtons.Add(node);
	}

	public void RemoveSelectableNode(IButtonSelectionInterface node)
	{
		if (!mSelectableButtons.Contains(node))
		{
			return;
		}

		mSelectableButtons.Remove(node);
	}

	public void ClearSelectableNodes(bool clearSelectedButton)
	{
		if (clearSelectedButton)
		{
			ClearSelectedButton();
		}
		mSelectableButtons.Clear();
	}
}
