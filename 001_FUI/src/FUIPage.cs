/*
 * Runs one UI page node: it positions a pair of black letterbox bars, animates a dialog node in
 * and out with tweens, and shows short-lived floating text labels ("flyoffs"). Transitions set
 * TransitionInInProgress or TransitionOutInProgress while a tween runs, and the tween's completion
 * callback clears the flag. When an out transition finishes, the page removes itself from the HUD.
 * Flyoffs are queued and released one every 0.25 seconds, or merged straight into an active label
 * with the same type and target. Labels that overlap are recorded in pairs, and each frame's
 * update pushes those pairs apart.
 */
using System;
using System.Linq;
using UnityEngine;
using System.Text;
using System.Collections;
using System.Collections.Generic;

/**
 * Page manages a logical UI page, typically in a menu of some type. Page handles:
 *  - Its own layout
 *  - It's own animation on/off
 */
public class FUIPage : FNode
{
	/// <summary>
	/// Picks which properties TransitionIn and TransitionOut tween. Fade tweens alpha only. Left,
	/// Right, Top and Bottom slide from an offset derived from the dialog's extents. The Position
	/// styles use TransitionInPosition and TransitionOutPosition. Scale grows from zero.
	/// </summary>
	public enum TransitionStyles
	{
		None,
		Fade,
		Left,
		Right,
		Top,
		Bottom,
		Position,
		FadePosition,
		Scale,
		ScalePosition,
	}
	/// <summary>
	/// Seconds used by AnimateLetterboxBars whenever its animTime argument is negative.
	/// </summary>
	public const float cLetterboxAnimTime = 0.35f;
	
	protected bool mHandlingResize;

	/// <summary>
	/// Each bar is a node holding a collider and a black sprite, both sized to the bar in
	/// LayoutPage. The bars are built in the constructor but are only parented by AddLetterboxBars
	/// or AnimateLetterboxBars.
	/// </summary>
	protected FNode mLetterboxTopBar;
	protected FUICollider mLetterboxTopBarCollider;
	protected FSprite mLetterBoxTopBarBackground;
	
	protected FNode mLetterboxBottomBar;
	protected FUICollider mLetterboxBottomBarCollider;
	protected FSprite mLetterboxBottomBarBackground;

	/// <summary>
	/// When false, the next TransitionIn skips the animation, completes at once and sets this back
	/// to true, so only one transition is skipped.
	/// </summary>
	protected bool mDoTransition;
	
	protected int mPageDepth;
	protected bool mHackDepth;

	/// <summary>
	/// Flyoffs currently animating, grouped by type and searched by TargetID to find a merge
	/// target. Entries are removed by the last action in each label's sequence.
	/// </summary>
	protected Dictionary<FlyoffTypes, List<FFlyoffString>> mActiveFlyoffMap;
	/// <summary>
	/// Pairs of flyoffs whose label bounds overlapped when the first of the pair was created.
	/// Cleared only when the last active flyoff finishes.
	/// </summary>
	protected List<FTuple<FFlyoffString, FFlyoffString>> mInstersectingFlyoffs;
	/// <summary>
	/// Flat list of the same active flyoffs held in mActiveFlyoffMap. It is used for overlap tests
	/// and the per-frame update.
	/// </summary>
	protected List<FFlyoffString> mActiveFlyoffs;

	/// <summary>
	/// Scratch rectangles reused for every overlap test in FlyoffString instead of being created
	/// per test.
	/// </summary>
	private Rect mBoundsA = new Rect();
	private Rect mBoundsB = new Rect();
	
#region Public Interface
	
	protected bool mDarkened;
	/// <summary>
	/// Holds the drain coroutine only while it runs. QueueFlyoffString starts a new one only when
	/// this is null, so at most one drains the queue.
	/// </summary>
	private Coroutine mFlyoffRoutine;
	private Queue<FFlyoffString> mFlyoffQueue = new Queue<FFlyoffString>();

	/// <summary>
	/// Starts with the page off and fade defaults. The letterbox bars are built unparented and
	/// unsized, and the flyoff collections start empty.
	/// </summary>
	public
	FUIPage(string n)
	{
		Name = n;
		On = false;
		
		SetDefaultTransitionInFade();
		
		mDarkened = false;
		DarkenLower = false;
		
		TransitionInInProgress = false;
		TransitionOutInProgress = false;
		
		mLetterboxTopBar = new FNode();
		mLetterboxTopBarCollider = new FUICollider(string.Empty, false);
		mLetterboxTopBarCollider.SetParent(mLetterboxTopBar, false);
		mLetterBoxTopBarBackground = new FSprite("WhiteSquare.png");
		mLetterBoxTopBarBackground.SetParent(mLetterboxTopBar, false);
		mLetterBoxTopBarBackground.Color = UnityEngine.Color.black;
		
		mLetterboxBottomBar = new FNode();
		mLetterboxBottomBarCollider = new FUICollider(string.Empty, false);
		mLetterboxBottomBarCollider.SetParent(mLetterboxBottomBar, false);
		mLetterboxBottomBarBackground = new FSprite("WhiteSquare.png");
		mLetterboxBottomBarBackground.SetParent(mLetterboxBottomBar, false);
		mLetterboxBottomBarBackground.Color = UnityEngine.Color.black;

		mActiveFlyoffMap = new Dictionary<FlyoffTypes, List<FFlyoffString>>();
		mInstersectingFlyoffs = new List<FTuple<FFlyoffString, FFlyoffString>>();
		mActiveFlyoffs = new List<FFlyoffString>();
	}
	
	public TransitionStyles TransitionStyle
	{ 
		get; 
		set; 
	}
	
	public bool DoTransition
	{
		get { return mDoTransition; }
		set { mDoTransition = value; }
	}

	public Vector2 TransitionInPosition
	{
		get; 
		set;
	}
	
	public GoEaseType TransitionDialogInEaseType
	{
		get;
		set;
	}
	
	public float TransitionDialogInTime
	{
		get;
		set;
	}
	
	public float TransitionFadeInTime
	{
		get;
		set;
	}

	public Vector2 TransitionOutPosition
	{
		get; 
		set;
	}
	
	public GoEaseType TransitionDialogOutEaseType
	{
		get;
		set;
	}
	
	public float TransitionDialogOutTime
	{
		get;
		set;
	}
	
	public float TransitionFadeOutTime
	{
		get;
		set;
	}
	
	public bool IsTransitioning
	{
		get
		{
			return TransitionInInProgress || TransitionOutInProgress;
		}
	}
	
	public bool TransitionInInProgress
	{
		get;
		set;
	}
	
	public bool TransitionOutInProgress
	{
		get;
		set;
	}

	public bool On
	{
		get;
		set;
	}

	public bool IsTopPage
	{
		get
		{
			return FApp.HUD.TopPage == this;
		}
	}

	public bool Darkened
	{
		get { return mDarkened; }
	}
	
	public bool DarkenLower
	{
		get;
		set;
	}
	
	/// <summary>
	/// Docks each bar inside the page, full screen width and 150 high, then stretches its collider
	/// and sprite to fill it. It then sets the extents to a screen-sized rectangle centred on the
	/// origin; for example, a 1920x1080 screen gives (-960, -540, 1920, 1080).
	/// </summary>
	public virtual void
	LayoutPage()
	{
		mLetterboxTopBar.DockInside(this, InnerDock.Top, Futile.Screen.Width, 150, 0, 0);
		mLetterboxTopBarCollider.ExpandToFill(mLetterboxTopBar);
		mLetterBoxTopBarBackground.ExpandToFill(mLetterboxTopBar);
		
		mLetterboxBottomBar.DockInside(this, InnerDock.Bottom, Futile.Screen.Width, 150, 0, 0);
		mLetterboxBottomBarCollider.ExpandToFill(mLetterboxBottomBar);
		mLetterboxBottomBarBackground.ExpandToFill(mLetterboxBottomBar);

		MarkDirtyRecursive();
		_mExtentsDoNotCallDirectly.Set(Futile.Screen.Width * -0.5f, Futile.Screen.Height * -0.5f, Futile.Screen.Width, Futile.Screen.Height);
	}

	/// <summary>
	/// Fade defaults. TransitionIn and TransitionOut tween alpha over the dialog times (0.25s), not
	/// over the fade times stored here.
	/// </summary>
	protected void
	SetDefaultTransitionInFade()
	{
		TransitionStyle = TransitionStyles.Fade;
		TransitionInPosition = Vector2.zero;
		TransitionDialogInEaseType = GoEaseType.BackOut;
		
		TransitionOutPosition = Vector2.zero;
		TransitionDialogOutEaseType = GoEaseType.BackIn;
		
		TransitionDialogInTime = 0.25f;
		TransitionDialogOutTime = 0.25f;
		
		TransitionFadeInTime = 0.15f;
		TransitionFadeOutTime = 0.10f;
	}
	
	/// <summary>
	/// Leaves TransitionInPosition and TransitionOutPosition untouched, because the Right style
	/// takes its offset from the dialog's width.
	/// </summary>
	protected void
	SetDefaultTransitionInRight()
	{
		TransitionStyle = TransitionStyles.Right;
		TransitionDialogInEaseType = GoEaseType.ExpoOut;
		TransitionDialogOutEaseType = GoEaseType.SineIn;
		
		TransitionDialogInTime = 0.25f;
		TransitionDialogOutTime = 0.25f;
		
		TransitionFadeInTime = 0.1f;
		TransitionFadeOutTime = 0.1f;
	}
#endregion

#region FNode Interface

	protected override
	bool
	HasConstraintError()
	{
		return false;
	}
	
	/// <summary>
	/// Clears both transition flags in case the page was removed mid-tween. Removing the handler
	/// before adding it keeps it registered at most once. The tint is reset to white, and the page
	/// name is reported as a screen view.
	/// </summary>
	public override void
	HandleAddedToStage()
	{
		TransitionInInProgress = false;
		TransitionOutInProgress = false;
		
 		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		Futile.Instance.AddSignalUpdate(HandleUpdate);
		base.HandleAddedToStage();

		On = true;
		
		// Ensure color is correct
		this.Color = UnityEngine.Color.white;
		
		FApp.TrackScreenView(Name);
	}
	
	/// <summary>
	/// Unregisters the per-frame handler so flyoff deoverlapping stops while the page is off stage.
	/// </summary>
	public override void
	HandleRemovedFromStage()
	{
		Futile.Instance.RemoveSignalUpdate(HandleUpdate);
		base.HandleRemovedFromStage();

		On = false;
	}
	
	/// <summary>
	/// The extents rectangle is centred on the origin, so its center, and therefore the page
	/// position, is (0, 0) for any screen size.
	/// </summary>
	public override void
	SelfResizeExtents()
	{
		_mExtentsDoNotCallDirectly.Set(Futile.Screen.Width * -0.5f, Futile.Screen.Height * -0.5f, Futile.Screen.Width, Futile.Screen.Height);
		this.Position = _mExtentsDoNotCallDirectly.center;
	}

	/// <summary>
	/// While any overlapping pairs exist, runs 15 push-apart passes per frame. Each pass can shift
	/// each pair's offsets by up to 26 units.
	/// </summary>
	protected override void 
	HandleUpdate()
	{
		base.HandleUpdate();

		if (mInstersectingFlyoffs.Count > 0) {
			for (int i = 0;i < 15;i++) {
				DeoverlapFlyoffs();
			}
		}

 		if (mActiveFlyoffs.Count > 0) {
			SyncFlyoffPositions();
 		}

	}
	
	/// <summary>
	/// Gives the dialog's resting position. This is the configured position for the Position styles
	/// and the origin for every other style.
	/// </summary>
	protected Vector2 
	GetTransitionInPosition(FNode node, TransitionStyles transitionStyle)
	{
		switch (transitionStyle)
		{
			case TransitionStyles.Fade:
			{
				return Vector2.zero;
			}
			case TransitionStyles.Position:
			case TransitionStyles.FadePosition:
			case TransitionStyles.ScalePosition:
			{
				return TransitionInPosition;
			}
			case TransitionStyles.Left:
			case TransitionStyles.Right:
			case TransitionStyles.Top:
			case TransitionStyles.Bottom:
			case TransitionStyles.Scale:
			{
				return Vector2.zero;
			}
		}
		return Vector2.zero;
	}
	
	/// <summary>
	/// Gives where the dialog sits when hidden. Slide styles go one unit beyond the dialog's own
	/// size; for example, an 800-wide dialog with Left gives (-801, 0). A null node gives zero.
	/// </summary>
	protected Vector2 
	GetTransitionOutPosition(FNode node, TransitionStyles transitionStyle)
	{
		switch (transitionStyle)
		{
			case TransitionStyles.Fade:
			{
				return Vector2.zero;
			}
			case TransitionStyles.Position:
			case TransitionStyles.FadePosition:
			case TransitionStyles.ScalePosition:
			{
				return TransitionOutPosition;
			}
			case TransitionStyles.Left:
			case TransitionStyles.Right:
			case TransitionStyles.Top:
			case TransitionStyles.Bottom:
			{
				if (node == null)
				{
					return Vector2.zero;
				}
				Vector2 position = Vector2.zero;
				if (transitionStyle == TransitionStyles.Left)
				{
					position.x = -(node.Extents.width + 1);
				}
				else if (transitionStyle == TransitionStyles.Right)
				{
					position.x = (node.Extents.width + 1);
				}
				else if (transitionStyle == TransitionStyles.Top)
				{
					position.y = (node.Extents.height + 1);
				}
				else if (transitionStyle == TransitionStyles.Bottom)
				{
					position.y = -(node.Extents.height + 1);
				}
				return position;
			}
			case TransitionStyles.Scale:
			{
				return Vector2.zero;
			}
		}
		return Vector2.zero;
	}
	
	public virtual void
	TransitionIn()
	{
	}
	
	protected virtual void 
	TransitionIn(FNode dialog)
	{
		TransitionIn(dialog, TransitionDialogInTime, TransitionFadeInTime, TransitionStyle);
	}
	
	/// <summary>
	/// A null dialog, or an unlisted style such as None, completes immediately. Otherwise the
	/// dialog is first snapped to its hidden state (alpha 0, scale 0 or 0.01, or the out position)
	/// and then tweened to its resting state over dialogTime. The tween's onComplete clears
	/// TransitionInInProgress.
	/// </summary>
	protected virtual void
	TransitionIn(FNode dialog, float dialogTime, float fadeTime, TransitionStyles transitionStyle)
	{
		if (DoTransition == false)
		{
			DoTransition = true;
			ForceTransitionComplete();
			return;
		}
		TransitionInInProgress = true;
		
		// Both positions are Vector2 values widened to Vector3 with z = 0.
		Vector3 inPosition = this.GetTransitionInPosition(dialog, transitionStyle);
		Vector3 outPosition = this.GetTransitionOutPosition(dialog, transitionStyle);

		if (dialog == null)
		{
			OnCompleteTransitionIn(null);
			return;
		}
		
		switch (transitionStyle)
		{
			case TransitionStyles.Fade:
			case TransitionStyles.FadePosition:
			{
				if (dialog != null)
				{
					dialog.Position = inPosition;
					dialog.Alpha = 0;
					Go.to(dialog, dialogTime, new GoTweenConfig().floatProp("Alpha", 1, false).onComplete(OnCompleteTransitionIn));
				}
				break;
			}
			case TransitionStyles.Left:
			case TransitionStyles.Right:
			case TransitionStyles.Top:
			case TransitionStyles.Bottom:
			case TransitionStyles.Position:
			{
				if (dialog != null)
				{
					dialog.Position = outPosition;
					Go.to(dialog, dialogTime, new GoTweenConfig().vector2Prop("Position", inPosition, false).setEaseType(TransitionDialogInEaseType).onComplete(OnCompleteTransitionIn));
				}
				break;
			}
			case TransitionStyles.Scale:
			{
				if (dialog != null)
				{
					dialog.Position = inPosition;
					dialog.Scale = 0;
					Go.to(dialog, dialogTime, new GoTweenConfig().floatProp("Scale", 1, false).setEaseType(TransitionDialogInEaseType).onComplete(OnCompleteTransitionIn));
				}
				break;
			}
			case TransitionStyles.ScalePosition:
			{
				if (dialog != null)
				{ 
					dialog.Position = outPosition;
					dialog.Scale = .01f;
					Go.to(dialog, dialogTime, new GoTweenConfig().vector2Prop("Position", inPosition, false).floatProp("Scale", 1f, false).setEaseType(TransitionDialogInEaseType).onComplete(OnCompleteTransitionIn));
				}
				break;
			}
			default:
			{
				OnCompleteTransitionIn(null);
				break;
			}
		}
	}

	public virtual void
	TransitionOut()
	{
	}
	
	protected virtual void 
	TransitionOut(FNode dialog)
	{
		TransitionOut(dialog, TransitionDialogOutTime, TransitionFadeOutTime, TransitionStyle);
	}
	
	/// <summary>
	/// Repeated calls are ignored while an out transition is running. Tweens start from the
	/// dialog's current values. Completion, whether by tween or by the immediate paths for a null
	/// dialog or an unlisted style, removes the page from the HUD.
	/// </summary>
	protected virtual void
	TransitionOut(FNode dialog, float dialogTime, float fadeTime, TransitionStyles transitionStyle)
	{
		if (TransitionOutInProgress == true)
		{
			return;
		}
		TransitionOutInProgress = true;
		
		Vector2 outPosition = GetTransitionOutPosition(dialog, transitionStyle);
		
		if (dialog == null)
		{
			OnCompleteTransitionOut(null);
			return;
		}
		
		switch (transitionStyle)
		{
			case TransitionStyles.Fade:
			case TransitionStyles.FadePosition:
			{
				if (dialog != null)
				{
					Go.to(dialog, dialogTime, new GoTweenConfig().floatProp("Alpha", 0f, false).onComplete(OnCompleteTransitionOut));
				}
				break;
			}
			case TransitionStyles.Left:
			case TransitionStyles.Right:
			case TransitionStyles.Top:
			case TransitionStyles.Bottom:
			case TransitionStyles.Position:
			{
				if (dialog != null)
				{
					Go.to(dialog, dialogTime, new GoTweenConfig().vector2Prop("Position", outPosition, false).setEaseType(TransitionDialogOutEaseType).onComplete(OnCompleteTransitionOut));
				}
				break;
			}
			case TransitionStyles.Scale:
			{
				if (dialog != null)
				{
					Go.to(dialog, dialogTime, new GoTweenConfig().floatProp("Scale", 0f, false).setEaseType(TransitionDialogOutEaseType).onComplete(OnCompleteTransitionOut));
				}
				break;
			}
			case TransitionStyles.ScalePosition:
			{
				if (dialog != null)
				{
					Go.to(dialog, dialogTime, new GoTweenConfig().vector2Prop("Position", outPosition, false).floatProp("Scale", 0, false).setEaseType(TransitionDialogOutEaseType).onComplete(OnCompleteTransitionOut));
				}
				break;
			}
			default:
			{
				OnCompleteTransitionOut(null);
				break;
			}
		}
	}
	
	public virtual void
	StopAllTransitions()
	{
	}
	
	/// <summary>
	/// Only clears TransitionInInProgress and leaves the dialog's position, alpha and scale as they
	/// are.
	/// </summary>
	public virtual void
	ForceTransitionComplete()
	{
		OnCompleteTransitionIn(null);
	}
	
	protected virtual void 
	OnCompleteTransitionIn(AbstractGoTween tween)
	{
		TransitionInInProgress = false;
	}
	
	/// <summary>
	/// Signature matches the tween onComplete callback. Both overloads clear the flag and ask the
	/// HUD to remove this page.
	/// </summary>
	protected virtual void 
	OnCompleteTransitionOut(AbstractGoTween tween)
	{
		TransitionOutInProgress = false;
		FApp.HUD.RemovePage(this);
	}
	
	protected virtual void 
	OnCompleteTransitionOut()
	{
		TransitionOutInProgress = false;
		FApp.HUD.RemovePage(this);
	}

	/// <summary>
	/// Existing tweens on the page are killed first, so the colour action does not compete with an
	/// earlier one.
	/// </summary>
	public virtual void
	TweenColor(UnityEngine.Color color, float duration)
	{
		KillTweens(false);
		
		FEntityActionTweenPropertyToColor action = new FEntityActionTweenPropertyToColor(duration, "Color", color, GoEaseType.Linear);
		AddAction(action);
	}
	
	/// <summary>
	/// Fills a pooled flyoff. If it can merge and an active flyoff with the same type and TargetID
	/// exists, it is shown at once so the values combine. Otherwise it waits in the queue, and the
	/// drain coroutine is started if none is running.
	/// </summary>
	public void 
	QueueFlyoffString(FlyoffTypes type, string font, int fontSize, string text, 
	                  Color color, Vector3 startPosition, Vector3 endPosition, float endScale, float delay, 
	                  FFlyoffString.AnchorTypes anchorType = FFlyoffString.AnchorTypes.Screen, int value = -1, int targetID = -1, float sortZ = -10f)
	{
		FFlyoffString flyoffString = FFlyoffString.Get();
		
		flyoffString.Type = type;
		flyoffString.Font = font;
		flyoffString.FontSize = fontSize;
		flyoffString.Text = text;
		flyoffString.Color = color;
		flyoffString.StartPosition = startPosition;
		flyoffString.EndPosition = endPosition;
		flyoffString.EndScale = endScale;
		flyoffString.Delay = delay;
		flyoffString.AnchorType = anchorType;
		flyoffString.Value = value;
		flyoffString.TargetID = targetID;
		flyoffString.SortZ = sortZ;

		if (flyoffString.CanMerge() == true)
		{
			List<FFlyoffString> activeFlyoffs = null;
			FFlyoffString currentFlyoff = null;
			
			bool result = mActiveFlyoffMap.TryGetValue(flyoffString.Type, out activeFlyoffs);
			if (result == true)
			{
				foreach (var f in activeFlyoffs)
				{
					if (f.TargetID == targetID)
					{
						currentFlyoff = f;
						break;
					}
				}
			}
			
			if (currentFlyoff != null)
			{
				// merges flyoffs in the same slot and same time
				FlyoffString(flyoffString);
				return;
			}
		}

		mFlyoffQueue.Enqueue(flyoffString);
		if (mFlyoffRoutine == null)
		{
			mFlyoffRoutine = PelmeVioUtil.StartCoroutine(ProcessFlyoffQueue());
		}
	}

	/// <summary>
	/// Shows one flyoff, then waits 0.25 seconds. Items queued during the wait are picked up
	/// because the count is checked on every loop. Clearing the handle at the end lets the next
	/// enqueue start a fresh routine.
	/// </summary>
	private IEnumerator 
	ProcessFlyoffQueue()
	{
		while (mFlyoffQueue.Count > 0)
		{
			var flyoffString = mFlyoffQueue.Dequeue();
			FlyoffString(flyoffString);
			yield return new WaitForSeconds(0.25f);
		}
		PelmeVioUtil.StopCoroutine(mFlyoffRoutine);
		mFlyoffRoutine = null;
	}

	public void
	FlyoffString(FFlyoffString flyoffString)
	{
		// Multiplies every tween duration below; at 1 the durations are used as written.
		var distance = 1f;
		
		List<FFlyoffString> activeFlyoffs = null;
		FFlyoffString currentFlyoff = null;

		// Only non-unique types look for an existing flyoff with the same TargetID to merge into.
		if (FFlyoffString.IsTypeUnique(flyoffString.Type) == false)
		{
			bool result = mActiveFlyoffMap.TryGetValue(flyoffString.Type, out activeFlyoffs);
			if (result == true)
			{
				foreach (var f in activeFlyoffs)
				{
					if (f.TargetID == flyoffString.TargetID)
					{
						currentFlyoff = f;
						break;
					}
				}
			}
		}

		// Merge path: the existing label's actions are cancelled and its value is increased. It
		// dips to 0.75 x EndScale, updates its text, returns to EndScale, then fades out over
		// 1.6s. The incoming flyoff goes back to the pool.
		if (currentFlyoff != null)
		{
			FEntityActionSequence startSequence = currentFlyoff.Sequence;
			FLabel currentLabel = startSequence.Target as FLabel;
			if (currentLabel == null)
			{
				return;
			}
			
			currentLabel.RemoveAllActions();
			
			currentFlyoff.Value += flyoffString.Value;

			FEntityActionSequence newSequence = new FEntityActionSequence(
				new FEntityActionSpawn(
					new FEntityActionTweenPropertyToFloat(0.15f * distance, "Scale", flyoffString.EndScale * .75f, GoEaseType.QuintIn),
					new FEntityActionTweenPropertyToFloat(0.15f * distance, "Alpha", 0.9f, GoEaseType.QuadIn)),
				new FEntityActionSpawn(
					new FEntityActionCallMethod(delegate
					{
						// Text is a format string filled with the running total; for example,
						// "+{0}" with values 10 then 5 shows "+15".
						currentLabel.Text = string.Format(currentFlyoff.Text, currentFlyoff.Value);
					}),
					new FEntityActionTweenPropertyToFloat(0.15f * distance, "Scale", flyoffString.EndScale, GoEaseType.QuintIn)),
			    new FEntityActionTweenPropertyToFloat(1.6f * distance, "Alpha", 0f, GoEaseType.QuadIn), 
			    new FEntityActionCallMethod(delegate {
					currentLabel.Unparent();
					// Cleanup removes the flyoff from both collections before freeing it, so no
					// freed flyoff stays findable for merging.
					mActiveFlyoffMap[currentFlyoff.Type].Remove(currentFlyoff);
					mActiveFlyoffs.Remove(currentFlyoff);

					// Return to clearing pool
					currentFlyoff.Free();
					if (mActiveFlyoffs.Count == 0)
					{
						mInstersectingFlyoffs.Clear();
					}
				})
			);
			
			currentLabel.AddAction(newSequence);
			
			//Push back forward
			currentFlyoff.Sequence = newSequence;

			//Clean up the unnecessary one
			flyoffString.Free();
		}
		else
		{
			// New path: the label is parented to the HUD's UI stage and starts at 2.25 x EndScale.
			// It shrinks to 0.8x over 0.25s, settles at EndScale over 0.15s, and fades out over
			// 1.6s. For example, EndScale 1.25 gives 2.8125, then 1.0, then 1.25.
			FLabel label = new FLabel(flyoffString.Font, string.Format(flyoffString.Text, flyoffString.Value), flyoffString.FontSize);

			FNode parent = FApp.HUD.UIStage;
			label.SetParent(parent, false);
			label.sortZ = flyoffString.SortZ;
			label.Color = flyoffString.Color;
			label.Scale = flyoffString.EndScale * 2.25f;
			label.Alpha = 0.9f;
			
			// Only screen-anchored flyoffs take StartPosition; other anchors keep the label's own
			// position.
			if (flyoffString.AnchorType == FFlyoffString.AnchorTypes.Screen)
			{
				label.Position = flyoffString.StartPosition;
			}

			label.DockInside(parent, InnerDock.Center, label.TextWidth, label.TextHeight, label.Position);
			label.SelfResizeExtents();

			flyoffString.Label = label;
			
			float waitTime = 0;

			FEntityActionSequence newSequence = new FEntityActionSequence(
				new FEntityActionSpawn(
				new FEntityActionTweenPropertyToFloat(0.25f * distance, "Scale", flyoffString.EndScale * .8f, GoEaseType.QuintIn)),
				new FEntityActionSpawn(
					new FEntityActionTweenPropertyToFloat(0.15f * distance, "Scale", flyoffString.EndScale, GoEaseType.QuintIn)),
				new FEntityActionTweenPropertyToFloat((1.6f+waitTime) * distance, "Alpha", 0f, GoEaseType.QuadIn), 
				new FEntityActionCallMethod(delegate {
					label.Unparent();
					mActiveFlyoffMap[flyoffString.Type].Remove(flyoffString);
					mActiveFlyoffs.Remove(flyoffString);

					// Return to clearing pool
					flyoffString.Free();
					// Once nothing is active, every recorded pair refers to a freed flyoff, so the
					// pair list is emptied.
					if (mActiveFlyoffs.Count == 0)
					{
						mInstersectingFlyoffs.Clear();
					}
				}, true)
			);
			
			// do not compute heal flyoffs, no one cares
			if (flyoffString.Type != FlyoffTypes.Health)
			{
				// Bounds are centred on the label position. The test runs before this flyoff joins
				// mActiveFlyoffs, so it never pairs with itself; each overlap adds one (new,
				// existing) pair.
				mBoundsA.Set(label.Position.x - label.TextWidth / 2, label.Position.y - label.TextHeight / 2, label.TextWidth, label.TextHeight);
				foreach (var activeFlyoff in mActiveFlyoffs)
				{
					var activeLabel = activeFlyoff.Label;
					mBoundsB.Set(activeLabel.Position.x - activeLabel.TextWidth / 2, activeLabel.Position.y - activeLabel.TextHeight / 2, activeLabel.TextWidth, activeLabel.TextHeight);
					if (mBoundsA.Overlaps(mBoundsB) == true)
					{
						mInstersectingFlyoffs.Add(new FTuple<FFlyoffString, FFlyoffString>(flyoffString, activeFlyoff));
					}
				}
			}
			
			if (mActiveFlyoffMap.ContainsKey(flyoffString.Type) == false)
			{
				mActiveFlyoffMap[flyoffString.Type] = new List<FFlyoffString>();
			}
			mActiveFlyoffMap[flyoffString.Type].Add(flyoffString);
			mActiveFlyoffs.Add(flyoffString);
			
			flyoffString.Sequence = newSequence;
			
			label.AddAction(newSequence);
		}
	}
	
	/// <summary>
	/// Builds a pooled flyoff and shows it immediately, bypassing both the queue and the CanMerge
	/// check.
	/// </summary>
	public void
	FlyoffString(FlyoffTypes type, string font, int fontSize, string text, 
	             Color color, Vector3 startPosition, Vector3 endPosition, float endScale, float delay, 
	             FFlyoffString.AnchorTypes anchorType = FFlyoffString.AnchorTypes.Screen, int value = -1, int targetID = -1, float sortZ = -10f)
	{
		FFlyoffString flyoffString = FFlyoffString.Get();

		flyoffString.Type = type;
		flyoffString.Font = font;
		flyoffString.FontSize = fontSize;
		flyoffString.Text = text;
		flyoffString.Color = color;
		flyoffString.StartPosition = startPosition;
		flyoffString.EndPosition = endPosition;
		flyoffString.EndScale = endScale;
		flyoffString.Delay = delay;
		flyoffString.AnchorType = anchorType;
		flyoffString.Value = value;
		flyoffString.TargetID = targetID;
		flyoffString.SortZ = sortZ;
		
		FlyoffString(flyoffString);
	}

	/// <summary>
	/// Shows a None-type flyoff with no delay and scale 1.25, with its end position 100 units above
	/// the start.
	/// </summary>
	public void 
	FlyoffStringSimple(string font, int fontSize, string text, Color color, Vector3 startPosition)
	{
		Vector3 endPosition = startPosition;
		endPosition.y += 100;
		FlyoffString(FlyoffTypes.None, font, fontSize, text, color, startPosition, endPosition, 
		             1.25f, 0f);
	}

	public void 
	FlyoffString2(string font, int fontSize, string text, Color color, Vector2 position, string icon, Color iconColor)
	{
	}
	
	public void 
	FlyoffInfo(string text, Vector2 startPosition)
	{
	}
	
	/// <summary>
	/// Walks the pairs from the end and skips any pair whose labels are missing. Pairs are not
	/// removed here.
	/// </summary>
	protected void
	DeoverlapFlyoffs()
	{
		for (int i = mInstersectingFlyoffs.Count - 1;i >= 0;i--)
		{
			var intersection = mInstersectingFlyoffs[i];
			var flyoff1 = intersection.Item1;
			var flyoff2 = intersection.Item2;
			var label1 = intersection.Item1.Label;
			var label2 = intersection.Item2.Label;
			if (label1 == null ||
				label2 == null)
			{
				continue;
			}

			// Push flyoffs away from each other
			float maxDistance = 130f;
			float maxDistSqr = maxDistance * maxDistance;
			float percToMove = .2f;
			// The direction comes from the flyoffs' Position values, while the push is applied to
			// their Offset values.
			Vector2 dirAway = flyoff1.Position - flyoff2.Position;
			
			//If they're completely on top of each other, give it a dir away
			if ( dirAway.sqrMagnitude <= 1){
				// Coincident flyoffs have no usable direction, so (5, 5) is added. After
				// normalizing, the push is about (18.4, 18.4) units.
				dirAway = dirAway + (Vector2.one * 5);
			}
			
			// Only flyoffs closer than 130 units are moved, each by 0.2 x 130 = 26 units in
			// opposite directions.
			if ( dirAway.sqrMagnitude < maxDistSqr)
			{
				dirAway.Normalize();
				dirAway *= maxDistance * percToMove;
				flyoff1.Offset += dirAway;
				flyoff2.Offset -= dirAway;
			}
		}
	}

	protected void 
	SyncFlyoffPositions()
	{
	}
	
#region Button Section

	/// <summary>
	/// The button is named "Button_" plus the id. Its label is the localized string for the id, or
	/// the id itself when the lookup returns null or empty.
	/// </summary>
	public FUIButtonSelection 
	AllocateButton(string stringId, Action<FUIButton> handler)
	{
		FUIButtonSelection newButton = new FUIButtonSelection("Button_" + stringId);
		newButton.SetBackground("Button002.png");
		newButton.SetForegroundColor(FColorNames.Get("UI.TextColor.ButtonBase"));
		newButton.AddHandleRelease(handler);
		string loc = FLoc.GetString(stringId, false);				
		string newValue = string.IsNullOrEmpty( loc ) == true ? stringId : loc;
		
		newButton.SetText(newValue, "DefaultStyleStroke", 64, 8);
		return newButton;
	}

#endregion
	
#region Letterbox Bars
	
	/// <summary>
	/// Shows the bars without animation at their LayoutPage positions, placed at the bottom of the
	/// page's child order.
	/// </summary>
	protected void
	AddLetterboxBars()
	{
		mLetterboxTopBar.SetParent(this, false);
 		mLetterboxBottomBar.SetParent(this, false);
		
		mLetterboxTopBar.MoveToBottom();
		mLetterboxBottomBar.MoveToBottom();
	}

	/// <summary>
	/// A negative animTime selects cLetterboxAnimTime. Animating in happens only when the top bar
	/// is not already on stage. For an extents height of 1080, the top bar slides from 620 to 470
	/// and the bottom bar from -615 to -465. LetterboxBarsTransitionedIn is called after the bottom
	/// bar's tween ends.
	/// </summary>
	protected virtual void
	AnimateLetterboxBars(bool animIn, bool moveToBottom = true, float animTime = -1f)
	{
		float letterboxAnimTime = cLetterboxAnimTime;
		if (animTime >= 0f)
		{
			letterboxAnimTime = animTime;
		}
		var fudge = 5f; //added to make sure no matter what, nothing is ever on screen
		if (animIn == true &&
			mLetterboxTopBar.OnStage == false)
		{
			mLetterboxTopBar.SetParent(this, false);
			mLetterboxBottomBar.SetParent(this, false);
			
			if (moveToBottom == true)
			{
				mLetterboxTopBar.MoveToBottom();
				mLetterboxBottomBar.MoveToBottom();
			}
			
			// Despite the name, this is the full extents height; the 0.5 factors below take the
			// half.
			float halfHeight = Extents.height;

			// letterbox top bar
 			float startY = halfHeight * 0.5f + 75 + fudge;
			mLetterboxTopBar.y = startY;
			mLetterboxTopBar.StopAllActions(false);
			var act = new FEntityActionTweenPropertyToFloat(letterboxAnimTime, "y", startY, startY - 150f, GoEaseType.QuadOut);
			mLetterboxTopBar.AddAction(act);

			// letterbox bottom bar			
 			startY = halfHeight * -0.5f + -75;
			mLetterboxBottomBar.y = startY;
			mLetterboxBottomBar.StopAllActions(false);
			var act2 = new FEntityActionSequence(			
				new FEntityActionTweenPropertyToFloat(letterboxAnimTime, "y", startY, startY + 150, GoEaseType.QuadOut),
				new FEntityActionCallMethod(delegate {
					LetterboxBarsTransitionedIn();
				}, true)
			);
			mLetterboxBottomBar.AddAction(act2);
		}
		else if (animIn == false)
		{
			float halfHeight = Extents.height;

			// letterbox top bar
 			float animOutY = halfHeight * 0.5f + -75 + fudge;
			mLetterboxTopBar.StopAllActions(false);
			
			// letterbox bottom bar			
			var outy = halfHeight * -0.5f + 75;
			mLetterboxBottomBar.StopAllActions(false);
			if (mLetterboxTopBar.OnStage == true)
			{
				mLetterboxTopBar.y = animOutY;
				var action = new FEntityActionSequence(
					new FEntityActionTweenPropertyToFloat(letterboxAnimTime, "y", animOutY, animOutY + 150, GoEaseType.QuadIn),
					new FEntityActionCallMethod(delegate {
						RemoveLetterboxBars();
					}, true)
				);
				mLetterboxTopBar.AddAction(action);
				
				mLetterboxBottomBar.y = outy;
				mLetterboxBottomBar.AddAction(new FEntityActionTweenPropertyToFloat(letterboxAnimTime, "y", outy, outy - 150, GoEaseType.QuadIn));
			}
			else
			{
				mLetterboxTopBar.y = animOutY + 150;
				mLetterboxBottomBar.y = outy - 150;
				RemoveLetterboxBars();
			}
		}
	}
	
	protected virtual void
	RemoveLetterboxBars()
	{
		mLetterboxTopBar.Unparent();
		mLetterboxBottomBar.Unparent();
	}
	
	/// <summary>
	/// Empty hook called once the bottom letterbox bar finishes sliding in.
	/// </summary>
	public virtual void
	LetterboxBarsTransitionedIn()
	{
	}
	
#endregion

#region Backkey Event

	/// <summary>
	/// Returns false by default, reporting that the back key was not handled.
	/// </summary>
	public virtual bool
	HandleBackKey()
	{
		return false;
	}
#endregion

#region Darken

	/// <summary>
	/// Does nothing if already darkened; otherwise tints the page to half grey. UnDarken restores
	/// white.
	/// </summary>
	public virtual void
	Darken()
	{
		if (mDarkened == true)
		{
			return;
		}
		mDarkened = true;
		Color = new Color(.5f, .5f, .5f);
	}
	
	public virtual void
	UnDarken()
	{
		if (mDarkened == false)
		{
			return;
		}
		mDarkened = false;
		Color = UnityEngine.Color.white;
	}

#endregion 

#region Page Depth
	/// <summary>
	/// Stores the given depth, or 999 whenever mHackDepth is set.
	/// </summary>
	public virtual void
	SetPageDepth(int depth)
	{
		mPageDepth = mHackDepth ? 999 : depth;
	}
	
#endregion
}
#endregion
