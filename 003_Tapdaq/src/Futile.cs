/*
 * Central scene-graph driver: it owns a static root node whose FStage children are the stages,
 * routes input through that tree, tracks which nodes are under the mouse, and drives per-frame
 * drawing through one manually rendered orthographic camera. Input events first bubble from
 * FocusNode up through its parents, then, if still unconsumed, are offered depth-first from Root,
 * with children visited before their parent and the last child first; a modal node ends either
 * pass. Render walks the stages in order, each stage queues render layers through
 * AddCurrentCameraRenderLayer, and every clip push or pop in StartRedraw/StopRedraw flushes the
 * queued layers through GetNextCamera with a new scissor rect. Almost all state is static, so one
 * instance set up by Init is expected; Update stays off until Init runs.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public partial class Futile : MonoBehaviour, FRootInputHandlerInterface
{
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; static helpers elsewhere reach the instance's signal
    /// lists and keyboard hook through it.
    /// </summary>
    public static Futile Instance = null;

    /// <summary>
    /// Kept from Init; the quad-per-layer values are also copied into the static fields below.
    /// </summary>
    protected FutileParams mFutileParams;
    /// <summary>
    /// Callbacks run by ProcessSignalUpdates at the end of every Update.
    /// </summary>
    protected FFastList<Action> mSignalUpdateList = new FFastList<Action>();
    /// <summary>
    /// Callbacks run by ProcessSignalLateUpdates inside Render, after every stage has drawn and had
    /// its LateUpdate.
    /// </summary>
    protected FFastList<Action> mSignalLateUpdateList = new FFastList<Action>();
    protected FFastList<Action<string>> mSignalKeyInputList = new FFastList<Action<string>>();
    protected List<FSingleTouchableInterface> mOrderedListForPage = new List<FSingleTouchableInterface>();

    /// <summary>
    /// Created in Init before the camera, because the camera's orthographic size reads PixelHeight
    /// from it; the coordinate helpers below read Width, Height, PixelWidth, PixelHeight and Origin
    /// from it too.
    /// </summary>
    public static FScreen Screen;
    public static FAtlasManager AtlasManager;
    public static FSpriteAnimManager SpriteAnimManager;

    /// <summary>
    /// The coordinate helpers multiply by DisplayScale to go from Futile units to screen pixels and
    /// by DisplayScaleInverse to go back.
    /// </summary>
    public static float DisplayScale;
    public static float DisplayScaleInverse;

    public static float ResourceScale;
    public static float ResourceScaleInverse;
    public static string ResourceSuffix;

    public static bool OnSmallScreen;

    /// <summary>
    /// Parent of every stage; direct children that are not FStage are skipped when the stage list
    /// is rebuilt.
    /// </summary>
    protected static FNode mRoot = new FNode("Futile.Root");

    /// <summary>
    /// AddModalNode and RemoveModalNode keep each modal node at most once, the newest at the end.
    /// </summary>
    protected static List<FNode> mModalStack = new List<FNode>();
    /// <summary>
    /// Derived from Root's children by UpdateStageIndicesAndStageList, in child order; Render draws
    /// in this order, and Index on each stage is its position here.
    /// </summary>
    protected static List<FStage> mStages = new List<FStage>();

    // hover mode lists
    protected static List<FNode> mHoverNodes = new List<FNode>();
    /// <summary>
    /// Rebuilt every Update by RecurseNodeGraph: hover nodes hold every node under the mouse,
    /// colliders hold the FUICollider ones in visit order, and unblocked nodes hold only the nodes
    /// from the last collider hit onward.
    /// </summary>
    protected static List<FNode> mUnblockedHoverNodes = new List<FNode>();
    protected static List<FUICollider> mHoverColliders = new List<FUICollider>();

    /// <summary>
    /// Set whenever the stage list changes; passed to each stage's Redraw in the next Render and
    /// cleared once all stages have drawn.
    /// </summary>
    protected static bool mDepthChangeNeeded = false;
    protected static bool mFirstCameraGotten = false;
    /// <summary>
    /// Render layers queued for the next mCamera.Render call; filled by AddCurrentCameraRenderLayer
    /// and emptied by RenderPendingCamera.
    /// </summary>
    protected static List<FRenderLayer> mCurrentCameraRenderLayers = new List<FRenderLayer>();

    protected static bool mCameraClearColor = true;

    /// <summary>
    /// Rects in screen points, pushed by the clipping StartRedraw overload and popped by
    /// StopRedraw; the last entry is the innermost clip.
    /// </summary>
    protected static List<Rect> mClippingStack = new List<Rect>();
    /// <summary>
    /// Set by StopRedraw and read and reset by the next StartRedraw(node), so the clip that is
    /// active after a pop is put back on the camera before that node draws.
    /// </summary>
    protected static bool mJustClearedClipStack = false;
    protected static bool mJustPoppedClipStack = false;

    /// <summary>
    /// Unity layer indices: the main camera's culling mask holds only layer 30, so a render layer
    /// is drawn only while RenderPendingCamera has it moved to 30; layer 31 parks it outside the
    /// mask.
    /// </summary>
    public const int cActiveCameraLayer = 30;
    public const int cInactiveCameraLayer = 31;

    /// <summary>
    /// Its object is deactivated in Init, so it draws only when RenderPendingCamera calls Render on
    /// it.
    /// </summary>
    protected static Camera mCamera; // main camera
    protected static Camera mHelperCamera; // draws black when unused

    /// <summary>
    /// A stage equal to this one is skipped in Render's main loop and drawn after all other stages.
    /// </summary>
    public static FStage HackTempororyLastStage = null;

    /// <summary>
    /// Stage whose Redraw is in progress; GetNextCamera closes that stage's current layer, so it
    /// must be set, which holds only inside Render.
    /// </summary>
    protected static FStage mCurrentRenderStage;

    /// <summary>
    /// Chosen at the start of each Render from the topmost stage that reports a sepia-under node;
    /// StartRedraw compares nodes against it.
    /// </summary>
    protected static FNode mSepiaUnderNode;
    protected static float mCurrentSepiaFactor;
    /// <summary>
    /// A HashSet, so a helper registered twice is kept once; Render sets SepiaFactor on each helper
    /// every frame.
    /// </summary>
    protected static HashSet<FUISepiaCameraHelper> mSepiaCameraHelpers = new HashSet<FUISepiaCameraHelper>();

    /// <summary>
    /// Render state flags: Outer spans all of Render, Draw spans only the stage draw loop, and
    /// ForceRendering spans a forced flush; GetRenderStateString reports all three.
    /// </summary>
    public static bool mIsForceRendering = false;
    public static bool mIsFutileRenderingOuter = false;
    public static bool mIsFutileRenderingDraw = false;

    public static bool IsInAGame = false;

    /// <summary>
    /// Pending garbage collections and the real time of the next one; see QueueGCCollect and
    /// UpdateGCCollect.
    /// </summary>
    private static int mCollectCount = 0;
    private static float mNextCollectTime = 0.0f;

    /// <summary>
    /// Incremented at the start of each Render and stamped into render layers as LastFrameRendered
    /// and VirtualCloseFrame.
    /// </summary>
    public static int RenderCounter = 0;

    public static bool AppInLowMemoryMode = false;

    private static StringBuilder sStringBuilder = new StringBuilder();

    /// <summary>
    /// Value of FFont.DF_GlobalCounter as this instance last saw it at the end of Render.
    /// </summary>
    private int LastDFGlobalCounter;

    protected float mGOZValue;

    /// <summary>
    /// Starts at Root in Awake; key, text entry and gamepad events bubble up from here before the
    /// top-down pass.
    /// </summary>
    public static FNode FocusNode { get; protected set; }

    /// <summary>
    /// Static copies of the FutileParams layer sizes, filled by Init.
    /// </summary>
    internal static int StartingQuadsPerLayer;
    internal static int QuadsPerLayerExpansion;
    internal static int MaxEmptyQuadsPerLayer;

    /// <summary>
    /// Z value clamped to at least 100 units past the camera's near plane; with the near plane of
    /// -150 set in Init the floor is -50, and Render sets it to 90% of the far plane (4500 with a
    /// far plane of 5000).
    /// </summary>
    public float GOZValue
    {
        get { return this.mGOZValue; }
        set
        {
            this.mGOZValue = value;

            // Reads mCamera, so setting this before Init has created the camera fails.
            float limit = Futile.mCamera.nearClipPlane + 100.0f;
            if (this.mGOZValue < limit)
            {
                this.mGOZValue = limit;
            }
        }
    }

    public static FNode Root { get { return mRoot; } }
    public static List<FStage> Stages { get { return mStages; } }

    public Action<Action<bool, string>, FKeyboardOptions, string, string> OpenAppKeyboard;

    /// <summary>
    /// Nodes whose Modal flag is false, and null, are ignored.
    /// </summary>
    public void AddModalNode(FNode n)
    {
        if (n == null || n.Modal == false)
        {
            return;
        }

        // put us in on top
        mModalStack.Remove(n);
        // Removing first and then appending keeps the node once and moves it to the top of the
        // stack.
        mModalStack.Add(n);
    }

    public void RemoveModalNode(FNode n)
    {
        if (n == null || n.Modal == false)
        {
            return;
        }

        mModalStack.Remove(n);
    }

    /// <summary>
    /// Runs before Init; the component is disabled here so Unity does not call Update until Init
    /// turns it back on.
    /// </summary>
    protected void Awake()
    {
        Futile.Instance = this;
        base.enabled = false;
        base.name = "Futile";

        // Root is the fallback focus, so the bubble pass always starts from a real node.
        FocusNode = Root;

        Go.defaultEaseType = GoEaseType.Linear;
        Go.duplicatePropertyRule = GoDuplicatePropertyRuleType.RemoveRunningProperty;
    }

    /// <summary>
    /// Walks from FocusNode up the Parent chain, giving each node the event; it stops once the
    /// event is consumed or right after a modal node has had its turn, so ancestors of a modal node
    /// are never reached.
    /// </summary>
    private void BubbleUpKeyEvent(float deltaTime, FKeyEvent e)
    {
        for (FNode n = FocusNode; n != null; n = n.Parent)
        {
            n.HandleKeyEvent(deltaTime, e);
            if (e.Consumed == true)
            {
                return;
            }

            // The modal node itself has already handled the event at this point; only its parents
            // are skipped.
            if (n.Modal == true)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Same upward walk as BubbleUpKeyEvent, for text entry events.
    /// </summary>
    private void BubbleUpTextEntryEvent(float deltaTime, FTextEntryEvent e)
    {
        for (FNode n = FocusNode; n != null; n = n.Parent)
        {
            n.HandleTextEntryEvent(deltaTime, e);
            if (e.Consumed == true)
            {
                return;
            }

            if (n.Modal == true)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Same upward walk as BubbleUpKeyEvent, for gamepad events.
    /// </summary>
    private void BubbleUpGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        for (FNode n = FocusNode; n != null; n = n.Parent)
        {
            n.HandleGamepadEvent(deltaTime, e);
            if (e.Consumed == true)
            {
                return;
            }

            if (n.Modal == true)
            {
                return;
            }
        }
    }

    /// <summary>
    /// Depth-first and post-order: children get the event before their parent, from the highest
    /// child index down, so later-added children are asked first. Example: Root with stages A
    /// (index 0) and B (index 1) visits B's subtree, B, A's subtree, A, then Root; if B is modal, A
    /// and Root never see the event.
    /// </summary>
    private void RecurseKeyEvent(float deltaTime, FKeyEvent e, FNode n)
    {
        if (n == null)
        {
            return;
        }

        if (e == null)
        {
            return;
        }

        // mHitModal is shared by the whole pass, so once any modal node has handled the event,
        // every node still waiting returns here without handling it.
        if (this.mHitModal == true)
        {
            return;
        }

        int count = n.GetChildCount();
        for (int c = count - 1; c >= 0; c--)
        {
            this.RecurseKeyEvent(deltaTime, e, n.GetChildAt(c));

            if (e.Consumed == true)
            {
                return;
            }

            if (this.mHitModal == true)
            {
                return;
            }
        }

        // Reached only if no child consumed the event or hit a modal node.
        n.HandleKeyEvent(deltaTime, e);

        // The flag is set after the modal node has handled the event, so the modal node itself
        // still gets it.
        if (n.Modal == true)
        {
            mHitModal = true;
        }
    }

    /// <summary>
    /// Same top-down, post-order walk as RecurseKeyEvent, for text entry events.
    /// </summary>
    private void RecurseTextEntryEvent(float deltaTime, FTextEntryEvent e, FNode n)
    {
        if (n == null)
        {
            return;
        }

        if (e == null)
        {
            return;
        }

        if (this.mHitModal == true)
        {
            return;
        }

        int count = n.GetChildCount();
        for (int c = count - 1; c >= 0; c--)
        {
            this.RecurseTextEntryEvent(deltaTime, e, n.GetChildAt(c));
            if (e.Consumed == true)
            {
                return;
            }

            if (this.mHitModal == true)
            {
                return;
            }
        }

        n.HandleTextEntryEvent(deltaTime, e);

        if (n.Modal == true)
        {
            mHitModal = true;
        }
    }

    /// <summary>
    /// Same top-down, post-order walk as RecurseKeyEvent, for gamepad events.
    /// </summary>
    private void RecurseGamepadEvent(float deltaTime, FGamepadEvent e, FNode n)
    {
        if (n == null)
        {
            return;
        }

        if (e == null)
        {
            return;
        }

        if (this.mHitModal == true)
        {
            return;
        }

        int count = n.GetChildCount();
        for (int c = count - 1; c >= 0; c--)
        {
            this.RecurseGamepadEvent(deltaTime, e, n.GetChildAt(c));
            if (e.Consumed == true)
            {
                return;
            }

            if (this.mHitModal == true)
            {
                return;
            }
        }

        n.HandleGamepadEvent(deltaTime, e);

        if (n.Modal == true)
        {
            mHitModal = true;
        }
    }

    /// <summary>
    /// Same top-down, post-order walk as RecurseKeyEvent, for touches.
    /// </summary>
    private void RecurseTouchEvent(float deltaTime, FTouch e, FNode n)
    {
        if (n == null)
        {
            return;
        }

        if (e == null)
        {
            return;
        }

        if (this.mHitModal == true)
        {
            return;
        }

        int count = n.GetChildCount();
        for (int c = count - 1; c >= 0; c--)
        {
            this.RecurseTouchEvent(deltaTime, e, n.GetChildAt(c));
            if (e.Consumed == true)
            {
                return;
            }

            if (this.mHitModal == true)
            {
                return;
            }
        }

        n.HandleTouchEvent(deltaTime, e);

        // it is our job to detect a modal node hit, and stop here when found
        if (n.Modal == true)
        {
            mHitModal = true;
        }
    }

    /// <summary>
    /// Same top-down, post-order walk as RecurseKeyEvent, for scroll wheel events.
    /// </summary>
    private void RecurseScrollWheelEvent(float deltaTime, FScrollWheelEvent e, FNode n)
    {
        if (n == null)
        {
            return;
        }

        if (e == null)
        {
            return;
        }

        if (this.mHitModal == true)
        {
            return;
        }

        int count = n.GetChildCount();
        for (int c = count - 1; c >= 0; c--)
        {
            this.RecurseScrollWheelEvent(deltaTime, e, n.GetChildAt(c));
            if (e.Consumed == true)
            {
                return;
            }

            if (this.mHitModal == true)
            {
                return;
            }
        }

        n.HandleScrollWheelEvent(deltaTime, e);

        // it is our job to detect a modal node hit, and stop here when found
        if (n.Modal == true)
        {
            mHitModal = true;
        }
    }

    // FRootInputHandlerInterface
    public string InputHandlerName { get { return Futile.Root.InputHandlerName; } }
    public int GetRootInputHandlerPriority() { return cRootInputHandlerPriority; }

    private const int cRootInputHandlerPriority = 20;
    /// <summary>
    /// Reset to false before each top-down pass and left as set afterwards, so HitModal tells a
    /// caller whether a modal node stopped the last pass.
    /// </summary>
    protected bool mHitModal;

    public bool HitModal { get { return this.mHitModal; } }

    /// <summary>
    /// Two passes: bubble up from the focus node, then, only if the event is still unconsumed,
    /// offer it to the whole tree from Root. A node on the focus chain can therefore be asked twice
    /// when nothing consumes the event.
    /// </summary>
    public void HandleKeyEvent(float deltaTime, FKeyEvent e)
    {
        if (e == null)
        {
            return;
        }

        this.BubbleUpKeyEvent(deltaTime, e);
        if (e.Consumed == true)
        {
            return;
        }

        // Must be cleared before the recursion or a modal hit from an earlier event would block
        // this one at once.
        this.mHitModal = false;

        // from the root down
        FNode n = Futile.Root;
        this.RecurseKeyEvent(deltaTime, e, n);

        if (e.Consumed == true)
        {
            return;
        }
    }

    /// <summary>
    /// Scroll events have no focus bubble pass; they go straight to the top-down walk from Root.
    /// </summary>
    public void HandleScrollWheelEvent(float deltaTime, FScrollWheelEvent e)
    {
        if (e == null)
        {
            return;
        }

        this.mHitModal = false;

        // from the root down
        FNode n = Futile.Root;
        this.RecurseScrollWheelEvent(deltaTime, e, n);

        if (e.Consumed == true)
        {
            return;
        }
    }

    /// <summary>
    /// Same two passes as HandleKeyEvent: bubble up from the focus node, then top-down from Root.
    /// </summary>
    public void HandleGamepadEvent(float deltaTime, FGamepadEvent e)
    {
        if (e == null)
        {
            return;
        }

        this.BubbleUpGamepadEvent(deltaTime, e);
        if (e.Consumed == true)
        {
            return;
        }

        this.mHitModal = false;

        // from the root down
        FNode n = Futile.Root;
        this.RecurseGamepadEvent(deltaTime, e, n);

        if (e.Consumed == true)
        {
            return;
        }
    }

    /// <summary>
    /// Touches, like scroll events, have no focus bubble pass and go straight to the top-down walk
    /// from Root.
    /// </summary>
    public void HandleTouchEvent(float deltaTime, FTouch t)
    {
        if (t == null)
        {
            return;
        }

        this.mHitModal = false;

        // from the root down
        FNode n = Futile.Root;
        this.RecurseTouchEvent(deltaTime, t, n);

        if (t.Consumed == true)
        {
            return;
        }
    }

    /// <summary>
    /// Same two passes as HandleKeyEvent: bubble up from the focus node, then top-down from Root.
    /// </summary>
    public void HandleTextEntryEvent(float deltaTime, FTextEntryEvent e)
    {
        if (e == null)
        {
            return;
        }

        this.BubbleUpTextEntryEvent(deltaTime, e);
        if (e.Consumed == true)
        {
            return;
        }

        this.mHitModal = false;

        // from the root down
        FNode n = Futile.Root;
        this.RecurseTextEntryEvent(deltaTime, e, n);

        if (e.Consumed == true)
        {
            return;
        }
    }

    /// <summary>
    /// Must be called once before the first Update or Render, since it enables the component and
    /// creates Screen, both cameras, AtlasManager and SpriteAnimManager, which later code reads
    /// without null checks.
    /// </summary>
    public void Init(FutileParams futileParams)
    {
        base.enabled = true;
        this.mFutileParams = futileParams;

        // copy to static, fast access variables
        StartingQuadsPerLayer = this.mFutileParams.StartingQuadsPerLayer;
        QuadsPerLayerExpansion = this.mFutileParams.QuadsPerLayerExpansion;
        MaxEmptyQuadsPerLayer = this.mFutileParams.MaxEmptyQuadsPerLayer;

        // Created before the camera because the orthographic size below reads Screen.PixelHeight.
        Futile.Screen = new FScreen(this.mFutileParams);

        // Both cameras are parented under this holder, which itself sits under this component's
        // GameObject.
        GameObject camHolder = new GameObject("zzzzCameras");
        camHolder.transform.parent = gameObject.transform;

        GameObject camObj = new GameObject();
        camObj.transform.parent = camHolder.transform;
        camObj.layer = gameObject.layer;

        // Used as the main camera's depth.
        int camCounter = 90;

        // create the camera
        Futile.mCamera = camObj.AddComponent<Camera>();
        Futile.mCamera.name = "Camera" + 0;
        // Depth-only clearing keeps what was already drawn, so several Render calls in one frame
        // build up the image instead of erasing each other.
        Futile.mCamera.clearFlags = CameraClearFlags.Depth;
        Futile.mCamera.nearClipPlane = -150;
        Futile.mCamera.farClipPlane = 5000;
        Futile.mCamera.depth = camCounter;
        Futile.mCamera.rect = new Rect(0.0f, 0.0f, 1.0f, 1.0f);
        Futile.mCamera.backgroundColor = this.mFutileParams.BackgroundColor;

        // Only objects on layer 30 are drawn; RenderPendingCamera moves queued layers onto it just
        // for the length of each render.
        Futile.mCamera.cullingMask = 1 << cActiveCameraLayer;
        Futile.mCamera.allowHDR = false;
        Futile.mCamera.allowMSAA = false;
        Futile.mCamera.orthographic = true;

        // Half the screen height in Futile units: PixelHeight 1080 with DisplayScaleInverse 0.5
        // gives 270, so the view spans 540 units vertically. UpdateCameraPosition recomputes the
        // same value.
        Futile.mCamera.orthographicSize = Futile.Screen.PixelHeight / 2.0f * Futile.DisplayScaleInverse;

        // create the helper camera to draw black
        GameObject helperCameraObj = camObj.Clone();

        // The helper is made from camObj before FScissorRect is added and before camObj is
        // deactivated; the settings below override what it starts with.
        helperCameraObj.name = "FutileHelperCam";
        helperCameraObj.AddComponent<FutileRender>();

        helperCameraObj.transform.parent = camHolder.transform;

        Futile.mHelperCamera = helperCameraObj.GetComponent<Camera>();
        // A culling mask of 0 means the helper camera draws no scene objects.
        Futile.mHelperCamera.cullingMask = 0;
        Futile.mHelperCamera.rect = new Rect(0.0001f, 0.0f, 1.0f, 1.0f);

        // Runs after mHelperCamera is assigned, since EnableCameraClearing returns early while it
        // is null.
        Futile.EnableCameraClearing(true);

        helperCameraObj.AddComponent<AudioListener>();

        // GetNextCamera fetches this component from the main camera to set its scissor rect, so it
        // must stay on camObj.
        camObj.AddComponent<FScissorRect>();
        // Deactivated so Unity does not render the main camera on its own; it draws only through
        // RenderPendingCamera.
        camObj.SetActive(false);

        // Sets the position from Screen's origin; the size is recomputed to the same value.
        this.UpdateCameraPosition();

        Futile.AtlasManager = new FAtlasManager();
        Futile.SpriteAnimManager = new FSpriteAnimManager();

        // SET DEFAULT SEPIA TO 0.0
        Shader.SetGlobalFloat("_SEPIA_GLOBAL", 0.0f);
    }

    /// <summary>
    /// top true appends the stage as Root's last child, making it last in the stage list and so
    /// drawn last and asked first for input; false inserts it at index 0.
    /// </summary>
    public static void AddStage(FStage stageToAdd, bool top)
    {
        if (Futile.Root == null)
        {
            return;
        }

        if (stageToAdd == null)
        {
            return;
        }

        // A stage already under Root is only unparented, so it is moved without
        // HandleAddedToFutile running again; any other stage gets HandleAddedToFutile.
        if (stageToAdd.Parent != Futile.Root)
        {
            stageToAdd.HandleAddedToFutile();
        }
        else
        {
            stageToAdd.Unparent();
        }

        if (top == true)
        {
            Futile.Root.AddChild(stageToAdd);
        }
        else
        {
            Futile.Root.AddChildAtIndex(stageToAdd, 0);
        }
        // Rebuilds the stage list and indices after every insertion.
        Futile.UpdateStageIndicesAndStageList();
    }

    /// <summary>
    /// HandleRemovedFromFutile runs and Index is set to -1 before the child is removed and the list
    /// is rebuilt.
    /// </summary>
    public static void RemoveStage(FStage stageToRemove)
    {
        if (Futile.Root == null)
        {
            return;
        }

        if (stageToRemove == null)
        {
            return;
        }

        stageToRemove.HandleRemovedFromFutile();
        stageToRemove.Index = -1;

        Futile.Root.RemoveChild(stageToRemove);
        Futile.UpdateStageIndicesAndStageList();
    }

    /// <summary>
    /// Rebuilds mStages from Root's children in child order and numbers only the FStage ones.
    /// Example: children [S0, plain node, S1] give S0 Index 0 and S1 Index 1; the plain node takes
    /// no index.
    /// </summary>
    public static void UpdateStageIndicesAndStageList()
    {
        if (Futile.Root == null)
        {
            return;
        }

        mStages.Clear();

        int count = 0;

        int childCount = Futile.Root.GetChildCount();
        for (int c = 0; c < childCount; c++)
        {
            FNode child = Futile.Root.GetChildAt(c);
            if (child == null)
            {
                continue;
            }

            FStage stage = child as FStage;
            if (stage == null)
            {
                continue;
            }

            Futile.mStages.Add(stage);
            stage.Index = count;
            count++;
        }

        // Every stage then redraws with a depth change in the next Render.
        Futile.mDepthChangeNeeded = true;
    }

    /// <summary>
    /// Linear search; returns the first stage whose Name matches, or null when none does.
    /// </summary>
    public static FStage GetStage(string name)
    {
        int stageCount = Futile.mStages.Count;
        for (int s = 0; s < stageCount; s++)
        {
            FStage stage = Futile.mStages[s];
            if (stage.Name == name)
            {
                return stage;
            }
        }

        return null;
    }

    public static void HandleUpdateTextures()
    {
        for (int i = 0; i < Futile.mStages.Count; i++)
        {
            Futile.mStages[i].HandleUpdateTextures();
        }
    }

    /// <summary>
    /// Text report of this frame's hover lists, each printed from the end back to the start. It
    /// reuses one shared StringBuilder, cleared at the start of each call.
    /// </summary>
    public static string Dump()
    {
        sStringBuilder.Length = 0;
        sStringBuilder.AppendLine("FUTILE HOVER MODE\n");

        // hover nodes
        sStringBuilder.AppendFormat("   Hover Nodes: {0}\n", mHoverNodes.Count);
        for (int i = mHoverNodes.Count - 1; i >= 0; i--)
        {
            FNode n = mHoverNodes[i];
            string name = n.Name ?? "UNNAMED_NODE";
            string type = n.GetType().ToString();
            sStringBuilder.AppendFormat("      Node: Name: {0}, Type:{1}\n", name, type);
        }

        sStringBuilder.AppendLine(string.Empty);

        // unblocked hover nodes
        sStringBuilder.AppendFormat("   Unblocked Hover Nodes: {0}\n", Futile.mUnblockedHoverNodes.Count);
        for (int i = mUnblockedHoverNodes.Count - 1; i >= 0; i--)
        {
            FNode n = mUnblockedHoverNodes[i];
            string name = n.Name ?? "UNNAMED_NODE";
            string type = n.GetType().ToString();
            sStringBuilder.AppendFormat("      Node: Name: {0}, Type:{1}\n", name, type);
        }

        sStringBuilder.AppendLine(string.Empty);

        // colliders
        sStringBuilder.AppendFormat("   Colliders: {0}\n", mHoverColliders.Count);
        for (int i = mHoverColliders.Count - 1; i >= 0; i--)
        {
            FUICollider n = mHoverColliders[i];
            string name = n.Name ?? "UNNAMED_NODE";
            string type = n.GetType().ToString();
            sStringBuilder.AppendFormat("      Node: Name: {0}, Type:{1}\n", name, type);
        }

        return sStringBuilder.ToString();
    }

    /// <summary>
    /// Called every Update; the lists are cleared first, so when no mouse is present they stay
    /// empty and every hover query returns false.
    /// </summary>
    protected void GenerateHovers()
    {
        mHoverNodes.Clear();
        mUnblockedHoverNodes.Clear();
        mHoverColliders.Clear();

        if (Futile.mRoot != null)
        {
            if (Input.mousePresent == true)
            {
                this.RecurseNodeGraph(mRoot, Futile.GetMousePosition());
            }
        }
    }

    public static bool IsHoverNode(FNode n)
    {
        if (n == null)
        {
            return false;
        }

        return mHoverNodes.Contains(n);
    }

    public static bool IsUnblockedHoverNode(FNode n)
    {
        if (n == null)
        {
            return false;
        }

        return mUnblockedHoverNodes.Contains(n);
    }

    public static bool IsHoverCollider(FUICollider c)
    {
        if (c == null)
        {
            return false;
        }

        return mHoverColliders.Contains(c);
    }

    /// <summary>
    /// True only when c is the last collider added in this frame's hover pass.
    /// </summary>
    public static bool IsTopHoverCollider(FUICollider c)
    {
        if (c == null)
        {
            return false;
        }

        FUICollider topCollider = Futile.GetTopHoverCollider();
        if (topCollider == null)
        {
            return false;
        }

        if (c != topCollider)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// The last collider added in the pre-order walk is the top one; null when none is under the
    /// mouse.
    /// </summary>
    public static FUICollider GetTopHoverCollider()
    {
        int count = mHoverColliders.Count;
        if (count > 0)
        {
            return mHoverColliders[count - 1];
        }

        return null;
    }

    /// <summary>
    /// Pre-order walk with children in increasing index, so later and deeper nodes come after
    /// earlier ones. Children are visited even when their parent does not contain the point.
    /// </summary>
    private void RecurseNodeGraph(FNode currentNode, Vector2 mousePos)
    {
        // if we hover, add to hover list
        if (currentNode.ContainsPoint(mousePos) == true)
        {
            // Each node containing the point is added, including Root and stages.
            Futile.mHoverNodes.Add(currentNode);

            FUICollider collider = currentNode as FUICollider;
            if (collider != null)
            {
                // A collider hit wipes the unblocked list, so that list keeps only the latest
                // collider and the hit nodes visited after it. Example: hits Root, C1, N, C2 give
                // colliders [C1, C2] and unblocked [C2].
                mUnblockedHoverNodes.Clear();
                Futile.mHoverColliders.Add(collider);
            }

            Futile.mUnblockedHoverNodes.Add(currentNode);
        }

        int count = currentNode.GetChildCount();
        for (int c = 0; c < count; c++)
        {
            this.RecurseNodeGraph(currentNode.GetChildAt(c), mousePos);
        }
    }

    protected void Update()
    {
        // Runs any garbage collection that is due before this frame's work.
        Futile.UpdateGCCollect();

        // Hover lists are rebuilt before the signal callbacks, so callbacks see this frame's hover
        // state.
        this.GenerateHovers();
        Futile.Screen.Update();

        this.ProcessSignalUpdates();
    }

    /// <summary>
    /// Null entries are skipped; EndEnumeration is in a finally block so the list leaves
    /// enumeration even when a callback throws, and the exception still goes on to the caller.
    /// </summary>
    private void ProcessSignalUpdates()
    {
        try
        {
            this.mSignalUpdateList.StartEnumeration();

            while (this.mSignalUpdateList.MoveNext() == true)
            {
                Action f = this.mSignalUpdateList.GetCurrent();
                if (f != null)
                {
                    f();
                }
            }
        }
        finally
        {
            this.mSignalUpdateList.EndEnumeration();
        }
    }

    /// <summary>
    /// Same pattern as ProcessSignalUpdates, for the late list.
    /// </summary>
    private void ProcessSignalLateUpdates()
    {
        try
        {
            this.mSignalLateUpdateList.StartEnumeration();

            while (this.mSignalLateUpdateList.MoveNext() == true)
            {
                Action f = this.mSignalLateUpdateList.GetCurrent();
                if (f != null)
                {
                    f();
                }
            }
        }
        finally
        {
            this.mSignalLateUpdateList.EndEnumeration();
        }
    }

    /// <summary>
    /// One full frame draw: choose the sepia-under node, redraw each stage, flush the last queued
    /// layers to the camera, then run LateUpdate, late signals, layer cleanup and atlas unloading.
    /// </summary>
    public void Render()
    {
        // Incremented first so layers stamped during this frame all carry the new value.
        ++Futile.RenderCounter;

        Futile.mIsFutileRenderingOuter = true;
        this.GOZValue = Futile.mCamera.farClipPlane * 0.9f;

        mSepiaUnderNode = null;

        // Searches from the topmost stage down and takes the first sepia-under node found.
        for (int i = mStages.Count - 1; i >= 0; i--)
        {
            mSepiaUnderNode = mStages[i].GetSepiaUnderNode();
            if (mSepiaUnderNode != null)
                break;
        }
        // Sepia is switched on globally for everything drawn before that node; StartRedraw turns
        // it off again when the node is reached.
        if (mSepiaUnderNode != null)
        {
            Shader.SetGlobalFloat("_SEPIA_GLOBAL", 1.0f);
            
            foreach (FUISepiaCameraHelper helper in mSepiaCameraHelpers)
            {
                helper.SepiaFactor = 1.0f;
            }
        }
        else
        {
            foreach (FUISepiaCameraHelper helper in mSepiaCameraHelpers)
            {
                helper.SepiaFactor = 0.0f;
            }
        }
        
        // While this is true, ForceRenderActiveNodes may flush the queue in the middle of the
        // draw.
        Futile.mIsFutileRenderingDraw = true;
        // Reset for this frame; GetNextCamera sets it again.
        Futile.mFirstCameraGotten = false;
        for (int i = 0; i < mStages.Count; i++)
        {
            // The stage in HackTempororyLastStage is skipped here and drawn after the loop, so it
            // ends up above every other stage.
            if (mStages[i] == Futile.HackTempororyLastStage)
            {
                continue;
            }

            mCurrentRenderStage = mStages[i];
            mCurrentRenderStage.Redraw(false, false, Futile.mDepthChangeNeeded);
        }

        // special for draw order scheme in the gallery
        if (Futile.HackTempororyLastStage != null)
        {
            mCurrentRenderStage = Futile.HackTempororyLastStage;
            mCurrentRenderStage.Redraw(false, false, Futile.mDepthChangeNeeded);
        }

        Futile.mIsFutileRenderingDraw = false;

        // Draws whatever layers the last stage left queued.
        Futile.RenderPendingCamera();
        
        // Put back to 0 so anything drawn outside Render is not sepia-tinted.
        if (mSepiaUnderNode != null)
        {
            //reset
            Shader.SetGlobalFloat("_SEPIA_GLOBAL", 0.0f);
        }

        // Cleared only after every stage has received the flag.
        Futile.mDepthChangeNeeded = false;

        // Stage LateUpdate runs after all stages have drawn.
        for (int i = 0; i < mStages.Count; i++)
        {
            mStages[i].LateUpdate();
        }

        // Late signal callbacks run after all stages' LateUpdate.
        this.ProcessSignalLateUpdates();

        // When the font counter has moved since the last frame, it is stepped once more and
        // remembered. Example: last seen 4, changed to 5 elsewhere, becomes 6 and 6 is stored; an
        // unchanged counter is left alone.
        if (this.LastDFGlobalCounter != FFont.DF_GlobalCounter)
        {
            FFont.DF_GlobalCounter++;
            this.LastDFGlobalCounter = FFont.DF_GlobalCounter;
        }

        // Cleanup unrendered layers
        for (int a = 0; a < mStages.Count; a++)
        {
            // Each stage's renderer cleans its unrendered layers after the draw, when this frame's
            // LastFrameRendered stamps are final.
            FStage stage = mStages[a];
            stage.Renderer.CleanUnRenderedLayers();
        }

        // A non-null result makes each stage unlink those atlases from its renderer before garbage
        // is collected.
        List<FAtlas> unusedAtlases = Futile.AtlasManager.UnloadUnusedAtlases();
        if (unusedAtlases != null)
        {
            for (int a = 0; a < mStages.Count; a++)
            {
                FStage stage = mStages[a];
                stage.Renderer.UnlinkAtlases(unusedAtlases);
            }

            // With GCFix1 the collection is queued to run at least 10 seconds later; otherwise it
            // runs right away.
            if (FConfigCore.GCFix1 == true)
            {
                Futile.QueueGCCollect(false, 10.0f);
            }
            else
            {
                FUtil.GCCollect();
            }
        }

        Futile.mIsFutileRenderingOuter = false;
    }

    /// <summary>
    /// Flushes the queued layers: moves each onto the active camera layer, adds inactive ones to
    /// the world, updates meshes, renders the main camera once, then moves them back to the
    /// inactive layer so later renders skip them.
    /// </summary>
    protected static void RenderPendingCamera()
    {
        int currentRenderCounter = Futile.RenderCounter;

        for (int j = 0; j < mCurrentCameraRenderLayers.Count; j++)
        {
            FRenderLayer renderLayer = mCurrentCameraRenderLayers[j];

            // Layer 30 is the only one in the main camera's culling mask.
            renderLayer.SetCameraLayer(cActiveCameraLayer);

            if (renderLayer.IsActive() == false)
            {
                renderLayer.AddToWorld();
            }

            // Mesh data has to be current before the camera draws it.
            renderLayer.UpdateLayerMeshIfNeeded();

            // Save the current render state of this layer
            renderLayer.LastFrameRendered = currentRenderCounter;
        }

        // flush batches
        Futile.AtlasManager.Flush();

        // Manual render of the deactivated main camera with its current scissor rect.
        mCamera.Render();

        // Moving the layers back to layer 31 keeps the next flush from drawing them again.
        for (int j = 0; j < mCurrentCameraRenderLayers.Count; j++)
        {
            mCurrentCameraRenderLayers[j].SetCameraLayer(cInactiveCameraLayer);
        }

        // The last layer of this batch is closed, so the next queued layer starts a new batch.
        if (mCurrentCameraRenderLayers.Count > 0)
        {
            FRenderLayer fLastRenderLayer = mCurrentCameraRenderLayers[mCurrentCameraRenderLayers.Count - 1];
            fLastRenderLayer.VirtualCloseFrame = Futile.RenderCounter;
        }

        // Emptied so the next batch starts fresh.
        mCurrentCameraRenderLayers.Clear();
    }

    /// <summary>
    /// Queues a layer for the next camera flush and gives it a depth. A new layer goes after the
    /// previous queued layer's depth range, unless its own depth is already past that range.
    /// Example: previous depth 10 with 5 depths used; a new layer at depth 3 becomes 15, and one at
    /// 20 keeps 20 unless full depth update or root motion is on.
    /// </summary>
    public static void AddCurrentCameraRenderLayer(FRenderLayer layer)
    {
        int newRenderLayerDepth = 0;

        int count = mCurrentCameraRenderLayers.Count;
        int layerDepth = layer.depth;

        // With an empty queue the layer is added and its depth set to 0.
        if (count > 0)
        {
            FRenderLayer previousRenderLayer = mCurrentCameraRenderLayers[count - 1];
            int previousRenderLayerDepth = previousRenderLayer.depth;
            int previousRenderLayerNumDepths = previousRenderLayer.NumDepthsUsed;

            // Requeuing the layer that is already last does not add it again; it keeps the
            // previous layer's depth.
            if (layer != previousRenderLayer) // because new layers may not have been initialized with their true data yet
            {
                newRenderLayerDepth = previousRenderLayerDepth + previousRenderLayerNumDepths;

                mCurrentCameraRenderLayers.Add(layer);
                if (previousRenderLayer != null)
                {
                    previousRenderLayer.VirtualCloseFrame = Futile.RenderCounter;
                }
            }
            else
            {
                newRenderLayerDepth = previousRenderLayerDepth;
            }

            //new render layers into the belly of the last render layer will take the last layer's depth
            // disable when full depth update enabled, so that layers don't muck up the depth range...
            // GUI.
            if (layerDepth >= previousRenderLayerDepth + previousRenderLayerNumDepths)
            {
                // Layers for GameObjects under root motion, and every layer when full depth update
                // is on, do not keep their own larger depth; they stay packed right after the
                // previous layer.
                bool renderLayerIsForADisplayObject = layer is FRenderLayerGameObjects;
                bool isRootMotionUpdate = FNode.RootMotionEnabled && renderLayerIsForADisplayObject;

                if ((!FStage.DoFullDepthUpdate) && (!isRootMotionUpdate))
                {
                    newRenderLayerDepth = layerDepth;
                }
            }
        }
        else
        {
            mCurrentCameraRenderLayers.Add(layer);
        }
        // depth is written only when it changes.
        if (layerDepth != newRenderLayerDepth)
        {
            layer.depth = newRenderLayerDepth;
        }

        // After the depth change, sorting is marked clean and the texture updated; the comment on
        // UpdateTextureIfNeeded requires it to come after the depth move.
        layer.SortingDirty = false;
        layer.UpdateTextureIfNeeded(); // needs to happen after moving the depth.

        // Publishes this layer's batch index to FRenderer.
        FRenderer.VirtualBatchIndex = layer.BatchIndex;
    }

    /// <summary>
    /// Drops the layer from the pending queue if queued, so the next flush will not draw it; a
    /// layer not in the queue is ignored.
    /// </summary>
    public static void RemoveCurrentCameraRenderLayer(FRenderLayer layer)
    {
        int layerIndex = mCurrentCameraRenderLayers.IndexOf(layer);
        if (layerIndex >= 0 && layerIndex <= mCurrentCameraRenderLayers.Count)
        {
            mCurrentCameraRenderLayers.RemoveAt(layerIndex);
        }
    }

    protected void OnApplicationQuit()
    {
    }

    /// <summary>
    /// Atlas manager teardown runs only when Init created it; the instance pointer is cleared after
    /// it.
    /// </summary>
    protected void OnDestroy()
    {
        // kill our atlas manager, including unloading all of its unmanaged textures
        if (Futile.AtlasManager != null)
        {
            Futile.AtlasManager.OnDestroy();
        }
        Futile.Instance = null;
    }

    /// <summary>
    /// Places the orthographic camera so Screen's origin (0 to 1 per axis) maps to Futile (0, 0).
    /// Example: OriginX 0.5 gives camPosX 0, so the origin is centered; OriginX 0 with PixelWidth
    /// 1920 and DisplayScaleInverse 1 gives 960, so the origin is at the left edge.
    /// </summary>
    public void UpdateCameraPosition()
    {
        float camSize = (Futile.Screen.PixelHeight / 2.0f) * Futile.DisplayScaleInverse;
        // The minus sign moves the camera against the origin, so raising OriginX moves content
        // right.
        float camPosX = ((Futile.Screen.OriginX - 0.5f) * -Futile.Screen.PixelWidth) * Futile.DisplayScaleInverse;
        float camPosY = ((Futile.Screen.OriginY - 0.5f) * -Futile.Screen.PixelHeight) * Futile.DisplayScaleInverse;
        Vector3 camPos = new Vector3(camPosX, camPosY, -10.0f);

        Futile.mCamera.orthographicSize = camSize;
        Futile.mCamera.transform.position = camPos;
    }

    /// <summary>
    /// Called before a node redraws with no clip of its own; it may flush and start a new camera
    /// pass to restore the outer clip after a pop, to go back to full screen once the clip stack
    /// empties, or to split the frame at the sepia-under node.
    /// </summary>
    public static void StartRedraw(FNode node)
    {
        // After a pop that leaves outer clips, the flag is consumed whether or not the node asks
        // for nested clipping.
        if (Futile.mJustPoppedClipStack && Futile.mClippingStack.Count > 0 && FConfigCore.NestedClippingEnabled == true)
        {
            Rect clippingRect;
            // Only nodes with NestedClipping get the now-innermost outer rect put back on the
            // camera.
            if (node.NestedClipping == true && GetTopClippingRect(out clippingRect) == true)
            {
                Futile.GetNextCamera(clippingRect.min.x, clippingRect.min.y, clippingRect.max.x, clippingRect.max.y);
            }

            Futile.mJustPoppedClipStack = false;
        }

        // Full screen in points: GetNextCamera divides by the same Screen.Width and Screen.Height,
        // giving a scissor rect of (0, 0, 1, 1).
        if (Futile.mClippingStack.Count == 0 && Futile.mJustClearedClipStack == true)
        {
            // we're expecting an angle against the regular camera here
            Futile.GetNextCamera(0.0f, 0.0f, Futile.Screen.Width, Futile.Screen.Height);
            Futile.mJustClearedClipStack = false;
        }
        else if (node == Futile.mSepiaUnderNode)
        {
            // Flushes everything drawn so far while sepia is still 1, so only this node and what
            // follows are drawn with sepia off.
            Futile.GetNextCamera(0.0f, 0.0f, Futile.Screen.Width, Futile.Screen.Height);
        }

        // If this is the node that we want to blend under, 
        // it should be blended at a lower opacity, and that
        // higher opacity scenes can be drawn above and blended
        // at a higher opacity. Turn off the global sepia before we
        // draw the node that you want to blend under.
        if (node == Futile.mSepiaUnderNode)
        {
            // Set after any flush above, so layers already queued are drawn with sepia on.
            Shader.SetGlobalFloat("_SEPIA_GLOBAL", 0.0f);
        }
    }

    /// <summary>
    /// Forces a flush of the queued layers, but only during Render's stage draw loop; at other
    /// times it only toggles mIsForceRendering.
    /// </summary>
    public static void ForceRenderActiveNodes()
    {
        mIsForceRendering = true;
        if (mIsFutileRenderingDraw == true)
        {
            Futile.RenderPendingCamera();
        }
        mIsForceRendering = false;
    }

    public static string GetRenderStateString()
    {
        return string.Format("mIsForceRendering:{0} mIsFutileRenderingOuter:{1} mIsFutileRenderingDraw:{2}", mIsForceRendering, mIsFutileRenderingOuter, mIsFutileRenderingDraw);
    }

    /// <summary>
    /// Pushes a clip rect and starts a new camera pass scissored to it; each call has to be matched
    /// by a StopRedraw(true) that pops it.
    /// </summary>
    public static void StartRedraw(FNode node, float clipMinX, float clipMinY, float clipMaxX, float clipMaxY)
    {
        // Converts min and max corners to position and size: (100, 50) to (300, 250) becomes
        // Rect(100, 50, 200, 200).
        Rect r = new Rect(clipMinX, clipMinY, clipMaxX - clipMinX, clipMaxY - clipMinY);
        Futile.mClippingStack.Add(r);

        // The scissor is the given rect only; it is not intersected with outer clips on the stack.
        Futile.GetNextCamera(clipMinX, clipMinY, clipMaxX, clipMaxY);

        // If this is the node that we want to blend under, 
        // it should be blended at a lower opacity, and that
        // higher opacity scenes can be drawn above and blended
        // at a higher opacity. Turn off the global sepia before we
        // draw the node that you want to blend under.
        if (node == Futile.mSepiaUnderNode)
        {
            Shader.SetGlobalFloat("_SEPIA_GLOBAL", 0.0f);
        }
    }

    /// <summary>
    /// Only a true argument pops. The pop expects a matching push; RemoveAt on an empty list throws
    /// ArgumentOutOfRangeException.
    /// </summary>
    public static void StopRedraw(bool popClipStack)
    {
        if (popClipStack == true)
        {
            Futile.mClippingStack.RemoveAt(Futile.mClippingStack.Count - 1);

            if (Futile.mClippingStack.Count == 0)
            {
                // An empty stack after the pop makes the next StartRedraw(node) go back to a
                // full-screen scissor.
                Futile.mJustClearedClipStack = true;
            }
            Futile.mJustPoppedClipStack = true;
        }
    }

    /// <summary>
    /// The innermost clipping rect of the redraw in progress (screen points, origin bottom left); false when none is pushed.
    /// </summary>
    public static bool GetTopClippingRect(out Rect clippingRect)
    {
        if (Futile.mClippingStack.Count == 0)
        {
            clippingRect = new Rect();
            return false;
        }
        clippingRect = Futile.mClippingStack[Futile.mClippingStack.Count - 1];
        return true;
    }

    /// <summary>
    /// Starts a new camera pass: closes the current stage's open layer, flushes every queued layer
    /// with the old scissor, then sets the scissor for what follows. It always returns the single
    /// main camera and only works during Render, where mCurrentRenderStage is set.
    /// </summary>
    public static Camera GetNextCamera(float clipMinX, float clipMinY, float clipMaxX, float clipMaxY)
    {
        if (Futile.mFirstCameraGotten == false)
        {
            Futile.mFirstCameraGotten = true;
        }

        // Closing the layer first stops nodes drawn after this point from being merged into a
        // layer that belongs to the previous scissor.
        Futile.mCurrentRenderStage.Renderer.CloseCurrentLayer();

        // flush the pending render layers to camera
        Futile.RenderPendingCamera();

        // grab the scissor helper on the main camera
        FScissorRect scissorRect = Futile.mCamera.GetComponent<FScissorRect>();
        // Sizes under one point are raised to one. Example: a clip from x 10 to 10.5 gets width 1.
        float rectWidth = clipMaxX - clipMinX;
        float rectHeight = clipMaxY - clipMinY;

        if (rectWidth < 1.0f)
        {
            rectWidth = 1.0f;
        }
        if (rectHeight < 1.0f)
        {
            rectHeight = 1.0f;
        }

        // Normalized to 0..1 of the screen. Example: clip (100, 50)–(300, 250) on a 1920×1080
        // screen gives about (0.052, 0.046, 0.104, 0.185).
        scissorRect.scissorRect = new Rect(clipMinX / Futile.Screen.Width, clipMinY / Futile.Screen.Height,
            rectWidth / Futile.Screen.Width, rectHeight / Futile.Screen.Height);

        return Futile.mCamera;
    }

    public static void EnableCameraClearing(bool enable)
    {
        // Returns without effect before Init has created the helper camera.
        if (Futile.mHelperCamera == null)
        {
            return;
        }

        // hack.
        enable = false;

        if (enable == true)
        {
            Futile.mHelperCamera.clearFlags = CameraClearFlags.SolidColor;
        }
        else
        {
            Futile.mHelperCamera.clearFlags = CameraClearFlags.Depth;
        }
    }

    public static Vector2 GlobalTouchToScreen(FTouch touch)
    {
        Vector2 res = Futile.GlobalPosToScreen(touch.Position);

        return res;
    }

    /// <summary>
    /// Futile global position to pixels: scale up, then add the origin offset in pixels. Example:
    /// DisplayScale 2, OriginX 0.5, PixelWidth 1920 turn x 100 into 200 + 960 = 1160.
    /// GetMousePosition does the reverse.
    /// </summary>
    public static Vector2 GlobalPosToScreen(Vector2 globalPos)
    {
        globalPos *= Futile.DisplayScale;

        globalPos.x += Futile.Screen.OriginX * Futile.Screen.PixelWidth;
        globalPos.y += Futile.Screen.OriginY * Futile.Screen.PixelHeight;

        return globalPos;
    }

    public static Vector2 GlobalPosToScreen(FTouch touch)
    {
        return Futile.GlobalPosToScreen(touch.Position);
    }

    /// <summary>
    /// Pixels to Futile global position: subtract the origin offset, then divide by DisplayScale.
    /// Example: with the numbers above, 1160 becomes (1160 - 960) / 2 = 100.
    /// </summary>
    public static Vector2 GetMousePosition()
    {
        // Map the mouse position from unity to futile space
        float scaleInv = 1.0f / Futile.DisplayScale;
        float xOffset = -Futile.Screen.OriginX * Futile.Screen.PixelWidth;
        float yOffset = -Futile.Screen.OriginY * Futile.Screen.PixelHeight;

        Vector3 globalMouse = FUtil.mousePosition;
        Vector2 futileMouse = new Vector2((globalMouse.x + xOffset) * scaleInv, (globalMouse.y + yOffset) * scaleInv);
        return futileMouse;
    }

    /// <summary>
    /// Uses the screen center as the UI origin rather than Screen's Origin values, and returns
    /// Vector3.zero when no camera is given.
    /// </summary>
    public static Vector3 WorldPositionToScreen(Camera camera, Vector3 position)
    {
        if (camera == null)
        {
            return Vector3.zero;
        }

        // z keeps the world distance from the camera, scaled by DisplayScaleInverse like x and y.
        Vector3 pos = camera.WorldToScreenPoint(position);
        pos.x -= Futile.Screen.PixelWidth / 2.0f;
        pos.y -= Futile.Screen.PixelHeight / 2.0f;
        pos *= Futile.DisplayScaleInverse;

        return pos;
    }

    /// <summary>
    /// Center-origin UI units to pixels, the reverse of ScreenPositionToUI; z is set to 0.
    /// </summary>
    public static Vector3 UIPositionToScreen(Vector3 position)
    {
        Vector3 pos = position;
        pos *= Futile.DisplayScale;
        pos.x += Futile.Screen.PixelWidth / 2.0f;
        pos.y += Futile.Screen.PixelHeight / 2.0f;
        pos.z = 0.0f;

        return pos;
    }

    /// <summary>
    /// Pixels to center-origin UI units; z is scaled along with x and y.
    /// </summary>
    public static Vector3 ScreenPositionToUI(Vector3 position)
    {
        Vector3 pos = position;
        pos.x -= Futile.Screen.PixelWidth / 2.0f;
        pos.y -= Futile.Screen.PixelHeight / 2.0f;
        pos *= Futile.DisplayScaleInverse;

        return pos;
    }

    /// <summary>
    /// Turns a node-local offset into a global position, then projects it into the world camera at
    /// the given distance; it uses the centered mapping, not Screen's Origin.
    /// </summary>
    public static Vector3 FNodePositionToWorldPosition(Camera worldCamera, FNode node, Vector2 nodeSpaceExtraOffset, float worldCameraDistance = 15.0f)
    {
        Vector2 globalNodePos = node.LocalToGlobal(nodeSpaceExtraOffset);
        Vector3 v = Futile.ScreenToWorldPosition(worldCamera, (Vector3)globalNodePos, worldCameraDistance);
        return v;
    }

    /// <summary>
    /// Maps center-origin UI units to pixels and uses distance as z, which ScreenToWorldPoint takes
    /// as the distance from the camera; returns Vector3.zero when no camera is given.
    /// </summary>
    public static Vector3 ScreenToWorldPosition(Camera camera, Vector3 position, float distance)
    {
        if (camera == null)
        {
            return Vector3.zero;
        }

        Vector3 pos = position;
        pos *= Futile.DisplayScale;
        pos.x += Futile.Screen.PixelWidth / 2.0f;
        pos.y += Futile.Screen.PixelHeight / 2.0f;
        pos.z = distance;

        pos = camera.ScreenToWorldPoint(pos);

        return pos;
    }

    // FOCUS NODE
    public static bool IsFocusNode(FNode node)
    {
        if (node == null)
        {
            return false;
        }

        if (Futile.FocusNode == node)
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// null means Root. On a change the old focus gets OnLoseFocus and the new one OnGetFocus;
    /// setting the current node again sends nothing. Always returns true.
    /// </summary>
    public static bool SetFocusNode(FNode node)
    {
        if (node == null)
        {
            node = Futile.Root;
        }

        // FocusNode is never null after Awake, so OnLoseFocus can be called on it without a check.
        if (Futile.FocusNode != node)
        {
            // NOTIFY IN THE LIST THAT WE LOST FOCUS
            Futile.FocusNode.OnLoseFocus();
            Futile.FocusNode = node;
            Futile.FocusNode.OnGetFocus();
        }

        return true;
    }

    /// <summary>
    /// Sends OnLoseFocus to the current focus node and puts focus back on Root; when Root already
    /// has focus nothing is sent. Always returns true.
    /// </summary>
    public static bool ClearFocusNode()
    {
        if (Futile.FocusNode != Futile.Root)
        {
            // NOTIFY IN THE LIST THAT WE LOST FOCUS
            Futile.FocusNode.OnLoseFocus();
            Futile.FocusNode = Futile.Root;
        }

        return true;
    }

    /// <summary>
    /// Registered callbacks run once per Update, from ProcessSignalUpdates.
    /// </summary>
    public void AddSignalUpdate(Action d)
    {
        this.mSignalUpdateList.AddUnique(d);
    }

    public void RemoveSignalUpdate(Action d)
    {
        this.mSignalUpdateList.Remove(d);
    }

    /// <summary>
    /// Registered callbacks run once per Render, after stage LateUpdate.
    /// </summary>
    public void AddSignalLateUpdate(Action d)
    {
        this.mSignalLateUpdateList.AddUnique(d);
    }

    public void RemoveSignalLateUpdate(Action d)
    {
        this.mSignalLateUpdateList.Remove(d);
    }

    public void AddSignalKeyInput(Action<string> d)
    {
        this.mSignalKeyInputList.AddUnique(d);
    }

    public void RemoveSignalKeyInput(Action<string> d)
    {
        this.mSignalKeyInputList.Remove(d);
    }

    /// <summary>
    /// A helper added here has its SepiaFactor set to 1 or 0 by each Render, depending on whether a
    /// sepia-under node was found.
    /// </summary>
    public static void AddSepiaCameraHelper(FUISepiaCameraHelper helper)
    {
        mSepiaCameraHelpers.Add(helper);
    }

    public static void RemoveSepiaCameraHelper(FUISepiaCameraHelper helper)
    {
        mSepiaCameraHelpers.Remove(helper);
    }

    // render layer management
    public void DestroyOldRenderLayers()
    {
        // Null entries in the stage list are skipped.
        for (int i = 0; i < Futile.mStages.Count; i++)
        {
            FStage s = Futile.mStages[i];
            if (s != null)
            {
                s.Renderer.DestroyOldLayers();
            }
        }
    }

    /// <summary>
    /// Schedules one or two collections for delay seconds from now in real time, which
    /// Time.timeScale does not affect. The new delay replaces any earlier schedule, and a single
    /// request does not reduce a pending count of 2.
    /// </summary>
    public static void QueueGCCollect(bool doubleCollect, float delay = 1.0f)
    {
        if (doubleCollect)
        {
            mCollectCount = 2;
        }
        else
        {
            mCollectCount = Math.Max(mCollectCount, 1);
        }
        mNextCollectTime = Time.realtimeSinceStartup + delay;
    }

    public static void UpdateGCCollect()
    {
        // At most one collection per call; with two pending, the second comes at least one real
        // second after the first. Example: QueueGCCollect(true, 10) at t = 5 collects at the first
        // Update after 15 and again after 16.
        if (mCollectCount > 0 && mNextCollectTime < Time.realtimeSinceStartup)
        {
            mCollectCount--;
            mNextCollectTime = Time.realtimeSinceStartup + 1.0f;
            FUtil.GCCollect();
        }
    }

    public static Vector3 ConvertTouchToScreenPos(FTouch touch)
    {
        return ConvertPosToScreenPos(touch.Position);
    }

    /// <summary>
    /// Same mapping as GlobalPosToScreen; the Vector2 becomes a Vector3 with z 0.
    /// </summary>
    public static Vector3 ConvertPosToScreenPos(Vector2 screenPoint)
    {
        screenPoint.x = (screenPoint.x * Futile.DisplayScale) + (Futile.Screen.OriginX * Futile.Screen.PixelWidth);
        screenPoint.y = (screenPoint.y * Futile.DisplayScale) + (Futile.Screen.OriginY * Futile.Screen.PixelHeight);
        return screenPoint;
    }

    /// <summary>
    /// Each stage's renderer writes its own layer dump.
    /// </summary>
    public void DumpRenderLayers()
    {
        int count = mStages.Count;
        for (int i = 0; i < count; i++)
        {
            Futile.mStages[i].Renderer.DumpRenderLayers();
        }
    }

    /// <summary>
    /// Futile.Screen, not UnityEngine.Screen, is read here, because the static field named Screen
    /// hides the Unity type inside this class.
    /// </summary>
    public static float GetHudAspectLerp()
    {
        // Height is capped at 1500, then mapped so 1080 gives 0 and 1500 gives 1. Example: 1290
        // gives 210 / 420 = 0.5; heights under 1080 give negative values, since there is no lower
        // clamp.
        float t = (Math.Min(1500.0f, Screen.Height) - 1080.0f) / (1500.0f - 1080.0f);
        return t;
    }
}
