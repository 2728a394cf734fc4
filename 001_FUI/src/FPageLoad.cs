/*
 * Shows a modal full-screen loading screen with a spinner and an optional cancel button, and
 * removes itself once a given coroutine ends. When the dialog finishes transitioning in,
 * OnFullyVisible runs, and then CoroutineToWaitFor is started if it is set. A second coroutine
 * waits on that one, clears the field and pops the page. The cancel button is parented only while
 * a cancel action is stored, which TurnOnCancelButton and TurnOffCancelButton switch.
 */
using System.Collections;
using UnityEngine;

public class FPageLoad : FUIPage
{
	protected FPageOkDialog mWaitDialog;

	protected FUICollider mBackgroundCollider;
	protected FNode mDialog;
	protected FSprite mBackground;
	protected FSprite mForeground;
	protected FUISpinner mSpinner;

	protected FUIButton mCancelButton;
	protected System.Action mCancelButtonAction;

	/// <summary>
	/// Must be assigned before the page transitions in; DoWaitForCoroutine clears it so it is not
	/// restarted the next time the page is shown.
	/// </summary>
	public IEnumerator CoroutineToWaitFor;

	public System.Action OnFullyVisible { get; set; }

	public FPageLoad(string name)
		: base(name)
	{
		SetDefaultTransitionInRight();

		Modal = true;

		mBackgroundCollider = new FUICollider("PageLoadCollider", false);
		mBackgroundCollider.SetParent(this, false);

		mDialog = new FNode("PageLoadDialog");
		mDialog.SetParent(this, false);

		mBackground = new FSprite("BlackSquare.png");
		mBackground.SetParent(mDialog, false);
		mForeground = new FSprite("Loading512x512.png");
		mForeground.SetParent(mDialog, false);

		mSpinner = new FUISpinner();
		mSpinner.InitializeSpinner(Color.white);
		mSpinner.SetParent(mDialog, false);

		mCancelButton = new FUIButton("Cancel");
		mCancelButton.SetBackground("Button000.png");
		mCancelButton.SetForegroundColor(FColorNames.Get("UITitle"));
		mCancelButton.SetText(FLoc.GetString("CancelButton"), "DefaultStyle", 36.0f, 8.0f);
		mCancelButton.SetParent(mDialog, false);
		mCancelButton.AddHandleRelease(HandleCancelButtonRelease);
	}

	public override void LayoutPage()
	{
		// One factor, screen height over the texture's y value, scales both axes; with a y of 512
		// on a 1024-high screen the factor is 2.
		Vector2 cBackSize = new Vector2(mBackground.TextureRect.x, mBackground.TextureRect.y);
		float cScaleY = Futile.Screen.Height/cBackSize.y;

		base.LayoutPage();

		mBackgroundCollider.DockInside(this, InnerDock.Center, Futile.Screen.Size);
		mDialog.DockInside(this, InnerDock.Center, Futile.Screen.Size);

		mBackground.DockInside(mDialog, InnerDock.Center, cBackSize * cScaleY, 0.0f, 0.0f);
		// The 512-square foreground is raised 256 above centre, and the 64-unit spinner sits 16
		// below it.
		mForeground.DockInside(mDialog, InnerDock.Center, new Vector2(512.0f, 512.0f), 0.0f, 256.0f);
		mSpinner.DockOutside(mForeground, OuterDock.Bottom, new Vector2(64.0f, 64.0f), 0.0f, -16.0f);
		// Docked on every layout, but whether it shows depends on the parenting done in
		// UpdateCancelButton.
		mCancelButton.DockInside(mBackground, InnerDock.Center, new Vector2(200.0f, 96.0f), 0.0f, -200.0f);

		UpdateCancelButton();
	}

	protected void UpdateCancelButton()
	{
		// With no action the button is detached from the tree; otherwise it is reattached under
		// the background.
		if (mCancelButtonAction == null)
		{
			mCancelButton.Unparent();
		}
		else
		{
			mCancelButton.SetParent(mBackground, false);
		}

		mCancelButton.MarkDirtyRecursive();
	}

	public void TurnOffCancelButton()
	{
		mCancelButtonAction = null;
		UpdateCancelButton();
	}

	public void TurnOnCancelButton(System.Action cancelAction)
	{
		mCancelButtonAction = cancelAction;
		UpdateCancelButton();
	}

	/// <summary>
	/// Releases do nothing while no action is stored.
	/// </summary>
	protected void HandleCancelButtonRelease(FUIButton button)
	{
		if (mCancelButtonAction != null)
		{
			mCancelButtonAction();
		}
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		LayoutPage();
		TransitionIn(mDialog);
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		if (mWaitDialog != null)
		{
			mWaitDialog = null;
		}
	}

	protected override void OnCompleteTransitionIn(AbstractGoTween tween)
	{
		base.OnCompleteTransitionIn(tween);

		if (OnFullyVisible != null)
		{
			OnFullyVisible();
		}

		if (CoroutineToWaitFor != null)
		{
			WaitForCoroutine(CoroutineToWaitFor);
		}
	}

	public void WaitForCoroutine(IEnumerator coroutineToStart)
	{
		// The work coroutine runs on the page, while the waiter runs through PelmeVioUtil and
		// yields on it. When the work ends, the waiter clears CoroutineToWaitFor and pops this
		// page.
		Coroutine coroutine = StartCoroutine(coroutineToStart);
		PelmeVioUtil.StartCoroutine(DoWaitForCoroutine(coroutine));
	}

	protected IEnumerator DoWaitForCoroutine(Coroutine coroutine)
	{
		yield return coroutine;
		CoroutineToWaitFor = null;
		FApp.HUD.PopPage(this, false);
	}
}
