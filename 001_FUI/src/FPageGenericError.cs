/*
 * Shows a short message banner near the bottom of the screen; the page pushes itself onto the HUD
 * when needed and removes itself after a countdown. TurnOnMessage and TurnOnError share one label
 * and differ only in sound and color. Each call restarts the timer, and a sound plays only when
 * the text changes. HandleUpdate counts down in unscaled time, so the countdown continues while
 * game time is scaled or paused, and it calls TurnOffError when the timer runs out.
 */
using UnityEngine;



public class FPageGenericError : FUIPage
{
	protected FNode mDialog;
	protected FNode mErrorNode;
	protected FSlicedSprite mErrorBackground;
	protected FLabel mErrorLabel;
	
	/// <summary>
	/// Seconds left before the banner is removed; 0 means no countdown is running.
	/// </summary>
	protected float mErrorTimer;

	public FPageGenericError() : base("GenericError")
	{
		mDialog = new FNode("GenericErrorDialog");
		mDialog.SetParent(this, false);

		mErrorNode = new FNode("GenericErrorNode");
		mErrorNode.SetParent(mDialog, false);
		
		mErrorBackground = new FSlicedSprite( Name + @".Error.Background", "BlackSquare.png" );
		mErrorBackground.Alpha = 0.7f;
		mErrorBackground.SetParent(mErrorNode, false);
		mErrorBackground.ExpandToFill(mErrorNode);
		
		mErrorLabel = new FLabel(Name + ".Error.Label", "DefaultStyle", string.Empty, 36.0f);
		mErrorLabel.Color = FColorNames.Get("UIError");
		mErrorLabel.Wrap = true;
		mErrorLabel.SetParent(mErrorNode, false);
	}
	
	public override void LayoutPage()
	{
		base.LayoutPage();
		
		Vector2 parentSize = new Vector2(Futile.Screen.Width, Futile.Screen.Height);
		
		if(mDialog != null)
		{
			mDialog.DockInside(this, InnerDock.Center, parentSize, 0.0f, 0.0f);
		}
		
		// The banner is half the screen width, floored, and 96 tall, raised 96 from the bottom. On
		// a 1920-wide screen it is 960 wide, and the label is inset to 956.
		Vector2 errorHolderSize = new Vector2(Mathf.Floor(Futile.Screen.Width * 0.5f), 96.0f);
		mErrorNode.DockInside(mDialog, InnerDock.BM, errorHolderSize, 0.0f, 96.0f);		
		mErrorLabel.DockInside(mErrorNode, InnerDock.Center, new Vector2(errorHolderSize.x - 4.0f, errorHolderSize.y - 4.0f), Vector2.zero);
		mErrorLabel.ClipWidth = errorHolderSize.x - 4.0f;
		
		MarkDirtyRecursive();
	}
	
	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();
	
		LayoutPage();
		
		TransitionIn( mDialog );
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();
		
		if(mErrorTimer > 0.0f)
		{
			mErrorTimer -= Time.unscaledDeltaTime;
			// Comparing against Epsilon rather than zero catches a timer that lands just above 0
			// after the subtraction.
			if(mErrorTimer <= Mathf.Epsilon)
			{
				TurnOffError(false);
			}			
		}
	}

	public void TurnOnMessage(string text, bool immediate, float timer=2f)
	{
		if(mErrorNode == null || mErrorLabel == null)
		{
			return;
		}
		
		if(!OnStage)
		{
			FApp.HUD.PushPage(this, true, false);
		}
		
		// Repeating the same text skips the sound, though the timer is still reset, which extends
		// the display.
		if(mErrorLabel.Text != text)
		{
			FApp.SoundManager.PlaySoundSet("UISuccess");
			
			mErrorLabel.Text = text;
		}
		
		mErrorLabel.Color = FColorNames.Get("UIEmphasis");
		mErrorTimer = timer;			
	}

	public void TurnOnError(string text, bool immediate, float timer=2f)
	{
		if(mErrorNode == null || mErrorLabel == null)
		{
			return;
		}
		
		if(!OnStage)
		{
			FApp.HUD.PushPage(this, true, false);
		}
		
		if(mErrorLabel.Text != text)
		{
			FApp.SoundManager.PlaySoundSet("UIFail");
			
			mErrorLabel.Text = text;
		}
		
		mErrorLabel.Color = FColorNames.Get("UIError");
		mErrorTimer = timer;
	}

	public void TurnOffError(bool immediate)
	{
		// Does nothing while the node is hidden; otherwise it removes the page and stops the
		// countdown.
		if(mErrorNode == null || !mErrorNode.Visible)
		{
			return;
		}

		FApp.HUD.RemovePage(this);
		mErrorTimer = 0.0f;
	}
		
	protected void CloseDialog()
	{
		FApp.SoundManager.PlaySoundSet("UIButtonClose");
		
		TransitionOut( mDialog );
	}
}
