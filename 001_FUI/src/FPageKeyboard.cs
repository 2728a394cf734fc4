/*
 * Shows a dialog docked to the bottom of the screen that mirrors the platform touch-screen
 * keyboard and passes the typed text back to a caller. A caller runs OpenKeyboard, which stores
 * the callback, starting text, placeholder and options and then pushes this page. When the page
 * reaches the stage, it opens the TouchScreenKeyboard with those stored values, and each update
 * polls it. Cancel, done, the back key and a release on the full-screen collider all end in
 * FinishKeyboard, which reads the text, closes the keyboard, calls the callback with emoji removed
 * and transitions the dialog out.
 */
using UnityEngine;

public class FPageKeyboard : FUIPage
{
	protected const float cEntryTextPointSize = 48.0f;
	protected const float cInstructionTextPointSize = 24.0f;

	/// <summary>
	/// Full-screen touch area; a release on it cancels the input through DoClose.
	/// </summary>
	protected FUICollider mScreenCollider;
	/// <summary>
	/// Covers the same rectangle as the background, with the same size and offset; its release
	/// handler does nothing.
	/// </summary>
	protected FUICollider mCollider;
	protected FNode mDialog;

	protected FSlicedSprite mBackground;
	protected FLabel mEntryText;
	protected FLabel mInstructionText;

	/// <summary>
	/// Set by OpenKeyboard and cleared in HandleRemovedFromStage; FinishKeyboard invokes it, when
	/// set, with the success flag and the emoji-stripped text.
	/// </summary>
	protected System.Action<bool, string> OnKeyboardFinish;
	protected FKeyboardOptions mKeyboardOptions;

	protected string mDefaultText = string.Empty;
	protected string mPlaceholderText = string.Empty;

	/// <summary>
	/// Non-null only from HandleAddedToStage until FinishKeyboard or removal from the stage;
	/// HandleUpdate polls it only while it is set.
	/// </summary>
	protected TouchScreenKeyboard mKeyboard;

	public FPageKeyboard()
		: base("PageKeyboard")
	{
		TransitionDialogInEaseType = GoEaseType.ExpoOut;
		TransitionDialogOutEaseType = GoEaseType.SineIn;
		TransitionDialogInTime = 0.5f;
		TransitionDialogOutTime = 0.1f;
		TransitionFadeInTime = 0.25f;
		TransitionFadeOutTime = 0.1f;
		TransitionStyle = TransitionStyles.Bottom;

		mScreenCollider = new FUICollider("ScreenCollider", false);
		mScreenCollider.AddSignalRelease(HandleScreenColliderRelease);
		mScreenCollider.SetParent(this, false);

		mCollider = new FUICollider("DialogCollider", false);
		mCollider.AddSignalRelease(HandleColliderRelease);
		mCollider.SetParent(this, false);

		mDialog = new FNode("DialogRoot");
		mDialog.SetParent(this, false);

		mBackground = new FSlicedSprite("Background", "Dialog002.png");
		mBackground.SetParent(mDialog, false);
		mEntryText = new FLabel("EntryText", "DefaultStyle", string.Empty, cEntryTextPointSize);
		mEntryText.SetParent(mBackground, false);
		// The instruction string is looked up once here and is not refreshed in LayoutPage.
		mInstructionText = new FLabel("InstructionText", "DefaultStyle", FLoc.GetString("FinishKeyboardInput"), cInstructionTextPointSize);
		mInstructionText.SetParent(mBackground, false);
	}

	/// <summary>
	/// The dialog is 600x200 and raised 40 units from the bottom edge; the 560-wide labels leave 20
	/// units on each side.
	/// </summary>
	protected static readonly Vector2 cDialogSize = new Vector2(600.0f, 200.0f);
	protected static readonly Vector2 cDialogOffset = new Vector2(0.0f, 40.0f);

	protected static readonly Vector2 cEntryTextSize = new Vector2(560.0f, 60.0f);
	protected static readonly Vector2 cEntryTextOffset = new Vector2(0.0f, -20.0f);

	protected static readonly Vector2 cInstructionTextSize = new Vector2(560.0f, 36.0f);
	protected static readonly Vector2 cInstructionTextOffset = new Vector2(0.0f, 20.0f);

	public override void LayoutPage()
	{
		base.LayoutPage();

		mScreenCollider.DockInside(this, InnerDock.BottomLeft, Futile.Screen.Size);
		// The dialog collider uses exactly the background's size and offset, while the screen
		// collider and dialog root span the whole screen.
		mCollider.DockInside(this, InnerDock.Bottom, cDialogSize, cDialogOffset);
		mDialog.DockInside(this, InnerDock.Bottom, Futile.Screen.Size);

		mBackground.DockInside(mDialog, InnerDock.Bottom, cDialogSize, cDialogOffset);

		mEntryText.DockInside(mBackground, InnerDock.Top, cEntryTextSize, cEntryTextOffset);
		mInstructionText.DockInside(mBackground, InnerDock.Bottom, cInstructionTextSize, cInstructionTextOffset);

		MarkDirtyRecursive();
	}

	protected override void HandleUpdate()
	{
		base.HandleUpdate();

		if (mKeyboard != null)
		{
			// Cancel is tested before done, so a keyboard that reports both counts as cancelled.
			if (mKeyboard.wasCanceled)
			{
				FinishKeyboard(false);
			}
			else if (mKeyboard.done)
			{
				FinishKeyboard(true);
			}
			else
			{
				mEntryText.Text = FCoreUtil.StripEmoji(mKeyboard.text);
			}

			// This runs on every frame while a keyboard exists, including the frame that just
			// finished it, because mKeyboard was checked before FinishKeyboard. It calls the
			// activity's no-argument enableImmersiveSticky method through JNI, and the using
			// blocks dispose the Java references each time.
			using (AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
			using (AndroidJavaObject unityActivity = unityClass.GetStatic<AndroidJavaObject>("currentActivity"))
			{
				System.IntPtr methodID = AndroidJNIHelper.GetMethodID (unityActivity.GetRawClass (), "enableImmersiveSticky", "()V");
				AndroidJNI.CallVoidMethod (unityActivity.GetRawObject (), methodID, new jvalue[0]);
			}
		}
	}

	/// <summary>
	/// Only stores the arguments and pushes the page; the keyboard itself opens later in
	/// HandleAddedToStage, so the options must be passed here first.
	/// </summary>
	public void OpenKeyboard(System.Action<bool, string> onFinishCallback, FKeyboardOptions options, string text = "", string placeholderText = "")
	{
		OnKeyboardFinish = onFinishCallback;
		mDefaultText = text;
		mPlaceholderText = placeholderText;
		mKeyboardOptions = options;

		FApp.HUD.PushPage(FApp.HUD.PageKeyboard, true);
	}

	protected void FinishKeyboard(bool didFinish)
	{
		// With no open keyboard, the callback still fires but gets an empty string.
		string resultText = string.Empty;
		if (mKeyboard != null)
		{
			// The text is read before the keyboard is deactivated and nulled; nulling it stops
			// HandleUpdate from polling again.
			resultText = mKeyboard.text;
			mKeyboard.active = false;
			mKeyboard = null;
		}

		if (OnKeyboardFinish != null)
		{
			OnKeyboardFinish(didFinish, FCoreUtil.StripEmoji(resultText));
		}

		// The dialog transitions out even when no callback is set.
		TransitionOut();
	}

	public void DisableCollider()
	{
	}

	public override void HandleAddedToStage()
	{
		base.HandleAddedToStage();

		// Reads mKeyboardOptions fields directly, so OpenKeyboard must have set the options before
		// the page was pushed.
		mKeyboard = TouchScreenKeyboard.Open(mDefaultText, mKeyboardOptions.KeyboardType, mKeyboardOptions.Autocorrect, mKeyboardOptions.Multiline, mKeyboardOptions.Secure, false, mPlaceholderText);

		LayoutPage();
		TransitionIn(mDialog);

		FApp.SoundManager.PlaySoundSet("UI_CardMenu_Open");
	}

	public override void HandleRemovedFromStage()
	{
		base.HandleRemovedFromStage();

		// Closes any keyboard still open when the page leaves without FinishKeyboard, then clears
		// the callback and texts so the next open starts fresh.
		if (mKeyboard != null)
		{
			mKeyboard.active = false;
		}
		mKeyboard = null;

		OnKeyboardFinish = null;
		mDefaultText = string.Empty;
		mPlaceholderText = string.Empty;

		FApp.SoundManager.PlaySoundSet("UI_CardMenu_Close");
	}

	public override void TransitionOut()
	{
		TransitionOut(mDialog);
	}

	public void VoidCloseKeyboard()
	{
		FinishKeyboard(false);
	}

	/// <summary>
	/// Cancels the input and returns true to report the key as handled.
	/// </summary>
	public override bool HandleBackKey()
	{
		FinishKeyboard(false);
		return true;
	}

	protected void HandleScreenColliderRelease(FUICollider collider, FTouch touch)
	{
		DoClose();
	}

	protected void HandleColliderRelease(FUICollider collider, FTouch touch)
	{
	}

	/// <summary>
	/// Queues the cancel as a one-step action sequence on the dialog node instead of calling
	/// FinishKeyboard directly from the touch release handler.
	/// </summary>
	public void DoClose()
	{
		FUtil.Log("FPageKeyboard::DoClose()");

		FEntityActionSequence action = new FEntityActionSequence(new FEntityAction[]{
			new FEntityActionCallMethod(VoidCloseKeyboard)
		});
		mDialog.AddAction(action);
	}
}
