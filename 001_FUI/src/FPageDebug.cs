/*
 * Displays a debug overlay: a frames-per-second readout in the bottom-right corner, with memory
 * use when it is available, plus a console panel that can be toggled. HandleUpdate calls UpdateFPS
 * every frame, and UpdateFPS averages per-frame rates over half-second windows of real time before
 * writing the label. The console and FPS display are shown or hidden by parenting or unparenting
 * them, so HasParent is the visibility state that LayoutPage and ToggleConsole rely on.
 */
using System;
using UnityEngine;

public class FPageDebug : FUIPage
{
	protected static readonly Vector2 cFpsDisplaySize = new Vector2(200.0f, 64.0f);
	protected static readonly Vector2 cFpsDisplayOffset = new Vector2(0.0f, 32.0f);
	protected const float cUpdateInterval = 0.5f;

	/// <summary>
	/// The running sum of per-frame rates, the frame count and the time left in the current window,
	/// measured from the real time of the last frame.
	/// </summary>
	protected float mAccum = 0f;
	protected int mFrames = 0;
	protected float mTimeLeft = 0f;
	protected float mLastTime = 0;
	
	protected FNode mFPSDisplay;
	protected FLabel mFPSText;
	protected FSlicedSprite mFPSBackground;
	
	protected FPanelConsole mConsole;

	public FPageDebug( string name )
		: base( name )
	{
		mFPSDisplay = new FNode();
		mFPSDisplay.SetParent(this, false);
		
		mFPSBackground = new FSlicedSprite("BlackSquare.png");
		mFPSBackground.SetParent(mFPSDisplay, false);
		
		mFPSText = new FLabel("FixedWidthStroke", "FPS <>", 32.0f, true, false);
		mFPSText.SetParent(mFPSDisplay, false);

		mConsole = new FPanelConsole();
		mConsole.SetParent(this, false);
		// The console is docked while attached so it takes its top-middle position, then detached
		// so it starts hidden.
		mConsole.DockInside(this, InnerDock.TM, mConsole.Size, 0.0f, 0.0f);
		mConsole.Unparent();
	}
	
	public FPanelConsole Console
	{
		get { return mConsole; }
	}
	
	public override void LayoutPage()
	{
		base.LayoutPage();
		
		mFPSDisplay.DockInside(this, InnerDock.BR, cFpsDisplaySize, cFpsDisplayOffset);

		mFPSBackground.Color = new Color(1.0f, 1.0f, 1.0f, 0.5f);
		mFPSBackground.DockInside(mFPSDisplay, InnerDock.Center, cFpsDisplaySize, 0.0f, 0.0f);
		
		mFPSText.Justify(FNode.Sides.Right, FNode.Sides.Center);
		mFPSText.DockInside(mFPSDisplay, InnerDock.Center, cFpsDisplaySize, 0.0f, 0.0f);
			
		FFPSGraph.PageDebugInit (this);
		// The console is attached for the dirty pass so it gets refreshed too, then detached again
		// if it had been closed.
		bool consoleOpen = mConsole.HasParent;
		
		mConsole.SetParent(this, false);
			
		MarkDirtyRecursive();
		
		if(!consoleOpen)
		{
			mConsole.Unparent();
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		mTimeLeft = cUpdateInterval;
		// Resetting the clock here keeps the first delta from spanning the time the page was off
		// stage.
		mLastTime = Time.realtimeSinceStartup;
	}
	
	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		UpdateFPS();
	}
	
	protected void UpdateFPS()
	{
		float delta = Time.realtimeSinceStartup - mLastTime;
		mLastTime = Time.realtimeSinceStartup;
		mTimeLeft -= delta;
		// This averages rates, not frames over time: frames of 0.01s and 0.03s give (100 + 33.3) /
		// 2 ≈ 66.7, where 2 / 0.04 would give 50.
		mAccum += 1.0f / delta;
		mFrames++;
	
		if(mTimeLeft <= 0.0f)
		{
			float fps = mAccum / (float)mFrames;
			// Dividing by 1048576 converts bytes to MB. Memory is shown only when the value is
			// positive.
			float memMB = (float)FMemDebug.GetMemUsage() / 1048576.0f;
		
			string text = "";
			text += memMB > 0.0f ? string.Format("\n{0:F2} ({1:F1}MB)", fps, memMB) : string.Format("\n{0:F2}", fps);
			
			// The label changes only while on stage, but the counters reset either way.
			if(mFPSText.OnStage)
			{
				mFPSText.Text = text;
			}
			
			mTimeLeft = cUpdateInterval;
			mAccum = 0.0f;
			mFrames = 0;
		}
	}
	
	public void ToggleConsole()
	{
		if(mConsole.HasParent)
		{
			mConsole.Unparent();
		}
		else
		{
			mConsole.SetParent(this, false);
		}
	}
	
	public void ShowFPS(bool v)
	{
		if(v)
		{
			// The display is docked again on every reattach so its position stays current.
			mFPSDisplay.SetParent(this, false);
			mFPSDisplay.DockInside(this, InnerDock.BR, cFpsDisplaySize, cFpsDisplayOffset);
			mFPSDisplay.MarkDirtyRecursive();
		}
		else
		{
			mFPSDisplay.Unparent();
		}
	}
	
	protected void HandleBugButton( FUIButton button )
	{
		FPluginRelay.ReportBug();
	}
}
