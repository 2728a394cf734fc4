/*
 * A modal debug console panel: a row of buttons at the top, a scrolling history list below it and
 * a command line docked at the bottom. While on stage, it listens to FConsoleCore output, warning,
 * error and command-executed events, and these only set HistoryDirty. The per-frame HandleUpdate
 * then rebuilds the whole list from FConsoleCore.History. An entered command is executed through
 * FConsoleCore, appended to FApp.PlayerData's console commands and saved. Buttons,
 * function-modified arrow keys, the scroll wheel and the gamepad stick cycle through those saved
 * commands via mHistoryIndex.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

/*
 * A panel containing the console.  It has a history window for commands and output,
 * a command line, and a button stack with some useful commands (close, previous command,
 * next command, execute command).
 *  
 */
public class FPanelConsole : FNode, FInputHandlerInterface
{
	/// <summary>
	/// Fraction of screen height the panel covers; 0.3 of a 1080-high screen gives 324.
	/// </summary>
	public const float cDefaultHeight = 0.3f;
	public const float cDefaultAlpha = 1.0f;

	public static readonly Vector2 cDefaultMargin = new Vector2(8.0f, 8.0f);	

	public const float cCommandLineHeight = 36.0f;
	
	protected FSlicedSprite mBackground = null;
	
	// history
	protected FSlicedSprite mHistoryBackground = null;
	protected FUIScrollListGrid mHistoryList = null;	
	
	// command line
	protected FTextEntry mCommandLineEntry = null;
	
	// command line background
	protected FSlicedSprite mCommandLineBackground = null;
	
	// button stack
	protected FNodeStack mButtonStack = null;
	
	// buttons
	protected FUIButton mCloseButton = null;
	protected FUIButton mNextCommandButton = null;
	protected FUIButton mPreviousCommandButton = null;
	protected FUIButton mExecuteCommandButton = null;
	
	// dimensions
	protected Vector2 mSize = Vector2.zero;
	protected Vector2 mHistorySize = Vector2.zero;
	/// <summary>
	/// Index into FApp.PlayerData.ConsoleCommands of the recalled command. -1 means none is
	/// recalled, so the next recall starts from the newest (previous) or the oldest (next).
	/// </summary>
	protected int mHistoryIndex = -1;
	protected Vector2 mCommandLineSize = Vector2.zero;
	
	// other members
	protected float mConsoleHeight = cDefaultHeight;
	protected float mConsoleAlpha = cDefaultAlpha;
	
	protected Vector2 mButtonStackSize = Vector2.zero;
	
	protected List<FUIButton> mCheatButtons = new List<FUIButton>();	
	
	/// <summary>
	/// Seconds the gamepad stick must wait between two recall steps.
	/// </summary>
	protected const float cGamepadNavChangeInterval = 0.2f;
	protected Vector2 mNav = Vector2.zero;
	/// <summary>
	/// Earliest time the stick may step again; MinValue lets the first push act at once.
	/// </summary>
	protected DateTime mGamepadNavCooldown = DateTime.MinValue;	

	protected bool IsOutputting = false;

	public FPanelConsole() : base("PanelConsole")
	{
		this.Modal = true;
		
		// The size is computed once here, from the screen and the current mConsoleHeight. On an
		// iPhone X the notch width is removed from both sides.
		mSize = new Vector2(Futile.Screen.Width, Futile.Screen.Height*mConsoleHeight);
		if (FApp.OnIPhoneX())
		{
			mSize.x -= FApp.cIPhoneXNotchSize.x*2.0f;
		}
		mButtonStackSize = new Vector2(mSize.x-cDefaultMargin.x*2.0f, 64.0f);
		// The history gets what remains after the 64 button row, the 36 command line and four 8
		// margins. For example, 324 - 64 - 36 - 32 = 192.
		mHistorySize = new Vector2(mSize.x-cDefaultMargin.x*2.0f, mSize.y-mButtonStackSize.y-cCommandLineHeight-cDefaultMargin.y*4.0f);
		mCommandLineSize = new Vector2(mSize.x-cDefaultMargin.x*2.0f, cCommandLineHeight);
		
		// Makes the first HandleUpdate fill the list.
		HistoryDirty = true;
		// background		
		mBackground = new FSlicedSprite("WhiteSquare.png", -1.0f);
		mBackground.SetParent(this, false);
		mBackground.Color = new Color(cDefaultHeight, cDefaultHeight, cDefaultHeight);
		
		// button stack
		mButtonStack = new FNodeStack("ConsoleButtonStack", FNodeStack.Modes.Horizontal, 32);
		mButtonStack.SetParent(this, false);
	

		mCloseButton = new FUIButton(Name+".CloseButton");
		mCloseButton.SetBackground("ButtonClose.png");
		mCloseButton.AddHandleRelease(HandleCloseButton);
		mButtonStack.StackChild(mCloseButton, new Vector2(64.0f, 64.0f));
	
		mNextCommandButton = FUI.Buttons.AllocateStandardButton(Name+".NextCommandButton", "NextButton", this.HandleNextCommandButton);		
		mButtonStack.StackChild(mNextCommandButton, new Vector2(200.0f, 64.0f));

		mPreviousCommandButton = FUI.Buttons.AllocateStandardButton(Name+".NextCommandButton", "PrevButton", this.HandlePreviousCommandButton);

		mButtonStack.StackChild(mPreviousCommandButton, new Vector2(200.0f, 64.0f));
		
		mExecuteCommandButton = FUI.Buttons.AllocateStandardButton(Name+".NextCommandButton", "ExecuteButton", this.HandleExecuteCommandButton);
		mButtonStack.StackChild(mExecuteCommandButton, new Vector2(200.0f, 64.0f));
		
		// history
		mHistoryBackground = new FSlicedSprite("BlackSquare.png", -1.0f);
		mHistoryBackground.SetParent(this, false);
		
		mHistoryList = new FUIScrollListGrid("ServerListList", FUIScrollListGrid.Orientations.Vertical, true);
		mHistoryList.ItemsUseScrollNodeAsRootMotionParent = true;
		mHistoryList.UpdateSizes(mHistorySize, new Vector2(mHistorySize.x-32.0f, 32.0f), new Vector2(32.0f, mHistorySize.y));
		mHistoryList.SetParent(mHistoryBackground, false);
		
		// command line background
		mCommandLineBackground = new FSlicedSprite("BlackSquare.png", -1.0f);
		mCommandLineBackground.SetParent(this, false);
		
		// command line
		mCommandLineEntry = new FTextEntry(Name+"CommandLineEntry", "FixedWidth", 20.0f, HorizSide.Left, VertSide.Top, 256, false, false);
		mCommandLineEntry.SetParent(mCommandLineBackground, false);
		
		mCommandLineEntry.SetKeyboardAutocorrect(false);
		
		// layout
		mBackground.DockInside(this, InnerDock.Center, mSize, 0, 0);
		mButtonStack.DockInside(this, InnerDock.TopCenter, mButtonStackSize, cDefaultMargin.x, -cDefaultMargin.y);
		// Placed below the button row: its 64 height plus a margin above and below it.
		mHistoryBackground.DockInside(this, InnerDock.TopCenter, mHistorySize, 0.0f, -mButtonStackSize.y-cDefaultMargin.y*2.0f);
		mHistoryList.ExpandToFill(mHistoryBackground);
		
		mCommandLineBackground.DockInside(this, InnerDock.BottomCenter, mCommandLineSize, 0.0f, cDefaultMargin.y);
		mCommandLineEntry.ExpandToFill(mCommandLineBackground);
		
		// Finishing the on-device keyboard runs the same path as pressing Return.
		mCommandLineEntry.AddHandleAppKeyboardFinished(HandleAppKeyboardFinished);

		mHistoryList.LayoutListContents(true, false);
		mHistoryList.MarkDirtyRecursive();
		mHistoryList.ClipToExtents = true;
		
		this.SetNestedClippingRecursive(false);
	}
	
	public Vector2 Size
	{
		get { return mSize; }
		set { mSize = value; }
	}
	
	public float ConsoleHeight
	{
		get { return mConsoleHeight; }
		set 
		{ 
			mConsoleHeight = value; 
		}
	}
	
	public float ConsoleAlpha
	{
		get { return mConsoleAlpha; }
		set { mConsoleAlpha = value; }
	}
	
	public bool HistoryDirty { get; set; }
			

	/// <summary>
	/// Clears the dirty flag and removes every item before anything else. With DisableConsoleSpew
	/// set, the list is left empty. Otherwise it adds one item per history entry in order, lays the
	/// list out and scrolls to the bottom so the newest line is visible.
	/// </summary>
	public void PopulateHistory()
	{
		HistoryDirty = false;
		
		mHistoryList.RemoveItems(true);
		
		if (FConfigCore.DisableConsoleSpew)
		{
			return;
		}
		
		foreach (FConsoleHistoryEntry entry in FConsoleCore.History)
		{
			FConsoleHistoryItem item = new FConsoleHistoryItem(mSize, entry.Text, entry.TextType);
			mHistoryList.AddItem(item);
		}
		
		mHistoryList.LayoutListContents(true, false);
		mHistoryList.MarkDirtyRecursive();
		mHistoryList.ScrollToBottom();
		mHistoryList.SetRootMotionRecursiveThisAsRoot();
	}
	
	/// <summary>
	/// Each Add is preceded by its matching Remove, so adding the panel to the stage again does not
	/// stack a second registration of the update or console handlers.
	/// </summary>
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
		ClearCommandLine();

		Futile.SetFocusNode(mCommandLineEntry);
		HistoryDirty = true;
		mHistoryList.ScrollToBottom();
		
		Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
		Futile.Instance.AddSignalUpdate(this.HandleUpdate);
		
		FConsoleCore.RemoveOutputEventListener(HandleOutput);
		FConsoleCore.RemoveWarningEventListener(HandleOutput);
		FConsoleCore.RemoveErrorEventListener(HandleOutput);
		FConsoleCore.RemoveCommandExecutedListener(HandleCommandExecuted);
		
		FConsoleCore.AddOutputEventListener(HandleOutput);
		FConsoleCore.AddWarningEventListener(HandleOutput);
		FConsoleCore.AddErrorEventListener(HandleOutput);
		FConsoleCore.AddCommandExecutedListener(HandleCommandExecuted);
	}
	
	/// <summary>
	/// Undoes every registration made on stage entry, so an off-stage panel neither updates nor
	/// reacts to console events.
	/// </summary>
	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();
		
		Futile.Instance.RemoveSignalUpdate(this.HandleUpdate);
		FConsoleCore.RemoveOutputEventListener(HandleOutput);
		FConsoleCore.RemoveWarningEventListener(HandleOutput);
		FConsoleCore.RemoveErrorEventListener(HandleOutput);
		FConsoleCore.RemoveCommandExecutedListener(HandleCommandExecuted);
	}
	
	/// <summary>
	/// Rebuilding is deferred to here, so several outputs in one frame cause a single rebuild.
	/// </summary>
	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		
		if (HistoryDirty)
		{
			PopulateHistory();
		}
		
		if (FInputManager.GamepadMode)
		{
			// Only the vertical axis is used after the 0.25 deadzone: up recalls the previous
			// command, down the next.
			Vector2 nav = FInputManager.RadialDeadzoneFilter(mNav, 0.25f);
			if (!Mathf.Approximately(nav.y, 0.0f))
			{
				DateTime now = DateTime.Now;
				
				// limit gamepad joystick nav to put some space between movements
				if (now >= mGamepadNavCooldown)
				{
					if (nav.y > 0.0f)
					{
						SelectPreviousCommand();
					}
					else if (nav.y < 0.0f)
					{
						SelectNextCommand();
					}
				
					// With a 0.2 s interval, a held stick steps through at most five commands per
					// second.
					mGamepadNavCooldown = now.AddSeconds(cGamepadNavChangeInterval);
				}
			}
		}
	}

	public override void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
	{
	}
	
	/// <summary>
	/// Escape clears the line, Return executes it, and Up/Down need the FunctionKey modifier to
	/// recall commands. Every other key is consumed by the panel.
	/// </summary>
	public override void HandleKeyEvent(float deltaTime, FKeyEvent e)
	{
		if (e == null)
		{
			return;
		}
		
		if (e.ConsumeMatchingKeyEvent(this, KeyCode.Escape))
		{
			ClearCommandLine();
		}
		else if (e.ConsumeMatchingKeyEvent(this, KeyCode.Return))
		{
			HandleCommandLineEnter();
		}
		else if (e.ConsumeMatchingKeyEvent(this, KeyCode.UpArrow, EventModifiers.FunctionKey))
		{

			SelectPreviousCommand();
		}
		else if (e.ConsumeMatchingKeyEvent(this, KeyCode.DownArrow, EventModifiers.FunctionKey))
		{
			SelectNextCommand();
		}
		else
		{
			e.Consume(this);
		}
	}
	
	/// <summary>
	/// The wheel recalls commands only while the panel is the hover node; negative scrolls to older
	/// commands.
	/// </summary>
	public override void HandleScrollWheelEvent(float deltaTime, FScrollWheelEvent e)
	{
		if (e == null)
		{
			return;
		}
		
		bool isHoverNode = Futile.IsHoverNode(this);
		if (isHoverNode && e.ConsumeMatchingScrollWheelEvent(this, FScrollWheelEvent.Dir.Negative))
		{
			SelectPreviousCommand();
		}
		else if (isHoverNode && e.ConsumeMatchingScrollWheelEvent(this, FScrollWheelEvent.Dir.Positive))
		{
			SelectNextCommand();
		}
		else
		{
			// default: consume it
			e.Consume(this);
		}
	}
	
	/// <summary>
	/// All text entry events are consumed by the panel.
	/// </summary>
	public override void HandleTextEntryEvent(float deltaTime, FTextEntryEvent e)
	{
		if (e == null)
		{
			return;
		}
		
		e.Consume(this);
	}

	public void HandleAppKeyboardFinished(FNode node, string text)
	{
		HandleCommandLineEnter();
	}

	/// <summary>
	/// Does nothing unless FCoreUtil.Valid accepts the text. Otherwise it executes, stores and
	/// saves the command, then clears the line, which also resets mHistoryIndex to -1.
	/// </summary>
	public void HandleCommandLineEnter()
	{
		if (!FCoreUtil.Valid(mCommandLineEntry.Text))
		{
			return;
		}
		
		FConsoleCore.Execute(mCommandLineEntry.Text, true);
		FApp.PlayerData.AddConsoleCommand(mCommandLineEntry.Text);
		FApp.PlayerData.Save();
		ClearCommandLine();
	}
	
	
	public void HandleOutput(string text)
	{
		// prevent reentrant outputs
		if (IsOutputting)
		{
			return;
		}
		
		// Only marks the list dirty; the rebuild happens in the next HandleUpdate.
		IsOutputting = true;
		HistoryDirty = true;
		IsOutputting = false;
	}
	
	public void HandleCommandExecuted(string text)
	{
		HistoryDirty = true;
	}
	
	public void ClearCommandLine()
	{
		mCommandLineEntry.SetText(string.Empty);
		mHistoryIndex = -1;
	}
	
	/// <summary>
	/// Walks backwards with wraparound. With 3 saved commands, the index goes -1 → 2 → 1 → 0 → 2.
	/// With none saved, the line is just cleared.
	/// </summary>
	public void SelectPreviousCommand()
	{
		List<string> consoleCommands = FApp.PlayerData.ConsoleCommands;
		
		if (consoleCommands.Count <= 0)
		{
			ClearCommandLine();
			return;
		}
		
		if (mHistoryIndex < 0)
		{
			mHistoryIndex = (consoleCommands.Count-1);
		}
		else
		{
			mHistoryIndex--;
			if (mHistoryIndex < 0)
			{
				mHistoryIndex = (consoleCommands.Count - 1);
			}
		}
		
		mCommandLineEntry.SetText(consoleCommands[mHistoryIndex]);
	}
	
	/// <summary>
	/// Walks forwards with wraparound. With 3 saved commands, the index goes -1 → 0 → 1 → 2 → 0.
	/// </summary>
	public void SelectNextCommand()
	{
		List<string> consoleCommands = FApp.PlayerData.ConsoleCommands;
		
		if (consoleCommands.Count <= 0)
		{
			ClearCommandLine();
			return;
		}
		
		if (mHistoryIndex < 0)
		{
			mHistoryIndex = 0;
		}
		else
		{
			mHistoryIndex++;
			if (mHistoryIndex >= consoleCommands.Count)
			{
				mHistoryIndex = 0;
			}
		}
		
		mCommandLineEntry.SetText(consoleCommands[mHistoryIndex]);
	}
	
	/// <summary>
	/// Button release handlers
	/// </summary>
	protected void HandleCloseButton(FUIButton button)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		// Closes the console through the HUD's debug page toggle.
		FApp.HUD.PageDebug.ToggleConsole();		
	}
	
	protected void HandleNextCommandButton(FUIButton button)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		SelectNextCommand();		
	}
	
	protected void HandlePreviousCommandButton(FUIButton button)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		SelectPreviousCommand();
	}
	
	protected void HandleExecuteCommandButton(FUIButton button)
	{
		FApp.SoundManager.PlaySoundSet("UIButton");
		HandleCommandLineEnter();
	}
	
	
	
	/// <summary>
	/// enabled is fixed at false, so each listed button is disabled. Enable is called only on
	/// buttons whose state differs.
	/// </summary>
	protected void UpdateCheatButtons()
	{
		bool enabled = false;
		
		if (mCheatButtons != null)
		{
			for (int i = 0; i < mCheatButtons.Count; i++)
			{
				FUIButton button = mCheatButtons[i];
				if (button.Enabled != enabled)
				{
					button.Enable(enabled);
				}
			}
		}
	}
}
