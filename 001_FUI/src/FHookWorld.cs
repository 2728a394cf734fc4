/*
 * Runs one hook-swinging level from loading to game over. The static Init coroutine loads the
 * scenes and creates this component, then PostSceneLoad sets up the camera, hooks, pages, start
 * vent and collectibles and hands control to the pregame page. State moves from Ready to Intro in
 * StartGame, to Playing in IntroDone (also reached by the first StartGrab), can toggle with
 * Paused, and ends in WinGame, LoseGame or QuitGame, after which Update does nothing. Each Playing
 * frame advances the timers, counts down idle time towards a no-movement loss and picks swing
 * audio from the rope direction. Hooks and the control unit are registered from outside, and
 * FixupHooks and the vent placement read whatever has been registered by the time PostSceneLoad
 * runs.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FHookWorld : MonoBehaviour
{
    /// <summary>
    /// Seconds the player may stay below the movement threshold before losing; Update refills
    /// TimeToMoveBeforeLoss to this value whenever speed exceeds 0.25.
    /// </summary>
    public const float cIdleLoseTime = 7.0f;
    public const float cIdleWarnTime = 4.0f;
    public const float cIdleLoseMinDist = 1.0f;

    public enum eSwingDir
    {
        None,
        AntiClockwise,
        Clockwise
    }

    public enum eWorldState
    {
        Ready,
        Intro,
        Playing,
        Paused,
        GameOverWin,
        GameOverLose,
        GameOverQuit,
        /// <summary>
        /// Alias with the same value as Playing, so comparing against Active is the same as
        /// comparing against Playing.
        /// </summary>
        Active = Playing
    }

    public FPageHookWorld PageWorld { get; set;}
    public bool PausedWithUI { get; protected set; }
    
    public eWorldState State { get; protected set; }
    public string MapName { get; set; }
    /// <summary>
    /// Builds a localisation key by appending MapName, so a map named "A" looks up
    /// "Hook.Map.VisibleName.A".
    /// </summary>
    public string VisibleMapName { get { return FLoc.GetString("Hook.Map.VisibleName." + MapName, false); } }
    public string InstructionString { get; set; }
    public bool ShowCountdown { get; set; }
    
    public FHookControlUnit ControlUnit { get { return mControlUnit; } }
    public List<FHook> Hooks { get { return mHooks; } }
    public FHook ActiveHook { get; protected set; }
    public eSwingDir SwingDirection { get; protected set; }
    public FAudioHelper SwingAudioHelper { get; protected set; }
    public FPosLog PosLog { get; protected set; }
    /// <summary>
    /// Idle countdown in seconds; it ticks down only while Playing and outside the cannon, and
    /// reaching zero or below triggers LoseGame.
    /// </summary>
    public float TimeToMoveBeforeLoss { get; protected set; }
    public FPageHookGameOver PageGameOver { get; set; }

    
    // Gameplay
    public float ElapsedSeconds { get; protected set; }
    /// <summary>
    /// Starts at the map's par time, is clamped at zero, and is converted into TimeScore on a win.
    /// </summary>
    public float RemainingSeconds { get; protected set; }
    public int HooksUsed { get; protected set; }
    public int NumberCollectibles { get; protected set; }
    public int CollectiblesCollected { get; protected set; }
    public int TimeScore { get; protected set; }
    public int Score { get; protected set; }
    public bool NewBestScore { get; protected set; }

    // Camera
    public Camera Camera { get { return Camera.main; } }
    public Camera BackgroundCamera { get; protected set; }

    // For external callers
    public bool IsPregame { get { return State == eWorldState.Ready; } }
    public bool IsPaused { get { return State == eWorldState.Paused; } }
    /// <summary>
    /// True for Intro, Playing and Paused, because only Ready and the three game-over states are
    /// excluded.
    /// </summary>
    public bool IsPlaying { get { return !IsPregame && !IsPostgame; } }
    public bool IsPostgame { get { if (State == eWorldState.GameOverWin || State == eWorldState.GameOverLose || State == eWorldState.GameOverQuit) return true; return false; } }
    public string GameOverReason { get; set; }

    // Internal
    protected FHookControlUnit mControlUnit;
    protected List<FHook> mHooks = new List<FHook>();
    
    /// <summary>
    /// Set on each successful grab; while true, StopGrab ignores release requests.
    /// </summary>
    protected bool mStayHooked;
    /// <summary>
    /// Holds the main camera's position at load time.
    /// </summary>
    protected Vector3 mCameraOffset;

    protected GameObject mStartVent;

    public void Awake()
    {
    }

    public void Start()
    {
    }

    /// <summary>
    /// Stops without loading anything if the map name is unknown. Time.timeScale is held at zero
    /// from world creation until PostSceneLoad has paused the rigid bodies, so nothing simulates
    /// during loading.
    /// </summary>
    public static IEnumerator Init(string mapName)
    {
        FSalsaMap sm = FSalsaCampaignManager.GetMapWithName(mapName, false);
        if (sm == null)
        {
            yield break;
        }
        
        // Single mode unloads every previously loaded scene, so the world object is created only
        // after this finishes and ends up in the blank scene.
        yield return FAssetBundleManager.LoadSceneAsync("BlankHookScene", UnityEngine.SceneManagement.LoadSceneMode.Single);

        GameObject worldGO = new GameObject("HookWorld");
        FHookWorld world = worldGO.AddComponent<FHookWorld>();
        FApp.HookWorld = world;
        
        // Setup
        world.MapName = mapName;
        world.InstructionString = sm.InstructionString;
        world.ShowCountdown = sm.ShowCountdown;
        world.PosLog = new FPosLog(10.0f);
        world.TimeToMoveBeforeLoss = FHookWorld.cIdleLoseTime;
        
        world.RemainingSeconds = sm.ParTime;

        Time.timeScale = 0;

        // LoadScene is static, so it is started through PelmeVioUtil instead of on the new world
        // component.
        yield return PelmeVioUtil.StartCoroutine(FHookWorld.LoadScene(sm.SceneName, sm.AdditiveSceneNames));
        // Runs while timeScale is still zero. The default time scale is restored only after this
        // coroutine finishes.
        yield return world.StartCoroutine(world.PostSceneLoad(sm));
        
        Time.timeScale = FApp.GetDefaultTimeScale();
    }

    /// <summary>
    /// Gives a 1-based position in the campaign. For example, CampaignMapIndex 2 gives "3", and an
    /// unknown map or a negative index gives an empty string.
    /// </summary>
    public string GetChapterMapString()
    {
        string mapStr = string.Empty;
        FSalsaMap salsaMap = FSalsaCampaignManager.GetMapWithName(MapName,false);
        if (salsaMap != null && salsaMap.CampaignMapIndex >= 0)
            mapStr = (salsaMap.CampaignMapIndex + 1).ToString();
        return mapStr;
    }




    /// <summary>
    /// Frees resources first in low-memory mode, then loads the map scene and its extra scenes
    /// additively on top of the blank scene.
    /// </summary>
    public static IEnumerator LoadScene(string sceneName, List<string> additiveScenes)
    {
        if (FPerformanceManager.LowMemoryMode)
        {
            FApp.FreeResources();
        }

        yield return FAssetBundleManager.LoadSceneAsync(sceneName, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            UnityEngine.SceneManagement.Scene scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName);
            // Making the map scene active means objects instantiated later, and the scene's
            // lighting settings, belong to it rather than to the blank scene.
            if (scene.IsValid())
            {
                UnityEngine.SceneManagement.SceneManager.SetActiveScene(scene);
            }
        // Extra scenes load after the active scene is set, so the main map scene stays active.
        foreach (string additiveScene in additiveScenes)
        {
            yield return FAssetBundleManager.LoadSceneAsync(additiveScene, UnityEngine.SceneManagement.LoadSceneMode.Additive);
            
        }


        // Give a few frames for things to stabilise
        // eg ParticleSystems
        yield return null;
        yield return null;
    }
    
    /// <summary>
    /// Ends early unless the map is a hook map. State is set to Ready before hooks are fixed up,
    /// and bodies are paused before the pages appear, so the level is frozen until StartGame.
    /// </summary>
    protected IEnumerator PostSceneLoad(FSalsaMap sm)
    {
        // Basic
        if (sm == null)
        {
            yield break;
        }

        FSalsaHookMap hookMap = sm as FSalsaHookMap;
        if (hookMap == null)
        {
            yield break;
        }

        // Grab defaults
        if (Camera.main != null)
        {
            mCameraOffset = Camera.main.transform.position;

            // GetOrCreateComponent keeps repeated loads from stacking more than one pre-cull
            // component on the camera.
            FUtil.GetOrCreateComponent<FCameraPreCull>(Camera.main.gameObject);
        }


        // Analytics
        FAnalytics.SendLevelStart(sm.Name);
        
        // Start
        State = eWorldState.Ready;
        
        // Scene changes
        FixupHooks();
        
        // Pause everything
        PauseAllRigidBodies();
    
        // Menus
        PageWorld = new FPageHookWorld("PageHookWorld", this);
        PageWorld.LayoutPage();

        // Every page except the load page is cleared. The load page stays on screen until
        // RemoveLoadPageAndStartGame removes it at the end of this coroutine.
        FApp.HUD.RemoveAllUIPagesExceptFor(FApp.HUD.PageLoad);
        FApp.HUD.PushPage(PageWorld, true, false);
        
        PageGameOver = new FPageHookGameOver("PageHookGameOver", this);
        PageGameOver.LayoutPage();
        
        // Background Effects
        GameObject bkgGO = FUtil.ClonePrefab("Prefabs/World/BackgroundSky", new Vector3(10000,10000,10000));
        if (bkgGO != null)
        {
            BackgroundCamera = bkgGO.GetComponentInChildren<Camera>();
        }
        
        // Pre-Game Smoke
        if (!FConfig.SkipIntro)
        {
            // The vent is placed at the control unit, so ControlUnit must already be registered at
            // this point.
            mStartVent = FUtil.ClonePrefab("Prefabs/World/StartVent", ControlUnit.transform.position);

            if (FConfig.OpenVentImmediately)
            {
                OpenVent();
            }
            else
            {
                // When the vent is not opened now, it is frozen and its fade is disabled until
                // StartGame calls OpenVent.
                Rigidbody rb = mStartVent.GetComponentInChildren<Rigidbody>();
                if (rb != null)
                {
                    rb.isKinematic = true;
                }

                FFadeLifespan fader = mStartVent.GetComponentInChildren<FFadeLifespan>();
                if (fader != null)
                {
                    fader.enabled = false;
                }
            }
        }
        
        // remove collected combo triggers
        if (true)
        {
            // NumberCollectibles counts every trigger in the scene, including those about to be
            // destroyed. Then the first N triggers in array order are removed, where N is the
            // saved collected count. For example, with 5 triggers and 2 collected, triggers[0] and
            // triggers[1] are destroyed and NumberCollectibles stays 5.
            FHookComboTrigger[] triggers = (FHookComboTrigger[])GameObject.FindObjectsOfType(typeof(FHookComboTrigger));
            NumberCollectibles = triggers.Length;
            int numCollectiblesCollected = FApp.PlayerData.GetSalsaMapCollectiblesCollected(hookMap.Name);
            for (int i = 0; i < triggers.Length; ++i)
            {
                if (i < numCollectiblesCollected)
                {
                    Destroy(triggers[i].gameObject);
                }
            }
        }
        
        RemoveLoadPageAndStartGame();

    }

    /// <summary>
    /// Removes the load page kept by PostSceneLoad and lets the world page start its pregame flow.
    /// </summary>
    public void RemoveLoadPageAndStartGame()
    {
        FApp.HUD.RemovePage(FApp.HUD.PageLoad);

        PageWorld.StartPregame();
    }

    public void Destroy()
    { 
    }

    /// <summary>
    /// Only the game-over page is disposed here.
    /// </summary>
    public void OnDestroy()
    {
        if (PageGameOver != null)
        {
            PageGameOver.Dispose();
        }
 
    }
    
    /// <summary>
    /// During Intro only hook selection runs, and in Paused or Ready the method returns before any
    /// timer. Time.deltaTime follows timeScale, so SetGameSpeed also scales the timers.
    /// </summary>
    public void Update()
    {
        // Stop simulation after game-over
        if (IsPostgame)
        {
            return;
        }
        
        // In pause, we do everything except simulation, which is all timer type stuff
        float deltaTime = Time.deltaTime;

        if (State == eWorldState.Playing || State == eWorldState.Intro)
        {
            UpdateActiveHook();
        }
        
        if (State != eWorldState.Playing)
        {
            return;
        }
        

        // Game timer
        ElapsedSeconds += deltaTime;

        RemainingSeconds -= deltaTime;
        if (RemainingSeconds < 0.0f)
        {
            RemainingSeconds = 0.0f;
        }

        // Idle
        float oldTimeLeft = TimeToMoveBeforeLoss;
        // Every Playing frame the position is logged, but the idle countdown does not advance
        // while the unit sits in a cannon.
        if (ControlUnit != null)
        {
            PosLog.AddEntry(ElapsedSeconds, ControlUnit.transform.position);
            
            if (!ControlUnit.IsInCannon)
            {
                TimeToMoveBeforeLoss -= deltaTime;
            }
        }

        // Plays one countdown beep each time the whole-second part of the idle timer drops across
        // 4→3, 3→2, 2→1 or 1→0. For example, going from 4.02 to 3.98 beeps once. The else-if chain
        // allows at most one beep per frame.
        if (Mathf.FloorToInt(oldTimeLeft) == 4 && Mathf.Floor(TimeToMoveBeforeLoss) == 3)
        {
            FApp.SoundManager.PlaySoundSet("NoMovementCountdown");
        }
        else if (Mathf.FloorToInt(oldTimeLeft) == 3 && Mathf.Floor(TimeToMoveBeforeLoss) == 2)
        {
            FApp.SoundManager.PlaySoundSet("NoMovementCountdown");
        }
        else if (Mathf.FloorToInt(oldTimeLeft) == 2 && Mathf.Floor(TimeToMoveBeforeLoss) == 1)
        {
            FApp.SoundManager.PlaySoundSet("NoMovementCountdown");
        }
        else if (Mathf.FloorToInt(oldTimeLeft) == 1 && Mathf.Floor(TimeToMoveBeforeLoss) == 0)
        {
            FApp.SoundManager.PlaySoundSet("NoMovementCountdown");
        }

        // Logged positions are dropped by comparison with the current elapsed time.
        PosLog.PurgeExpiredEntries(ElapsedSeconds);

        // The swing direction comes from projecting the current and the one-frame-ahead positions
        // onto the XY plane around the hook and taking the turning sign between the two offsets.
        if (ControlUnit.IsRopeEnabled())
        {
            Vector3 vel = ControlUnit.GetVelocity();

            float speed = vel.magnitude;
            // Slower movement is ignored, so a nearly still rope does not flip the swing direction
            // back and forth.
            if (speed > 0.1f)
            {
                Vector3 hPos = ControlUnit.AttachedToHook.transform.position;

                Vector3 cPos = ControlUnit.transform.position;
                Vector3 cPos2 = cPos + Time.deltaTime * vel;

                Vector3 chDirA = cPos - hPos;
                Vector3 chDirB = cPos2 - hPos;

                Vector2 chDirA2 = new Vector2(chDirA.x, chDirA.y);
                Vector2 chDirB2 = new Vector2(chDirB.x, chDirB.y);

                int dir = FUtil.AngleDirectionBetween2D(chDirA2, chDirB2);
                eSwingDir swingDir = eSwingDir.None;
                if (dir > 0)
                {
                    swingDir = eSwingDir.Clockwise;
                }
                else if (dir < 0)
                {
                    swingDir = eSwingDir.AntiClockwise;
                }

                if (swingDir == eSwingDir.AntiClockwise || swingDir == eSwingDir.Clockwise)
                {
                    // Audio restarts only when the direction changes. StartGrab and StopGrab reset
                    // SwingDirection to None, so the first real swing after a grab always plays.
                    if (swingDir != SwingDirection)
                    {
                        FApp.SoundManager.PlaySoundSet("SmallSwoosh");
                        StopSwingSound();

                        SwingAudioHelper = FApp.SoundManager.PlaySoundSet("SwingHook", 1.0f, 1.0f, false, false);
                    }

                    SwingDirection = swingDir;
                }
            }
        }

        // Any speed above 0.25 refills the idle timer in full, so a loss needs 7 unbroken seconds
        // at or below that speed.
        if (ControlUnit.GetVelocity().magnitude > 0.25f)
        {
            TimeToMoveBeforeLoss = FHookWorld.cIdleLoseTime;
        }

        if (TimeToMoveBeforeLoss <= 0.0f)
        {
            // The lose animation is forced at once because no other event triggered this loss.
            LoseGame("NoMovement", true);
        }
    }
    
    /// <summary>
    /// Chooses the nearest active hook within its own Radius, skipping the hook already attached.
    /// Off-screen hooks get 1000 added, so any in-range on-screen hook wins. For example, an
    /// on-screen hook at 8 beats an off-screen one at 2, because 1002 is larger than 8. If nothing
    /// is in range, ActiveHook becomes null, and SetActive is called only when the choice changes.
    /// </summary>
    protected void UpdateActiveHook()
    {
        float dist = float.MaxValue;
        FHook closestHook = null;

        for (int i = 0; i < mHooks.Count; ++i)
        {
            if (!mHooks[i].gameObject.activeInHierarchy)
            {
                continue;
            }

            if (mHooks[i] == ControlUnit.AttachedToHook)
            {
                continue;
            }

            float testDist = Vector3.Distance(ControlUnit.gameObject.transform.position, mHooks[i].gameObject.transform.position);
            if (testDist > mHooks[i].Radius)
            {
                continue;
            }
            
            // Preference on-screen
            if (!mHooks[i].IsOnScreen())
            {
                testDist += 1000.0f;
            }

            if (testDist < dist)
            {
                closestHook = mHooks[i];
                dist = testDist;
            }
        }
        
        if (ActiveHook != closestHook)
        {
            if (ActiveHook != null)
            {
                ActiveHook.SetActive(false);
            }

            ActiveHook = closestHook;
            
            if (ActiveHook != null)
            {
                ActiveHook.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Pushes the pause page only if it is not already on stage, so repeated calls do not stack it.
    /// State is not changed here.
    /// </summary>
    public void DoPauseGameUI()
    {
        PausedWithUI = true;
        
        if (!FApp.HUD.PagePause.OnStage)
        {
            FApp.HUD.PushPage(FApp.HUD.PagePause, true, false);
        }

        PageWorld.DoPauseGameUI();

        FFont.DF_GlobalCounter++;
    }

    public void DoResumeGameUI()
    {
        PausedWithUI = false;
        
        if (FApp.HUD.PagePause.OnStage)
        {
            FApp.HUD.PagePause.TransitionOut();
        }
        
        PageWorld.DoResumeGameUI();
    }
    
    /// <summary>
    /// Pausing works only from Playing, so Intro, Ready and game-over states ignore it. The UI part
    /// is optional, which allows pausing without a page.
    /// </summary>
    public void RequestPauseGame(bool doUI)
    {
        if (State != eWorldState.Playing)
        {
            return;
        }

        if (doUI)
        {
            DoPauseGameUI();
        }

        State = eWorldState.Paused;

        PauseAllRigidBodies();

        FFont.DF_GlobalCounter++;
    }
    
    /// <summary>
    /// A pause UI opened during Ready is dismissed without touching State. Otherwise resuming works
    /// only from Paused, restores Playing and the bodies, and then closes the UI if one was open.
    /// </summary>
    public void RequestResumeGame()
    {
        if (State == eWorldState.Ready && PausedWithUI)
        {
            DoResumeGameUI();
            return;
        }

        if (State != eWorldState.Paused)
        {
            return;
        }

        State = eWorldState.Playing;

        ResumeAllRigidBodies();

        if (PausedWithUI)
        {
            DoResumeGameUI();
        }
    }

    /// <summary>
    /// Returns the raw time scale, so it equals the value passed to SetGameSpeed only when the
    /// default time scale is 1.
    /// </summary>
    public float GetGameSpeed()
    {
        return Time.timeScale;
    }

    /// <summary>
    /// The argument is a multiplier of the app's default scale. For example, 0.5 gives half the
    /// default speed.
    /// </summary>
    public void SetGameSpeed(float v)
    {
        Time.timeScale = v * FApp.GetDefaultTimeScale();
    }

    /// <summary>
    /// The first grab during Intro also ends the intro. A grab attaches only when an active hook
    /// exists and passes its distance check, and HooksUsed counts only those successful grabs.
    /// </summary>
    public void StartGrab(bool stayHooked)
    {
        if (State == eWorldState.Intro)
        {
            IntroDone();
        }

        if (State != eWorldState.Playing)
        {
            return;
        }

        if (ControlUnit == null)
        {
            return;
        }

        if (ActiveHook == null)
        {
            return;
        }

        if (!ActiveHook.CheckDistance(ControlUnit.transform.position))
        {
            FApp.SoundManager.PlaySoundSet("HookFailedToGrab");
            return;
        }

        ControlUnit.EnableRope(ActiveHook);
        
        FApp.SoundManager.PlaySoundSet("GrabHook");

        HooksUsed++;

        mStayHooked = stayHooked;
        SwingDirection = eSwingDir.None;
    }

    /// <summary>
    /// Fades the swing loop out at once and drops the reference, so a later call does nothing.
    /// </summary>
    protected void StopSwingSound()
    {
        if (SwingAudioHelper != null)
        {
            SwingAudioHelper.FadeOut(0.0f, true, true);
            SwingAudioHelper = null;
        }
    }

    /// <summary>
    /// Does nothing while stay-hooked is set or when no rope is attached. A release above speed 5
    /// plays the big swoosh instead of the small one.
    /// </summary>
    public void StopGrab()
    {
        if (mStayHooked)
        {
            return;
        }

        if (ControlUnit == null)
        {
            return;
        }

        if (!ControlUnit.AttachedToHook)
        {
            return;
        }
        
        FApp.SoundManager.PlaySoundSet("ReleaseHook");

        SwingDirection = eSwingDir.None;
        StopSwingSound();

        if (ControlUnit.GetVelocity().magnitude > 5.0f)
        {
            FApp.SoundManager.PlaySoundSet("BigSwoosh");
        }
        else 
        {
            FApp.SoundManager.PlaySoundSet("SmallSwoosh");
        }

        ControlUnit.DisableRope(false);
    }

    /// <summary>
    /// The first registered control unit is kept, and later registrations are ignored.
    /// </summary>
    public void RegisterControlUnit(FHookControlUnit controlUnit)
    {
        if (mControlUnit != null)
        {
            return;
        }

        mControlUnit = controlUnit;
    }

    public void RegisterHook(FHook hook)
    {
        mHooks.Add(hook);
    }

    /// <summary>
    /// Sorts by each hook's existing Index, then renumbers the hooks from zero so gaps close. For
    /// example, indices 3, 7 and 10 become 0, 1 and 2. All hooks are deactivated, and then hook 0
    /// becomes the active one.
    /// </summary>
    public void FixupHooks()
    {
        if (mHooks.Count <= 0)
        {
            return;
        }
        
        mHooks.Sort((FHook a, FHook b) => { return a.Index - b.Index; } );

        for (int i = 0; i < mHooks.Count; ++i)
        {
            mHooks[i].Index = i;
            mHooks[i].SetActive(false);
        }

        SetHookActive(0);
    }

    /// <summary>
    /// Out-of-range indices are ignored, leaving the current ActiveHook unchanged.
    /// </summary>
    protected void SetHookActive(int index)
    {
        if (index < 0 || index >= mHooks.Count)
        {
            return;
        }

        if (ActiveHook != null)
        {
            ActiveHook.SetActive(false);
        }
        
        mHooks[index].SetActive(true);
        ActiveHook = mHooks[index];
    }

    /// <summary>
    /// Only a Ready world can start, so repeated calls do not count extra plays. Rigid bodies are
    /// resumed here and the vent is opened unless it was already opened in PostSceneLoad.
    /// </summary>
    public void StartGame()
    {
        if (State != eWorldState.Ready)
        {
            return;
        }

        State = eWorldState.Intro;

        FApp.PlayerData.IncrementSalsaMapPlayCount(MapName);

        ResumeAllRigidBodies();
    
        if (!FConfig.OpenVentImmediately)
        {
            OpenVent();
        }

        Score = 0;
        TimeScore = 0;

        if (mControlUnit != null)
        {
            mControlUnit.StartGame();
        }
        
        // Force ad to be shown before game over screen
        bool needsAd = FApp.TapDaq.ShouldShowAd(FSalsaCampaignManager.GetMapWithName(MapName, false));
        // The ad flag is saved at game start so that it is set before any game-over screen
        // appears.
        if (needsAd)
        {
            FApp.PlayerData.ShouldShowAd = true;
            FApp.PlayerData.Save();
        }

        PageWorld.StartGame();
    }

    // In Game Rules
    public void AddTime(float v)
    {
        RemainingSeconds += v;
    }
    
    public void AddCollectible(int v)
    {
        CollectiblesCollected += v;
    }
    
    /// <summary>
    /// Only the first game-over call has any effect. Scoring, saving, unlocking and the celebration
    /// all happen in this one call.
    /// </summary>
    public void WinGame(GameObject triggeredByGO)
    {
        // Already won or lost?
        if (IsPostgame)
        {
            return;
        }

        State = eWorldState.GameOverWin;
        
        // Ranking and stars
        FSalsaMap sm = FSalsaCampaignManager.GetMapWithName(MapName, false);
        
        // The score is remaining milliseconds rounded up, with a floor of 1, plus 999. For
        // example, 12.3456 s gives 12346 + 999 = 13345, and 0 s gives 1000, so every win scores at
        // least 1000.
        TimeScore = Mathf.CeilToInt(RemainingSeconds * 1000.0f);
        if (TimeScore < 1)
        {
            TimeScore = 1;
        }
        TimeScore += 999;
        Score = TimeScore;

        int existingBestScore = FApp.PlayerData.GetSalsaMapBestScore(MapName);
        // The flag is set only when a previous best exists and is strictly beaten, so a first win
        // is never flagged.
        if (existingBestScore > 0 && Score > existingBestScore)
        {
            NewBestScore = true;
        }
        else
        {
            NewBestScore = false;
        }
        
        // One star is the result if the map cannot be found.
        int stars = 1;
        if (sm != null)
        {
            stars = sm.GetStarsForScore(Score);
        }
        
        FSalsaCampaign campaign = FSalsaCampaignManager.GetCampaignOfType(FSalsaGameType.Hook);
        // The tutorial-completion events are sent once: on the first win of the campaign's first
        // map, while the logged flag is still false. The flag is then saved so later wins skip
        // this block.
        if (campaign != null && !FApp.PlayerData.HasLoggedFTUEDone)
        {
            FSalsaMap firstMap = campaign.GetFirstMap();
            if (firstMap != null && firstMap.Name == MapName && FApp.PlayerData.GetSalsaMapWinCount(MapName) == 0)
            {
                // Adjust Tutorial Complete Token
                com.adjust.sdk.AdjustEvent adjustEvent = new com.adjust.sdk.AdjustEvent("YOUR_ADJUST_EVENT_TOKEN");
                com.adjust.sdk.Adjust.trackEvent(adjustEvent);

                // Facebook SDK Track Tutorial Complete
                Dictionary<string, object> eventParameters = new Dictionary<string, object>();
                eventParameters["fb_content_id"] = "tutorial_complete";
                eventParameters["fb_description"] = "Player has completed the tutorial level!";
                eventParameters["fb_success"] = "1";
                Facebook.Unity.FB.LogAppEvent(
                    "fb_mobile_tutorial_completion",
                    parameters: eventParameters);

                // Set flag
                FApp.PlayerData.HasLoggedFTUEDone = true;
                FApp.PlayerData.Save();
            }
        }

        // The last value is total hooks minus grabs. It goes negative when grabs outnumber hooks;
        // for example, 10 hooks and 12 grabs give -2.
        FAnalytics.SendLevelComplete(MapName, stars, ElapsedSeconds, Score, mHooks.Count - HooksUsed);

        // The win is recorded before the leaderboard and achievement checks below run.
        FApp.PlayerData.IncrementSalsaMapWinCount(MapName, Score, ElapsedSeconds, HooksUsed, mHooks.Count, CollectiblesCollected);
        
        if (PageWorld != null)
        {
            PageWorld.EndGame();
        }

        FLeaderboard.RecordLevelScore(MapName);

        FAchievementHandler.CheckAchievements();

        FSalsaMap nextMap = FSalsaCampaignManager.GetNextMap(MapName);
        if (nextMap != null)
        {
            FApp.PlayerData.SetSalsaMapUnlocked(nextMap.Name);
        }

        PauseAllRigidBodies();
        
        FApp.SoundManager.PlaySoundSet("GrabGem");
        FApp.SoundManager.PlaySoundSet("Win");

        // StopGrab still honours stay-hooked, so a rope taken with stayHooked stays attached.
        StopGrab();

        if (ControlUnit != null)
        {
            if (triggeredByGO != null)
            {
                // The player is moved to just above the object that triggered the win before the
                // effect is placed.
                ControlUnit.transform.position = triggeredByGO.transform.position + 1.48f * Vector3.up;
            }

            Vector3 pos = ControlUnit.transform.position;
            // A perspective camera gets the effect nudged forward and up and its camera animator
            // enabled. An orthographic camera skips both.
            if (!Camera.orthographic)
            {
                // + z for wide screen aspect
                pos.z += 0.5f;

                // + y to get up above ground
                pos.y += 0.75f;

                Animator animator = Camera.GetComponent<Animator>();
                if (animator != null)
                {
                    animator.enabled = true;
                }
            }
            
            FUtil.ClonePrefab("Prefabs/World/FXLevelWinScreenWide", pos);
            
            ControlUnit.PlayAnimation("Cheer01");
            
            if (!Camera.orthographic)
            {
                ControlUnit.transform.rotation = Quaternion.Euler(0.0f, 90.0f, 0.0f);
            }
            else
            {
                ControlUnit.transform.rotation = Quaternion.identity;
            }
            
            FCameraScreenXSmoother screenSmoother = Camera.GetComponent<FCameraScreenXSmoother>();
            if (screenSmoother != null)
            {
                screenSmoother.StopSmoothing();
            }

            // The framing is centred and the dead zones are zeroed so the camera follows the
            // celebrating player tightly.
            Cinemachine.CinemachineVirtualCamera vCam = Camera.GetComponent<Cinemachine.CinemachineVirtualCamera>();
            if (vCam != null)
            {
                Cinemachine.CinemachineFramingTransposer ft = vCam.GetCinemachineComponent<Cinemachine.CinemachineFramingTransposer>();
                if (ft != null)
                {
                    ft.m_ScreenX = 0.5f;
                    ft.m_ScreenY = 0.45f;
                    ft.m_DeadZoneWidth = 0.0f;
                    ft.m_DeadZoneHeight = 0.0f;
                }
            }
        }
        
        FApp.HUD.PushPage(PageGameOver, true, false);
    }

    /// <summary>
    /// Loss sets the reason, records analytics and the save, breaks the player apart and reframes
    /// the camera. Unlike WinGame and QuitGame, it does not pause the rigid bodies.
    /// </summary>
    public void LoseGame(string reason, bool forceLoseAnimNow = false)
    {
        // Already won or lost?
        if (IsPostgame)
        {
            return;
        }

        State = eWorldState.GameOverLose;

        GameOverReason = reason;

        FAnalytics.SendLevelFail(MapName, ElapsedSeconds, HooksUsed, Score);

        FApp.PlayerData.IncrementSalsaMapLoseCount(MapName);

        if (PageWorld != null)
        {
            PageWorld.EndGame();
        }
        
        FApp.SoundManager.PlaySoundSet("Death");
        FApp.SoundManager.PlaySoundSet("Lose");

        StopGrab();

        if (ControlUnit != null)
        {
            ControlUnit.Gib();
            
            if (forceLoseAnimNow)
            {
                // Without the flag, only Gib is called here and the lose animation is not played
                // in this method.
                ControlUnit.PlayLoseAnim();
            }
        }
        
        FCameraScreenXSmoother screenSmoother = Camera.GetComponent<FCameraScreenXSmoother>();
        if (screenSmoother != null)
        {
            screenSmoother.StopSmoothing();
        }

        Cinemachine.CinemachineVirtualCamera vCam = Camera.GetComponent<Cinemachine.CinemachineVirtualCamera>();
        if (vCam != null)
        {
            Cinemachine.CinemachineFramingTransposer ft = vCam.GetCinemachineComponent<Cinemachine.CinemachineFramingTransposer>();
            if (ft != null)
            {
                ft.m_ScreenX = 0.5f;
                // This framing sits slightly higher than the 0.45 used on a win.
                ft.m_ScreenY = 0.42f;
                ft.m_DeadZoneWidth = 0.0f;
                ft.m_DeadZoneHeight = 0.0f;
            }
        }

        Animator animator = Camera.GetComponent<Animator>();
        if (animator != null)
        {
            animator.enabled = true;
        }

        FApp.HUD.PushPage(PageGameOver, true, false);
    }

    /// <summary>
    /// Quitting is ignored before the game starts or after it ends. It ends the world page and
    /// freezes physics but pushes no game-over page.
    /// </summary>
    public void QuitGame(string reason)
    {
        if (IsPregame || IsPostgame)
        {
            return;
        }

        State = eWorldState.GameOverQuit;

        GameOverReason = reason;

        FAnalytics.SendLevelQuit(MapName, ElapsedSeconds, HooksUsed);

        FApp.PlayerData.IncrementSalsaMapQuitCount(MapName);
        
        if (PageWorld != null)
        {
            PageWorld.EndGame();
        }
        
        PauseAllRigidBodies();
    }

    /// <summary>
    /// Adds a pause component to each body when needed, then pauses it. Only bodies that exist at
    /// the time of the call are affected.
    /// </summary>
    public void PauseAllRigidBodies()
    {
        Rigidbody2D[] rigidbody2Ds = (Rigidbody2D[])GameObject.FindObjectsOfType(typeof(Rigidbody2D));
        foreach (Rigidbody2D rigidbody2D in rigidbody2Ds)
        {
            FRigidBody2DPause rbPause = FUtil.GetOrCreateComponent<FRigidBody2DPause>(rigidbody2D.gameObject);
            rbPause.Pause();
        }

        Rigidbody[] rigidbodies = (Rigidbody[])GameObject.FindObjectsOfType(typeof(Rigidbody));
        foreach (Rigidbody rigidbody in rigidbodies)
        {
            FRigidBody3DPause rbPause = FUtil.GetOrCreateComponent<FRigidBody3DPause>(rigidbody.gameObject);
            rbPause.Pause();
        }
    }

    /// <summary>
    /// Works from the pause components rather than the bodies, so only bodies paused earlier are
    /// resumed.
    /// </summary>
    public void ResumeAllRigidBodies()
    {
        FRigidBody2DPause[] rbPauses = (FRigidBody2DPause[])GameObject.FindObjectsOfType(typeof(FRigidBody2DPause));
        foreach (FRigidBody2DPause rbPause in rbPauses)
        {
            rbPause.Resume();
        }

        FRigidBody3DPause[] rbPauses3d = (FRigidBody3DPause[])GameObject.FindObjectsOfType(typeof(FRigidBody3DPause));
        foreach (FRigidBody3DPause rbPause in rbPauses3d)
        {
            rbPause.Resume();
        }
    }

    /// <summary>
    /// An orthographic main camera gets 30% of the magnitude. The background uses the damped value
    /// halved, so magnitude 1 gives 0.3 on the main camera and 0.15 on the background.
    /// </summary>
    public void ShakeCamerasPerlin(float duration, float frequency, float magnitude)
    {
        if (Camera != null)
        {
            if (Camera.orthographic)
            {
                // Damp the shake on an orthographic camera
                magnitude = magnitude * 0.3f;
            }

            FCameraShakeHelpers.ShakePerlin(Camera, duration, frequency, magnitude);
        }
        
        if (BackgroundCamera != null)
        {
            FCameraShakeHelpers.ShakePerlin(BackgroundCamera, duration, frequency, 0.5f * magnitude);
        }
    }

    /// <summary>
    /// Uses the same damping as the Perlin shake: an orthographic camera scales the direction by
    /// 0.3, and the background then gets half of the damped vector.
    /// </summary>
    public void ShakeCamerasImpulse(float duration, Vector3 scaledDirection)
    {
        if (Camera != null)
        {
            if (Camera.orthographic)
            {
                // Damp the shake on an orthographic camera
                scaledDirection = scaledDirection * 0.3f;
            }

            FCameraShakeHelpers.ShakeImpulse(Camera, duration, scaledDirection);
        }
        
        if (BackgroundCamera != null)
        {
            FCameraShakeHelpers.ShakeImpulse(BackgroundCamera, duration, 0.5f * scaledDirection);
        }
    }

    /// <summary>
    /// Sets Playing with no check on the current state. StartGrab calls it only while in Intro.
    /// </summary>
    public void IntroDone()
    {
        State = eWorldState.Playing;
    }

    /// <summary>
    /// Releases the vent: the physics body is made non-kinematic and the force area and fade are
    /// enabled. Nothing happens if the vent was never spawned, for example when the intro is
    /// skipped.
    /// </summary>
    protected void OpenVent()
    {
        if (mStartVent == null)
        {
            return;
        }

        FApp.SoundManager.PlaySoundSet("MetalGrateBreakout");

        FUtil.ClonePrefab("Prefabs/World/FXVentFlyoff", mStartVent.transform.position, mStartVent.transform.rotation);

        Rigidbody rb = mStartVent.GetComponentInChildren<Rigidbody>();
        if (rb != null)
        {
            rb.isKinematic = false;
        }

        FForceInArea force = mStartVent.GetComponentInChildren<FForceInArea>();
        if (force != null)
        {
            force.enabled = true;
        }

        FFadeLifespan fader = mStartVent.GetComponentInChildren<FFadeLifespan>();
        if (fader != null)
        {
            fader.enabled = true;
        }
    }
}
