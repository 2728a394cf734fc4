/*
 * Keeps the stack of UI pages shown on the UI stage, with index 0 at the bottom and the last entry
 * on top, and keeps the list order, the stage children, darkening and depths in step. Start
 * fetches the stages, creates every reusable page once and hooks screen resize to a relayout of
 * the stack, and only then marks the HUD initialized. The push, pop and remove methods change
 * mPageStack and the stage together, and most then call SyncDarken and SyncPageDepths. It also
 * builds dialogs, load screens, buttons, labels and tween actions for callers, and forwards Escape
 * to the top page each frame.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/** The HUD UIPage Stack Manager
  *
  * This is for pages of the UI, such as
  * windows, screens, and menus
  */
public class FHUD : MonoBehaviour
{
    // The UI stage
    protected FStage mUIStage;
    // The debug stage
    protected FStage mDebugStage;
    // initialized
    protected bool mInitialized;
    // Keep track of ui flow
    protected List<FUIPage> mPageStack = new List<FUIPage>(); // this is *very* bottom up left to right
    // Overlay for fun rain effect
    protected FNode mRainFX;
    // State flags
    protected bool mIsLoading = false;

    /// <summary>
    /// Exposed as-is through CompletedCameraMoves; this class only creates the list.
    /// </summary>
    protected List<string> mCompletedCameraMoves = new List<string>();

    public FPageMainMenu PageMainMenu { get; set; }
    public FPageMapPicker PageMapPicker { get; set; }
    public FPagePause PagePause { get; set; }
    public FPageGenericError PageGenericError { get; set; }
    public FPageDebug PageDebug { get; set; }
    public FPagePregameOptions PagePregameOptions { get; set; }
    public FPageOptionsDebug PageOptionsDebug { get; set; }
    public FPageAbout PageAbout { get; set; }
    public FPageLoad PageLoad { get; set; }
    public FPageKeyboard PageKeyboard { get; set; }
    public FPageBugReport PageBugReport { get; set; }

    public List<FUIPage> PageStack
    {
        get { return mPageStack; }
    }

    /// <summary>
    /// Returns null for an empty stack, which is what ends the loop in CloseOkDialogs.
    /// </summary>
    public FUIPage TopPage
    {
        get
        {
            if (mPageStack != null && mPageStack.Count > 0)
            {
                return mPageStack[mPageStack.Count - 1];
            }
            else
            {
                return null;
            }
        }
    }

    public bool IsLoading
    {
        get { return mIsLoading; }
    }

    public FStage UIStage
    {
        get { return mUIStage; }
    }

    public bool Initialized
    {
        get { return mInitialized; }
    }

    public bool Landscape
    {
        get { return Futile.Screen.IsLandscape; }
    }

    public bool Portrait
    {
        get { return Futile.Screen.IsPortrait; }
    }

    /// <summary>
    /// LeftApple and RightApple are Unity's Command keys on macOS.
    /// </summary>
    public bool IsCommandDown
    {
        get { return Input.GetKey(KeyCode.LeftApple) || Input.GetKey(KeyCode.RightApple); }
    }

    public bool IsShiftDown
    {
        get { return Input.GetKey(KeyCode.RightShift) || Input.GetKey(KeyCode.LeftShift); }
    }

    public bool IsControlDown
    {
        get { return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl); }
    }

    public bool IsAltDown
    {
        get { return Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt); }
    }

    public List<string> CompletedCameraMoves
    {
        get { return mCompletedCameraMoves; }
    }

    void Awake()
    {
        mInitialized = false;

        // Gives FUIButton a static delegate so button code can ask which page is on top; it
        // returns null while the stack is empty.
        FUIButton.TopHudPage = GetTopPageAsNode;
    }

    public FNode GetTopPageAsNode()
    {
        return TopPage;
    }


    void Start()
    {
        // Create and cache the UIStage
        mUIStage = Futile.GetStage("UI");
        mDebugStage = Futile.GetStage("Debug");

        // Create all UI Pages
        CreateUIPages();
        // The debug pages must exist before ShowFPS, which does nothing while PageDebug is null.
        CreateDebugPages();

        // Don't show FPS by default
        ShowFPS(false);
        // From here on, every screen resize lays out all stacked pages again, bottom to top.
        Futile.Screen.AddSignalResize(RelayoutStackedPages);
        mInitialized = true;
    }

    // a hackish function that should only be called by the screen resize signal dispatcher
    public void RelayoutStackedPages()
    {
        if (mPageStack == null)
        {
            return;
        }
        // Only pages in the stack are laid out here; other pages get LayoutPage when they are
        // pushed.
        for (int i = 0; i < mPageStack.Count; i++)
        {
            mPageStack[i].LayoutPage();
        }
    }

    /** #1: Create UI Pages
      *
      * These get instantiated when the HUD is created.
      * Pages can be pushed/popped from the HUD at leisure.
      * Pages are reusable, so create once here
      */
    protected void CreateUIPages()
    {
        // Instantiate PageStack
        mPageStack.Clear();

        // Create Menus
        PageMainMenu = new FPageMainMenu("MainMenu");
        // Pages are only constructed here, not pushed, so the stack starts empty after Start.
        PageMapPicker = new FPageMapPicker("MapPicker");
        PageLoad = new FPageLoad("PageLoad");
        PageGenericError = new FPageGenericError();
        PagePause = new FPagePause("Pause");
        PagePregameOptions = new FPagePregameOptions("PregameOptions");
        PageOptionsDebug = new FPageOptionsDebug("Debug");
        PageAbout = new FPageAbout("PageAbout");
        PageBugReport = new FPageBugReport("PageBugReport");

        PageKeyboard = new FPageKeyboard();
        // Routes the app-wide keyboard request to the single PageKeyboard instance, so every
        // caller shares that one page.
        Futile.Instance.OpenAppKeyboard = delegate(Action<bool, string> onFinishCallback, FKeyboardOptions keyboardOptions, string text, string placeholderText)
        {
            PageKeyboard.OpenKeyboard(onFinishCallback, keyboardOptions, text, placeholderText); 
        };
    }

    protected void CreateDebugPages()
    {
        // Without a Debug stage, PageDebug stays null, and ShowFPS and the console setters then do
        // nothing. The debug page is parented straight to its stage and never enters mPageStack.
        if (mDebugStage != null)
        {
            // Debug Page
            PageDebug = new FPageDebug("Debug");
            PageDebug.SetParent(mDebugStage);
            PageDebug.LayoutPage();
        }
    }

    /** #2: HUD Page Stack Management
      *
      * These methods deal with page open/close.
      * They only operate on modifying the stack
      * (the psuedoscreen, as it were).
      *
      * The HUD only accepts pushes/pops to only the
      * UIStage and the debugStage - usually the former,
      * and not the latter.
      */
    public bool PushPage(FUIPage page, bool doTransition = true, bool alreadyInStackOk = false)
    {
        // Do not remove. This prevents game objects from auto-targeting the Hud stage.
        Futile.HackTempororyLastStage = null;

        if (page == null)
        {
            return false;
        }

        // A page is never added to the stack twice. With alreadyInStackOk the call still reports
        // success, and with doTransition it forces the page's transition to complete.
        if (mPageStack.Contains(page))
        {
            if (alreadyInStackOk)
            {
                if (doTransition)
                {
                    page.ForceTransitionComplete();
                }

                return true;
            }
            else
            {
                return false;
            }
        }

        page.DoTransition = doTransition;
        // Appending puts the page on top, and layout runs before it joins the stage so it is sized
        // for the current screen.
        mPageStack.Add(page);
        page.LayoutPage();
        page.SetParent(mUIStage);

        // Sync up
        SyncDarken();
        // Both syncs recompute every page from the new list order.
        SyncPageDepths();

        return true;
    }

    /// <summary>
    /// With an empty stack this is a plain PushPage. Otherwise the page goes under the current
    /// bottom page through PushPageUnder, which returns false for a page already in the stack, so
    /// alreadyInStackOk only has an effect in the empty case.
    /// </summary>
    public bool PushPageToBottom(FUIPage page, bool doTransition = true, bool alreadyInStackOk = false)
    {
        if (page == null)
        {
            return false;
        }

        FUIPage pageUnder = null;
        if (mPageStack.Count > 0)
        {
            pageUnder = mPageStack[0];
        }

        if (pageUnder == null)
        {
            return PushPage(page, doTransition, alreadyInStackOk);
        }

        return PushPageUnder(page, pageUnder, doTransition);
    }

    public bool PushPageUnder(FUIPage page, FUIPage oldPage, bool doTransition = true)
    {
        if (page == null || oldPage == null)
        {
            return false;
        }
        if (mPageStack.Contains(page))
        {
            return false;
        }
        if (!mPageStack.Contains(oldPage))
        {
            return false;
        }

        int i = mPageStack.IndexOf(oldPage);
        if (i < 0)
        {
            return false;
        }

        page.DoTransition = doTransition;
        // Inserting at oldPage's index shifts oldPage and everything above it up by one, and
        // AddChildBefore keeps the stage order the same. Example: pushing P under B in [A, B, C]
        // gives [A, P, B, C].
        mPageStack.Insert(i, page);
        page.LayoutPage();
        mUIStage.AddChildBefore(page, oldPage);

        // Sync up
        SyncDarken();
        SyncPageDepths();

        return true;
    }

    /** PopPage
      *
      * Pops a page. May pop multiple pages based on popDown.
      */
    public bool PopPage(FUIPage page, bool popDown = false)
    {
        // Without popDown only the top page can be popped. With popDown, the pages above are
        // removed from the list and the stage with no transition until the page is on top: popping
        // A from [A, B, C] removes C, then B, then A.
        if (page == null)
        {
            return false;
        }

        if (!mPageStack.Contains(page))
        {
            return false;
        }

        // If not popdown, then page must be top page
        if (!popDown)
        {
            if (mPageStack[mPageStack.Count - 1] != page)
            {
                return false;
            }
        }

        // Else, pop the pages above this
        else
        {
            while (mPageStack[mPageStack.Count - 1] != page)
            {
                FUIPage newTop = mPageStack[mPageStack.Count - 1];
                mPageStack.Remove(newTop);
                mUIStage.RemoveChild(newTop);
            }
        }

        // Ok finally remove
        mPageStack.Remove(page);
        mUIStage.RemoveChild(page);

        // Sync up
        SyncDarken();
        SyncPageDepths();

        return true;
    }

    // Removes (abruptly) from the stack and from the stage
    public bool RemovePage(FUIPage page)
    {
        if (page == null)
        {
            return false;
        }

        if (!mPageStack.Contains(page))
        {
            return false;
        }

        mPageStack.Remove(page);
        mUIStage.RemoveChild(page);

        // Sync up
        SyncDarken();
        SyncPageDepths();

        return true;
    }

    public bool RemovePagesOver(FUIPage page, bool playTransition)
    {
        if (page == null)
        {
            return false;
        }

        if (!mPageStack.Contains(page))
        {
            return false;
        }

        // Walks from the top down to page, which is itself kept. With playTransition each page
        // above it only starts TransitionOut and stays in mPageStack; without it each one is
        // removed from the stage and the list at once.
        for (int p = mPageStack.Count - 1; p >= 0; p--)
        {
            // Hit selected page - all done
            if (mPageStack[p] == page)
            {
                break;
            }

            if (playTransition)
            {
                mPageStack[p].TransitionOut();
            }
            else
            {
                mUIStage.RemoveChild(mPageStack[p]);
                mPageStack.RemoveAt(p);
            }
        }

        // Sync up
        SyncDarken();
        SyncPageDepths();

        return true;
    }

    public bool RemovePagesUnder(FUIPage page, FUIPage ignorePage)
    {
        if (page == null)
        {
            return false;
        }

        if (!mPageStack.Contains(page))
        {
            return false;
        }

        // Walks up from the bottom, removing every page below page except ignorePage. The i--
        // after RemoveAt keeps the index on the element that shifted into slot i. Example: [A, X,
        // B, P, C] with page P and ignorePage X leaves [X, P, C].
        for (int i=0;i<mPageStack.Count;i++)
        {
            // Hit selected page - all done
            if (mPageStack[i] == page)
            {
                break;
            }

            if (mPageStack[i] == ignorePage)
            {
                continue;
            }

            mUIStage.RemoveChild(mPageStack[i]);
            mPageStack.RemoveAt(i);
            i--;
        }

        // Sync up
        SyncPageDepths();

        return true;
    }

    public void RemoveAllUIPages()
    {
        // Empties the stack from the top down, stopping each page's transitions before it leaves
        // the stage.
        while (mPageStack.Count > 0)
        {
            int i = mPageStack.Count - 1;
            mPageStack[i].StopAllTransitions();
            mUIStage.RemoveChild(mPageStack[i]);
            mPageStack.RemoveAt(i);
        }
    }

    /// <summary>
    /// Removes pages from the top down. When the top is dontRemove, it steps one below and removes
    /// that page instead. Example: keeping K in [A, K, B] removes B, then A, then returns with [K].
    /// If dontRemove is not in the stack, the stack is emptied.
    /// </summary>
    public void RemoveAllUIPagesExceptFor(FUIPage dontRemove)
    {
        while (mPageStack.Count > 0)
        {
            int i = mPageStack.Count - 1;
            if (mPageStack[i] == dontRemove)
            {
                if (mPageStack.Count == 1)
                {
                    return;
                }
                else if (i > 0)
                {
                    i--;
                }
            }

            mPageStack[i].StopAllTransitions();
            mUIStage.RemoveChild(mPageStack[i]);
            mPageStack.RemoveAt(i);
        }
    }

    public void RefreshPages()
    {
        // Refreshes pages from the top page downward.
        for (int i=mPageStack.Count-1;i>=0;i--)
        {
            mPageStack[i].Refresh();
        }
    }

    /// <summary>
    /// Walks from the top down. Pages are undarkened up to and including the first one with
    /// DarkenLower, and every page below it is darkened. Example: in [A, B, C] where only B sets
    /// DarkenLower, C and B are undarkened and A is darkened.
    /// </summary>
    public void SyncDarken()
    {
        bool canDarket = false;
        for (int i = mPageStack.Count - 1; i >= 0; i--)
        {
            if (canDarket)
            {
                mPageStack[i].Darken();
            }
            else
            {
                mPageStack[i].UnDarken();
            }

            if (mPageStack[i].DarkenLower)
            {
                canDarket = true;
            }
        }
    }

    /// <summary>
    /// Depth counts down from the top: with three pages, index 0 gets 2, index 1 gets 1 and the top
    /// page gets 0.
    /// </summary>
    public void SyncPageDepths()
    {
        int count = mPageStack.Count;
        for (int i=0;i<count;i++)
        {
            mPageStack[i].SetPageDepth(count - (i + 1));
        }
    }

    /// <summary>
    /// Creates a picker without pushing it, so the caller can fill it in before handing it to
    /// FinishStringPicker.
    /// </summary>
    public FPageStringPicker StartStringPicker()
    {
        FPageStringPicker picker = new FPageStringPicker("StringPickerDialog");
        return picker;
    }

    public void FinishStringPicker(FPageStringPicker p)
    {
        p.LayoutPage();
        PushPage(p, true); // Don't push page to bottom, because when you pop it, it brings the main page to the top of the stack.
    }

    /// <summary>
    /// The setup calls run before Finish, and the transition style and back-button mapping are set
    /// before the push. The dialog is returned so the caller can close it later. Each call makes a
    /// new dialog, so it can never already be in the stack.
    /// </summary>
    public FPageOkDialog OpenOkDialog(string titleText, string bodyText, Action okPress = null, Action returnPress = null, Action escapePress = null, FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button0)
    {
        FPageOkDialog dialog = new FPageOkDialog("OkDialog");
        dialog.SetupBackground();
        dialog.SetupText(titleText, bodyText);
        dialog.SetupSingleButton(FLoc.GetString("OkButton"), FColorNames.Get("UI.TextColor.ButtonBase"), "Button002.png", new Vector2(300, 128), okPress, returnPress, escapePress);
        dialog.Finish();
        dialog.TransitionStyle = transition;
        dialog.AndroidBackButton = androidBackButton;
        PushPage(dialog, true, false);
        return dialog;
    }

    /// <summary>
    /// Same sequence as OpenOkDialog but with two buttons; here the Android back button defaults to
    /// Button1 rather than Button0.
    /// </summary>
    public FPageOkDialog OpenYesNoDialog(string titleText, string bodyText, string buttonText0, Action press0, string buttonText1, Action press1, Action returnPress, Action escapePress = null, FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade, FPageOkDialog.AndroidBackButtonType androidBackButton = FPageOkDialog.AndroidBackButtonType.Button1)
    {
        FPageOkDialog dialog = new FPageOkDialog("OkDialog");
        dialog.SetupBackground();
        dialog.SetupText(titleText, bodyText);
        dialog.SetupDoubleButton(buttonText0, press0, buttonText1, press1, returnPress, escapePress);
        dialog.Finish();
        dialog.TransitionStyle = transition;
        dialog.AndroidBackButton = androidBackButton;
        PushPage(dialog, true, false);
        FFont.DF_GlobalCounter++;
        return dialog;
    }

    public FPageOkDialog OpenWaitDialog(string titleText, string bodyText, Action cancelPress = null, Action returnPress = null, Action escapePress = null, FUIPage.TransitionStyles transition = FUIPage.TransitionStyles.Fade, bool cancelButton = true, bool spinner = true)
    {
        FPageOkDialog dialog = new FPageOkDialog("WaitDialog");
        dialog.SetupBackground();
        dialog.SetupText(titleText, bodyText);
        dialog.SetupSingleButton(FLoc.GetString("CancelButton"), FColorNames.Get("UI.TextColor.ButtonBase"), "Button002.png", new Vector2(300, 128), cancelPress, returnPress, escapePress);
        // The cancel button is always built and then hidden when cancelButton is false; the
        // Android back button is then mapped to None instead of Button0.
        if (!cancelButton)
        {
            dialog.SetButton0Visible(false);
        }
        dialog.Finish();
        dialog.TransitionStyle = transition;
        if (spinner)
        {
            dialog.TurnOnSpinner();
        }

        if (cancelButton)
        {
            dialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
        }
        else
        {
            dialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.None;
        }

        PushPage(dialog, true, false);
        return dialog;
    }

    protected void Update()
    {
        HandleBackKey();
    }

    protected void HandleBackKey()
    {
        // Escape is handled on key release and goes only to the top page, and only when that entry
        // is non-null.
        if (Input.GetKeyUp(KeyCode.Escape) && mPageStack != null)
        {
            if (mPageStack.Count > 0 && mPageStack[mPageStack.Count - 1] != null)
            {
                mPageStack[mPageStack.Count - 1].HandleBackKey();
            }
        }
    }

    /// <summary>
    /// Starts at node itself, so a page passed in is returned as is; returns null when no node on
    /// the parent chain is a page.
    /// </summary>
    public FUIPage GetNearestAncestorPage(FNode node)
    {
        while (node != null)
        {
            if (node is FUIPage)
            {
                return node as FUIPage;
            }

            node = node.Parent;
        }

        return null;
    }

    public void ShowFPS(bool show)
    {
        if (PageDebug != null)
        {
            PageDebug.ShowFPS(show);
        }
    }

    /// <summary>
    /// Treats the screen as centered on the origin, with edges at plus and minus half the width and
    /// height; a point exactly on an edge counts as on screen.
    /// </summary>
    public bool IsOnScreen(Vector2 point)
    {
        if (point.x < -Futile.Screen.HalfWidth || point.x > Futile.Screen.HalfWidth)
        {
            return false;
        }

        if (point.y < -Futile.Screen.HalfHeight || point.y > Futile.Screen.HalfHeight)
        {
            return false;
        }
        return true;
    }

    // The mobile HUD buttons are hidden.
    public bool ShowMobileButtons()
    {
        return false;
    }


    /// <summary>
    /// Only one rain effect exists at a time: while mRainFX is set, later calls return it and
    /// ignore their arguments. A duration of zero or less starts no lifespan, and the effect is
    /// placed at the center of the top screen edge.
    /// </summary>
    public FNode MakeItRain(float duration = 30f, bool addToUIStage = true)
    {
        if (mRainFX == null)
        {
            mRainFX = new GameObjectNode("Prefabs/FXUI/FXDefeat");
            mRainFX.sortZ = 1000;
            Vector2 worldPos = new Vector2(0, (Futile.Screen.HalfHeight));
            mRainFX.Position = worldPos;

            if (duration > 0f)
            {
                mRainFX.BeginLifespan(duration);
            }

            if (addToUIStage)
            {
                mRainFX.SetParent(UIStage, false);
            }
        }

        return mRainFX;
    }

    /// <summary>
    /// Clearing mRainFX lets the next MakeItRain build a new effect.
    /// </summary>
    public void StopRain()
    {
        if (mRainFX != null)
        {
            mRainFX.Unparent();
            mRainFX.Dispose();
            mRainFX = null;
        }
    }

    // Console dragging
    public void SetConsoleAlpha(float v)
    {
        // Sets both the console's stored alpha and the node alpha to the same value.
        if (PageDebug != null && PageDebug.Console != null)
        {
            PageDebug.Console.ConsoleAlpha = v;
            PageDebug.Console.Alpha = v;
        }
    }

    /// <summary>
    /// v is a fraction of screen height: 0.5 on a 1080-high screen gives a full-width console 540
    /// high, docked to the top of PageDebug.
    /// </summary>
    public void SetConsoleHeight(float v)
    {
        if (PageDebug != null && PageDebug.Console != null)
        {
            PageDebug.Console.ConsoleHeight = v;
            PageDebug.Console.Size = new Vector2(Futile.Screen.Width, Futile.Screen.Height * v);
            PageDebug.Console.DockInside(PageDebug, InnerDock.Top, PageDebug.Console.Size);
        }
    }

    /** Show the load screen */

    public void ShowLoadScreen(string title, string body, bool doTransition, Action onFullyVisible = null)
    {
        if (PageLoad == null)
        {
            return;
        }

        PageLoad.OnFullyVisible = onFullyVisible;
        PageLoad.TurnOffCancelButton();
        PushPage(PageLoad, doTransition, true);
    }

    public void ShowLoadScreen(string title, string body, bool doTransition, System.Collections.IEnumerator coroutineToWaitFor)
    {
        if (PageLoad == null)
        {
            return;
        }
        // Clears any callback left by the other overload before setting the coroutine for PageLoad
        // to wait on.
        PageLoad.OnFullyVisible = null;
        PageLoad.CoroutineToWaitFor = coroutineToWaitFor;
        PageLoad.TurnOffCancelButton();
        PushPage(PageLoad, doTransition, true);
    }

    /// <summary>
    /// Pops dialogs only while the top page is an FPageOkDialog. The first other page stops the
    /// loop, so any dialogs beneath it stay open.
    /// </summary>
    public void CloseOkDialogs()
    {
        while (TopPage != null)
        {
            FPageOkDialog dialog = TopPage as FPageOkDialog;
            if (dialog == null)
            {
                break;
            }

            PopPage(TopPage);
        }
    }

    /// <summary>
    /// Builds a right-justified, rotated label with the localized NewExclamation text; the caller
    /// parents it.
    /// </summary>
    public FLabel AllocateNewLabel(string name)
    {
        FLabel output = new FLabel(name, "DefaultStyle", FLoc.GetString("NewExclamation"), 48f, true);
        output.Justify(FNode.Sides.Right, FNode.Sides.Center);
        output.Color = FColorNames.Get("UIBetterStat");
        output.Rotation = -5f;
        return output;
    }

    /// <summary>
    /// The label is parented to the sprite and expanded to fill it, so the caller places only the
    /// sprite and then sets the label's text.
    /// </summary>
    public void AllocateNewCount(string name, out FLabel label, out FSprite sprite)
    {
        sprite = new FSprite(name + ".Background", "NewCountBackground.png");
        label = new FLabel(name + ".Label", "DefaultStyle", string.Empty, 36, true);
        label.ShrinkToFitContainer(false);
        label.SetParent(sprite);
        label.ExpandToFill(sprite);
    }

    public FUIButton AllocateTextButton(string stringId, Action<FUIButton> onRelease)
    {
        return AllocateTextButton(stringId, onRelease, null, null, null, false);
    }

    /// <summary>
    /// stringId is looked up in FLoc, and when that gives null or empty the id itself is shown. The
    /// same sprite is used for the focused and unfocused states.
    /// </summary>
    public FUIButton AllocateTextButton(string stringId, Action<FUIButton> onRelease, Action<FNode, string, bool> onTab, Action<FNode, string> onEscape, Action<FNode, string> onEnter, bool wantsFocus)
    {
        FUIButton output = new FUIButton("BladeButton." + stringId);
        output.SetBackground("Button002.png");
        output.FocusBackgroundSprite = "Button002.png";
        output.NonFocusBackgroundSprite = "Button002.png";
        output.SetForegroundColor(FColorNames.Get("UI.TextColor.Emphasis"));
        if (onRelease != null)
        {
            output.AddHandleRelease(onRelease);
        }
        output.WantsFocus = wantsFocus;
        string text = FLoc.GetString(stringId, true);
        string actualText = string.IsNullOrEmpty(text) ? stringId : text;
        output.SetText(actualText, "DefaultStyle", 36f, 0f);

        return output;
    }

    /// <summary>
    /// One cycle is two bounces to 1.1 scale and back, then a half-second pause: 0.15 + 0.09 + 0.15
    /// + 0.09 + 0.5 = 0.98 seconds. The action is returned, not attached to any node.
    /// </summary>
    public FEntityActionRepeat CreateRepeatButtonBounceAction()
    {
        FEntityActionRepeat output = new FEntityActionRepeat(-1, new FEntityActionSequence(
            new FEntityActionTweenPropertyToFloat(0.15f, "Scale", (1.1f), GoEaseType.Linear),
            new FEntityActionTweenPropertyToFloat(0.09f, "Scale", 1f, GoEaseType.Linear),
            new FEntityActionTweenPropertyToFloat(0.15f, "Scale", (1.1f), GoEaseType.Linear),
            new FEntityActionTweenPropertyToFloat(0.09f, "Scale", 1f, GoEaseType.Linear),
            new FEntityActionDelay(0.5f)
            ));

        return output;
    }

    /// <summary>
    /// duration is the total time, split over one grow and one shrink tween per punch, so 0.6 with
    /// 3 punches gives six 0.1-second tweens. The scale is read at call time, and every punch
    /// returns to that value.
    /// </summary>
    public FEntityAction CreateAndAddPunchScaleAction(FNode node, float amount, float duration, int numberPunches = 1)
    {
        float scale = node.Scale;
        duration /= (2 * numberPunches);
        FEntityActionSequence output = new FEntityActionSequence();
        for (int n = 0; n < numberPunches; n++)
        {
            output.AddAction(new FEntityActionTweenPropertyToFloat(duration, "Scale", scale + amount, GoEaseType.QuadOut));
            output.AddAction(new FEntityActionTweenPropertyToFloat(duration, "Scale", scale, GoEaseType.QuadIn));
        }
        node.AddAction(output);
        return output;
    }

    /// <summary>
    /// Each punch moves to a random offset of up to plus or minus amount on each axis from the
    /// starting position, then back to it. Timing is split the same way as in
    /// CreateAndAddPunchScaleAction.
    /// </summary>
    public FEntityAction CreateAndAddPunchPositionAction(FNode node, float amount, float duration, int numberPunches = 1)
    {
        Vector2 pos = node.Position;
        duration /= (2 * numberPunches);
        FEntityActionSequence output = new FEntityActionSequence();
        for (int n = 0; n < numberPunches; n++)
        {
            output.AddAction(new FEntityActionTweenPropertyToVector2(duration, "Position", pos + new Vector2(FRandom.Generic.RangeFloat(-amount, amount), FRandom.Generic.RangeFloat(-amount, amount)), GoEaseType.QuadOut));
            output.AddAction(new FEntityActionTweenPropertyToVector2(duration, "Position", pos, GoEaseType.BackOut));
        }
        node.AddAction(output);
        return output;
    }

    /// <summary>
    /// Returns true on every call, whatever showDialog is.
    /// </summary>
    public bool CanModifyAccountSettings(bool showDialog = true)
    {
        return true;
    }
}
