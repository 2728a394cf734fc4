using System;
using System.IO;
using System.IO.Compression;
using System.Diagnostics;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Xml;
using System.Linq;
using Facebook.Unity;
using com.adjust.sdk;
using Stopwatch = System.Diagnostics.Stopwatch;
using TorneVik;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

public class FApp
{
    protected static FApp mInstance = null;
    protected StreamWriter mLogFile = null;

    protected static bool mNeedsBootstrap = true;
    protected static bool mInitComplete = false;

    protected static bool mPreInitCommandComplete = false;

    protected static bool mFirstDidBecomeActiveCall = true;

    public static FMultiDictionary<string, string> CommandLineParameters = null;
    public static GameObject UnityEventSystemObject;
    public static EventSystem UnityEventSystem;


    // Setting up and checking assembly versioning
    protected static Dictionary<string, Assembly> mVersionTolerantAssemblies = new Dictionary<string, Assembly>();

    public static Stopwatch TimeSinceStartup = Stopwatch.StartNew();

    // This is used to wait between statup frames to try to yield more often if needed.
    protected static float mLastStartupYieldTime = 0;
    protected static float mInitPercentage = 0;

    public static FApp Instance
    {
        get
        {
            if (mInstance == null)
            {
                Init();
            }
            return mInstance;
        }
    }

    public static FHookWorld HookWorld {get; set;}
    public static FPageHookWorld PageHookWorld
    {
        get
        {
            return HookWorld != null ? HookWorld.PageWorld : null;
        }
    }
    public static FInputLogger InputLogger { get; set; }
    public static FLowPriorityDebugInputHandler LowPriorityDebugInputHandler { get; set; }
    public static FHighPriorityDebugInputHandler HighPriorityDebugInputHandler { get; set; }

    public static FHUD HUD { get; set; }
    public static FWorld World { get { return null; } }

    public static FSoundManager SoundManager { get; set; }
    public static FObjectManager ObjectManager { get; set; }
    public static FUnityObjectTracker UnityObjectTracker { get; set; }
    public static FResourceManager ResourceManager { get; set; }

    public static FNameGenerator NameGenerator { get; set; }

    public static FKeymapper Keymapper { get; set; }
    public static FLazyPrefabPool PrefabPool { get; set; }

    public static FVisLootTableManager VisLootTableManager { get; protected set; }
    public static FGibLootTableManager GibLootTableManager { get; protected set; }

    public static FUnityPurchaser UnityPurchaser { get; protected set; }
    public static FTapDaq TapDaq { get; protected set; }

    // if this is true, the player should see something to acknowledge startup, for example the splash screen
    public static bool NeedsBootstrap
    {
        get { return mNeedsBootstrap; }
        set { mNeedsBootstrap = value; }
    }

    // game management stuff
    public static AudioListener Listener { get; set; }

    // user configuration
    public static string UserConfigFilename { get { return FUtil.PersistentDataPath + "/UserConfig.txt"; } }

    // user commands
    public static string UserCommandsFilename { get { return FUtil.PersistentDataPath + "/UserCommands.txt"; } }

    public static FPlayerData PlayerData { get; set; }

    public const float cTimeMultitaskedOutForProgressRefresh = 60.0f; // seconds

    public const float cTimeMultitaskedOutForPendingReceipts = 30.0f; // seconds
    public const float cTimeMultitaskedOutForStatSession = 300.0f; // seconds

    public static bool QueueShowRequests { get; set; }
    public static DateTime TimeUserMultitaskedOut { get; set; }

    // Adjust custom event tokens
    public const string cAdjustInstallEvent = "ADJUST_INSTALL_EVENT_TOKEN";
    public const string cAdjustLaunchEvent = "ADJUST_LAUNCH_EVENT_TOKEN";
    public const string cAdjustTutorialCompleteEvent = "ADJUST_TUTORIAL_COMPLETE_EVENT_TOKEN";
    public const string cAdjustPurchaseEvent = "ADJUST_PURCHASE_EVENT_TOKEN";
    public const int cResolutionCountdownTime = 15;

    public static void HandleNoAdsPurchased()
    {
        if (HUD != null)
            HUD.RelayoutStackedPages();
    }

    public static bool InitComplete { get { return mInitComplete; } }

    protected static bool mInEditor = false;
    public static bool InEditor
    {
        get { return mInEditor; }
        set { mInEditor = value; }
    }

    static FApp()
    {
        // install thread safe logging handlers
        FCoreUtil.LogHandler = delegate(string msg) { };
        FCoreUtil.LogWarningHandler = delegate(string msg) { };
        FCoreUtil.LogErrorHandler = delegate(string msg) { };
        FCoreUtil.LogFileHandler = delegate(string msg) { };
        FCoreUtil.LogFileWarningHandler = delegate(string msg) { };
        FCoreUtil.LogFileErrorHandler = delegate(string msg) { };

        // install thread safe logging handlers for the simulation
        FSim.LogHandler = delegate(string msg) { };
        FSim.LogWarningHandler = delegate(string msg) { };
        FSim.LogErrorHandler = delegate(string msg) { };
        FSim.LogFileHandler = delegate(string msg) { };
        FSim.LogFileWarningHandler = delegate(string msg) { };
        FSim.LogFileErrorHandler = delegate(string msg) { };
        FSim.LogAIHandler = delegate(string msg) { };
        SetupAssemblyInfo();
        AppDomain.CurrentDomain.TypeResolve += (ResolveEventHandler)TypeResolver;
    }
    
    private static void GlobalExceptionHandler(object sender, UnhandledExceptionEventArgs args)
    {
        Exception e = (Exception) args.ExceptionObject;
        if (FConfig.FinalCrashDialog)
        {
            if (e.InnerException != null)
            {
    
            }
            WriteCrashReport(e.Message, e.StackTrace, FCoreUtil.SafeToString(e.InnerException), e.InnerException != null ? FCoreUtil.SafeToString(e.InnerException.StackTrace) : string.Empty );
            FAssert.ShowExceptionDialog(e.ToString(), e.StackTrace); // hard crash
        }
    }

    public static void WriteCrashReport(string message, string trace, string innerException, string innerExceptionTrace)
    {
        FileStream fileStream = new FileStream(GetCrashReportFileName(), FileMode.Create, FileAccess.ReadWrite, FileShare.Write);
        StreamWriter sw = new StreamWriter(fileStream);

        sw.WriteLine("Crash in Version: " + FVersionInfo.GetVersionString());
        sw.WriteLine("Exception: " + message);
        sw.WriteLine("Stack:\n" + trace);

        // Append inner exceptions info
        if (!string.IsNullOrEmpty(innerException))
        {
            sw.WriteLine("\n\nInner Exception: " + innerException);
            sw.WriteLine("Inner Exception Stack:\n" + innerExceptionTrace);
        }
        sw.Close();
    }

    public static string GetCrashReportFileName()
    {
        return FUtil.PersistentDataPath + "/CrashReport.txt";
    }

    // Return a reference to an already loaded assembly, or null if no such assembly is loaded
    // NOTE: This brute force approach can be hard on the CPU, so do not abuse this
    protected static Assembly GetLoadedAssemblyByShortName(string shortName)
    {
        Assembly[] asms = AppDomain.CurrentDomain.GetAssemblies();
        for (int i = 0; i < asms.Length; i++)
        {
            if (asms[i].GetName().Name == shortName)
            {
                return asms[i];
            }
        }
        // No such assembly
        return null;
    }

    protected static void AddVersionTolerantAssembly(string shortName)
    {
        Assembly asm = GetLoadedAssemblyByShortName(shortName);
        if (asm == null)
        {
            // Don't touch the dictionary, if it's not loaded yet
            return;
        }
        mVersionTolerantAssemblies[shortName] = asm;
    }

    protected static void SetupAssemblyInfo()
    {
        // This DLL isn't a part of our build process, so we need to be able to fail
        // in the case where the version doesn't match up. This line will go away
        // if we include this DLL in the build workflow, but for now it's required
        AddVersionTolerantAssembly("TorneVik");

        AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolver;
    }

    /// <summary>
    /// Handle an assembly resolution issue. This class looks for assemblies by key name in the
    /// mVersionTolerantAssemblies. If it can't find it, we're going to allow the assembly resolver
    /// to do its normal thing. However, if it's in the list, we're going to assume a compatible
    /// version too, and allow it to load.
    /// </summary>
    protected static Assembly AssemblyResolver(object sender, ResolveEventArgs args)
    {
        AssemblyName thisAssemblyName = new AssemblyName(args.Name);
        string assemblyName = thisAssemblyName.Name;

        // Pull out this assembly, and return it
        Assembly asm = mVersionTolerantAssemblies.Get(assemblyName);
        return asm;
    }

    protected static void OnAssetBundleManagerStateChange(string clientActionName, string data1, string data2, string data3)
    {
        switch (clientActionName)
        {
        }
    }

    private static void FBInit()
    {
        if (!FB.IsInitialized)
        {
            FB.Init(FBInitCallback, null, null);
        }
        else
        {
            FB.ActivateApp();
        }
    }

    private static void FBInitCallback()
    {
        if (FB.IsInitialized)
        {
            FB.ActivateApp();
        }
    }

    /// <summary>
    /// This clones all of the linked HUD's etc.
    /// </summary>
    public static IEnumerator Init()
    {
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        if (mInstance != null)
        {
            yield break;
        }

        UnityEventSystemObject = FUtil.ClonePrefab("EventSystem", new Vector3());
        if (UnityEventSystemObject != null)
        {
            GameObject.DontDestroyOnLoad(UnityEventSystemObject);
            UnityEventSystem = UnityEventSystemObject.GetComponent<EventSystem>();
        }

        FLog.AddUpdateLogHandler(UpdateLogHandler, false);

        // Setup the unity services
        FUnityServices.Init();
        if (CheckStartupYield(10.0f)) yield return null;

        // plugin init needs to occur before authenticate to support Google get account info for FB integration plugin data init
        FPluginRelay.Init();
        FDownloadRequestManager.Init();

        FCursor.Init("Data/Cursors");
        if (CheckStartupYield(14.0f)) yield return null;

        // needs to be near beginning for asserts to work
        FAssertHandler.Init();

        // send client reports via email
        FAssert.SendReportEvent += SendAssertExceptionReport;

        // crash handler
        AppDomain.CurrentDomain.UnhandledException += new UnhandledExceptionEventHandler(GlobalExceptionHandler);

        FDelayedDestroyQueue.Init();

        FSim.Init();

        // build version
        FVersionInfo.Init();

        FConfigSystem.AddClass(typeof(FConfig));
        if (CheckStartupYield(15.0f)) yield return null;
  
        AddNodeConstructorInfo();

        // buckets for categorizing users
        FBucketer.Init("Data/Buckets");

        mInstance = new FApp();

        ParseConfigs();
        if (CheckStartupYield(20.0f)) yield return null;

        FConsole.Init();

        FConsoleCore.Output("Data folder: " + FUtil.PersistentDataPath);

        FUserOptions.Init();
        
        PlayerData = new FPlayerData();
        PlayerData.PreLoad(true);

        FAnalytics.Init(PlayerData.GetPlayerGuid().ToString());
        if (CheckStartupYield(25.0f)) yield return null;

        // optional custom logging
        if (FConfig.LogFileOn)
        {
            FLog.Init("Salsa.txt");

            FLog.FinalLog("//===================================");
            FLog.FinalLog("//  " + DateTime.Now);
            FLog.FinalLog("//  Version: " + FVersionInfo.GetVersionString());
            FLog.FinalLog("//  SName: " + FConfig.MetaServerName);
            FLog.FinalLog("//===================================");
        }

        int quality = QualitySettings.GetQualityLevel();

        // Do a safety check on the Mip Map. This shouldn't get set to anything that would make us look bad
        FPerformanceManager.SafetyUpadeMipLevel();

        Application.logMessageReceived += (logString, stackTrace, type) =>
        {
            if (type == LogType.Exception || type == LogType.Error || type == LogType.Assert)
            {
                if (String.IsNullOrEmpty(stackTrace))
                {
                    StackTrace stack = new StackTrace();
                    stackTrace = stack.ToString();
                }

                if (type == LogType.Exception)
                {
                    WriteCrashReport(logString, stackTrace, null, null);

                    if (FConfig.FinalCrashDialog)
                    {
                        FAssert.ShowExceptionDialog(logString, stackTrace);
                    }
                    Application.Quit();
                }
            }
            else if (type == LogType.Warning)
            {
            }
        };

        if (CheckStartupYield()) yield return null;

        // Initialize Achievement before Authentication
        FAchievementHandler.Init();
        
        // Init Localization and Social initialization.
        FPlatformSocial.Init();
        FPlatformSocial.Authenticate();

        Screen.SetResolution(Screen.width, Screen.height, Screen.fullScreen); // Device size
        FPerformanceManager.InitialResolutionHeight = Screen.height;
        FPerformanceManager.InitialResolutionWidth = Screen.width;

        if (CheckStartupYield()) yield return null;

        // The system supplies what language and locale we're in
        string locale;
        // Override the system locale with the one specified in the config file
        if (!string.IsNullOrEmpty(FConfig.ForceLocale))
        {
            locale = FConfig.ForceLocale;
        }
        else
        {
            locale = FLoc.SystemLocale;
        }

        string language;
        // Override the system language with the one specified in the config file
        if (!string.IsNullOrEmpty(FConfig.ForceLanguage))
        {
            language = FConfig.ForceLanguage;
        }
        else
        {
            language = FLoc.SystemLanguage;
        }

        // load string tables
        TextAsset[] textAssets = Resources.LoadAll<TextAsset>("Languages/en");

        // Note that the string table must always be loaded first so
        // that the system locale data can be set up prior to setting
        // the locale language
        string[] reservedNames = new string[] { "LocImageNames", "Dialogue", "StringTable" };

        FLoc.AddStringTable("StringTable");

        foreach (TextAsset localizationTextAsset in textAssets)
        {
            if (reservedNames.Contains(localizationTextAsset.name))
            {
                continue;
            }

            FLoc.AddStringTable(localizationTextAsset.name);
        }

        FLoc.SetLocaleAndLanguage(locale, language);

        // add support for <Image Name="Product.Icon"/> tags in any file that uses FLoc.GetFinalString methods
        FLoc.SpecialXMLNodeFunc += FTextMarkupContext.ParseSpecialXMLTag;

        // Initialize Adjust plugin
        string adjustAppToken = "ADJUST_APP_TOKEN";
        AdjustEnvironment environment = AdjustEnvironment.Production;
        AdjustConfig config = new AdjustConfig(adjustAppToken, environment, true);
        config.setLogLevel(AdjustLogLevel.Suppress); // AdjustLogLevel.Suppress to disable all output
        Adjust.start(config);

        if (CheckStartupYield(FApp.cTimeMultitaskedOutForPendingReceipts)) yield return null;

        FTipManager.Init();

        FSalsaCampaignManager.LoadCampaign("Data/HookCampaign");
        FBInit();

        LogInstallationOrStartup();
        
        if (CheckStartupYield(31.0f)) yield return null;

        yield return PelmeVioUtil.StartCoroutine(FAssetBundleManager.Init("Data/AssetBundles"));

        if (CheckStartupYield(37.0f)) yield return null;

        // add some new colors
        FColorNames.AddColorsXml("Data/ColorNames");

        FColorNames.Set("Magenta", "FF00FF");

        //Create the InputManager object and make it persist between scenes
        GameObject inputManagerObject = new GameObject("InputManager");
        GameObject.DontDestroyOnLoad(inputManagerObject);
        inputManagerObject.AddComponent<FInputManager>();

        if (CheckStartupYield(39.0f)) yield return null;

        // create the futile object and make it persist between scenes
        GameObject futileObject = new GameObject("Futile");
        GameObject.DontDestroyOnLoad(futileObject);
        futileObject.AddComponent<global::Futile>();

        //Create Unity Purchaser and make it persist between scenes
        GameObject unityPurchaserObject = new GameObject("UnityPurchaser");
        GameObject.DontDestroyOnLoad(unityPurchaserObject);
        UnityPurchaser = unityPurchaserObject.AddComponent<FUnityPurchaser>();
        GameObject tapDaq = new GameObject("TapDaq");
        GameObject.DontDestroyOnLoad(tapDaq);
        TapDaq = tapDaq.AddComponent<FTapDaq>();

        FInputManager.OnInputModeChanged += FCursor.OnInputModeChanged;

        //Create the Futile instance
        FutileParams fparams = new FutileParams(false, false, true, false, ScreenOrientation.Portrait);

        fparams.AddResolutionLevel(1920.0f, 1.0f, 1.0f, "HD");
        fparams.Origin = new UnityEngine.Vector2(0.5f, 0.5f);

        global::Futile.Instance.Init(fparams);

        if (CheckStartupYield(40.0f)) yield return null;

        // Instantiate the 3D Light the UI layers will use. This will stay a child
        // in the root GameObject, and is never destroyed.
        GameObject uiLight = FUtil.ClonePrefab("Prefabs/System/3DUILight", new Vector3());
        if (uiLight != null)
        {
            GameObject.DontDestroyOnLoad(uiLight);
        }

        if (CheckStartupYield()) yield return null;
        
        // the atlas manager has to be initialized before HUD stuff, which will mostly draw in photoshop coordinates 
        // before adding these stages, otherwise their init aborts due to missing atlas/image tags
        FAtlasManager.AtlasUnloadingEnabled = false;
        FPerformanceManager.DetectMemorySituation();
        FConfigCore.JITSounds = false;  // Disable JIST sounds for performance reasons

        if (FPerformanceManager.LowMemoryMode)
        {
            FConfigCore.LoadOnDemandSound = true;
        }
        else
        {
            FConfigCore.LoadOnDemandSound = true;
        }

        // Only override the default settings in the case of low memory mode
        if (FPerformanceManager.LowMemoryMode)
        {
            FAtlasManager.AtlasUnloadingEnabled = true;
            FAtlasManager.CompressedAtlasesEnabled = true;
        }

        FAtlasManager.CompressedAtlasesEnabled = true;

        // Finally, Allow config overrides.
        if (!FConfigCore.AtlasUnloading) FAtlasManager.AtlasUnloadingEnabled = false;
        if (!FConfigCore.CompressedAtlases) FAtlasManager.CompressedAtlasesEnabled = false;

        // Unload any loaded bundles if memory starved. This will invalidate some of the assets
        // we just loaded, but can't be helped because we've exceed our budget
        if (FConfigCore.AssetBundleUnloading && FPerformanceManager.LowMemoryMode)
        {
            PeriodicAssetBundleUnload();
            yield return new WaitForEndOfFrame();
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        bool loadDynamicFontData = FConfigCore.DynamicFonts;
        FFont.SpriteFontsDisabled = FConfigCore.DynamicFonts && !FConfigCore.HybridDynamicFonts;
        global::Futile.IsInAGame = false;

        // sometimes things get left behind, so keep calling this until all unreferenced
        // asset bundle records are cleared
        yield return new WaitForEndOfFrame();
        Resources.UnloadUnusedAssets();

        Futile.AtlasManager.LoadAtlas("Atlases/UIAtlas", FAtlas.eUnloadStrategy.PersistentAlways);

        // sometimes things get left behind, so keep calling this until all unreferenced
        // asset bundle records are cleared
        yield return new WaitForEndOfFrame();
        Resources.UnloadUnusedAssets();
        if (CheckStartupYield(60.0f)) yield return null;

        FAtlas pregame1 = Futile.AtlasManager.LoadAtlas("Atlases/Pregame1Atlas", FAtlas.eUnloadStrategy.PersistentWhileAlive);
        pregame1.mKeepAliveTime = 40.0f;

        // sometimes things get left behind, so keep calling this until all unreferenced
        // asset bundle records are cleared
        yield return new WaitForEndOfFrame();
        Resources.UnloadUnusedAssets();
        if (CheckStartupYield(74.0f)) yield return null;

        if (CheckStartupYield(74.0f)) yield return null;

        Futile.AtlasManager.LoadFonts();

        if (loadDynamicFontData)
        {
            FFont.LoadAllDynamicFonts();
        }

        if (CheckStartupYield()) yield return null;

        Futile.SpriteAnimManager.LoadAnimFile("Atlases/SpriteAnims");

        FStage newStage = new FStage("UI");
        Futile.AddStage(newStage, true);

        newStage = new FStage("Debug");
        Futile.AddStage(newStage, true);

        if (CheckStartupYield()) yield return null;

        FImpactEffectManager.AddImpactEffects("Data/ImpactEffects");

        FSim.LoadData();

        PrefabPool = FLazyPrefabPool.CreateFromXmlFile("Data/PrefabPool");
        if (CheckStartupYield(78)) yield return null;

        if (FConfigCore.AssetBundleUnloading && FConfigCore.AbAtlasStartOnly)
        {
            FAssetBundleManager.UnloadAssetBundles("atlases");
            FAssetBundleManager.UnloadAssetBundles("atlasescompressed");
        }

        if (CheckStartupYield(80)) yield return null;

        FAnimDefManager.AddAnimDefs("Data/AnimDefs");
        FAnimDefManager.LoadAnimDefs();

        if (CheckStartupYield(81)) yield return null;

        UnityObjectTracker = new FUnityObjectTracker();

        ResourceManager = FResourceManager.CreateFromXmlFile("Data/Resources");
        if (CheckStartupYield()) yield return null;

        NameGenerator = FNameGenerator.CreateFromXmlFile("Data/RandomNames");
        if (CheckStartupYield()) yield return null;

        Keymapper = FKeymapper.CreateFromXmlFile("Data/Keymapper");
        if (CheckStartupYield()) yield return null;

        SoundManager = new FSoundManager();

        SoundManager.AddSoundSets("Data/SoundSets");
        if (CheckStartupYield()) yield return null;
        
        VisLootTableManager = new FVisLootTableManager();
        VisLootTableManager.AddLootTables("Data/Loot");

        GibLootTableManager = new FGibLootTableManager();
        GibLootTableManager.AddLootTables("Data/GibLoot");

        if (CheckStartupYield(82)) yield return null;

        // Pages need PlayerData. So we can only do this now.
        PlayerData.Load(); 
        if (CheckStartupYield(83)) yield return null;

        // Default quality mode for the user
        UpdateDefaultQuality(false);
        quality = QualitySettings.GetQualityLevel();

        if (HUD == null)
        {
            GameObject hudObject = GameObject.Find("HUD");
            if (hudObject == null)
            {
                hudObject = PrefabPool.GetObject("HUD");
            }

            if (hudObject != null)
            {
                // make sure the name is right
                hudObject.name = "HUD";
                GameObject.DontDestroyOnLoad(hudObject);
                HUD = hudObject.GetComponent<FHUD>();
                yield return null; // give it one extra frame to keep the start up time reported correct
            }
        }
        FInputManager.Instance.RegisterInputHandler(Futile.Instance);
        HighPriorityDebugInputHandler = new FHighPriorityDebugInputHandler();
        FInputManager.Instance.RegisterInputHandler(HighPriorityDebugInputHandler);

        if (CheckStartupYield(90.0f)) yield return null;

        GameObject loseFX = FUtil.ClonePrefab("Prefabs/World/FXLevelLose", new Vector3());
        GameObject winFX = FUtil.ClonePrefab("Prefabs/World/FXLevelWinScreenWide", new Vector3());

        yield return null; // wait for awake to run

        // Immediately delete these new objects. This forces an AssetBundleLoad/Unload
        GameObject.Destroy(loseFX);
        GameObject.Destroy(winFX);

        // this prefills a pool of object options to cut down on instantiating and destroying for effects and the like
        FDebrisTracker.Init(50);

        if (CheckStartupYield(94.0f)) yield return null;

        // Increment user session counter (should always be after PlayerData is loaded)
        PlayerData.NumStartupsSinceViewedMoreGames++;

        // decriment ad popup squelch counter
        PlayerData.RatingPageSquelchSessionCounter--;
        PlayerData.Save();

        if (CheckStartupYield(97.0f)) yield return null;

        Futile.OnSmallScreen = OnMobileSmallScreen();
        SyncCursorLimits();

        PurgeFiles();
        RecoverSave();

        PostInitCommand(true);
    }

    private static Assembly TypeResolver(object sender, ResolveEventArgs args)
    {
        foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
        {
            if (assembly.GetType(args.Name) != null)
            {
                return assembly;
            }
        }
        return null;
    }

    public static void PeriodicAssetBundleUnload()
    {
        if (FConfigCore.AbUnits)
        {
            FAssetBundleManager.UnloadAssetBundles("prefabs/units");
        }
        if (FConfigCore.AbFX)
        {
            FAssetBundleManager.UnloadAssetBundles("prefabs/fx");
        }
        if(FConfigCore.AbSound)
        {
            FAssetBundleManager.UnloadAssetBundles("sounds/");
        }
    }

    private static void LogInstallationOrStartup()
    {
        FPlayerData playerData = FApp.PlayerData;

        if (playerData == null) return;

        if (!playerData.HasLoggedInstall)
        {
            AdjustEvent appInstallEvent = new AdjustEvent(cAdjustInstallEvent);
            Adjust.trackEvent(appInstallEvent);
            playerData.HasLoggedInstall = true;
            playerData.Save();
        }
        else
        {
            AdjustEvent appLaunchEvent = new AdjustEvent(cAdjustLaunchEvent);
            Adjust.trackEvent(appLaunchEvent);
        }
    }

    public static void PostInitCommand(bool isNewPlayer)
    {
        FDownloadManager.Init();
        FPluginRelay.Instance.AppInitComplete();

        TimeUserMultitaskedOut = DateTime.MaxValue;

        FGibManager.Init();

        CheckForCrashReport();

        mInitComplete = true;
        DidBecomeActive();
    }

    public static void ResetUpgradeableData()
    {
    }

    /// <summary>
    /// This parses out the configs, and sets all of the global time and game settings.
    /// </summary>
    public static void ParseConfigs()
    {
        TextAsset gameConfig = FAssetBundleManager.Get<TextAsset>("GameConfig");
        if (gameConfig != null)
        {
            FConfigSystem.ProcessString(gameConfig.text);
        }

        // Process the server config file last so that it always has the chance to override values in the game config file
        if (!Application.isEditor)
        {
            string serverConfigFilename = Path.Combine(Application.streamingAssetsPath, "ServerConfig.txt");
            string contents = null;

            if (Application.platform == RuntimePlatform.Android)
            {
                // Streaming assets on Android live inside the package and can't be read with File methods, so use the WWW class instead
                WWW www = new WWW(serverConfigFilename);
                while (!www.isDone) { }
                if (www.error == null)
                {
                    contents = www.text;
                }
                else
                {
                    FLog.Warn("ServerConfig not found at " + serverConfigFilename + " for platform:" + Application.platform);
                }
            }
            else if(File.Exists(serverConfigFilename))
            {
                // Other platforms can use traditional file methods
                contents = File.ReadAllText(serverConfigFilename);
            }

            if (contents != null)
            {
                FConfigSystem.ProcessString(contents);
                FLog.Info("ServerConfig found and parsed.");
            }
            else
            {
                FLog.Warn("ServerConfig failed to load for platform:" + Application.platform); 
            }
        }
        else
        {
            FLog.Info("Skipping loading ServerConfig because we are running in the editor."); 
        }

        ParseLocalUserConfig();
    }

    public static void ParseLocalUserConfig()
    {
        if (File.Exists(UserConfigFilename))
        {
            try
            {
                using (StreamReader configReader = new StreamReader(UserConfigFilename))
                {
                    FConfigSystem.ProcessString(configReader.ReadToEnd());
                }
            }
            catch (System.IO.IOException)
            {
            }
        }
    }

    public static void ExecuteStartupCommands()
    {
        var userCommandsFile = FAssetBundleManager.Get<TextAsset>("GameCommands");
        if(userCommandsFile != null)
        {
            FConsoleCore.Execute(userCommandsFile.text);
        }

        if (File.Exists(UserCommandsFilename))
        {
            using (StreamReader fileReader = new StreamReader(UserCommandsFilename))
            {
                FConsoleCore.Execute(fileReader.ReadToEnd());
            }
        }
    }

    /// <summary>
    /// This is called when the bootstrapper completes its load,
    /// effectively this is after the first couple of frames of life.
    /// </summary>
    public static void BootstrapComplete()
    {
        // load user console stuff
        ExecuteStartupCommands();
    }

    /// <summary>
    /// This is called when the user saves the config file through the console, it
    /// reparses the list of files to be loaded.
    /// </summary>
    public static void ConfigSaved()
    {
        if (!mInitComplete)
        {
            return;
        }

        // reload data files, new ones could exist with new names
        ParseConfigs();
    }

    /// <summary>
    /// Call this before destroying the level, since we want
    /// HookWorld stuff #destroyed first now.
    /// </summary>
    public static void DestroyHookWorld()
    {
        if (HookWorld == null)
        {
            return;
        }
        HookWorld.Destroy();
        HookWorld = null;
    }

    /// <summary>
    /// Called by Bootstrap, this is the first DidBecomeActive after the app launches.
    /// </summary>
    public static void DidBecomeActive()
    {
        TimeSpan timeSinceTimeOut = DateTime.UtcNow - TimeUserMultitaskedOut;

        if (!mFirstDidBecomeActiveCall)
        {
            if (timeSinceTimeOut.TotalSeconds >= FApp.cTimeMultitaskedOutForProgressRefresh)
            {
            }
        }

        TimeUserMultitaskedOut = DateTime.MaxValue;
        mFirstDidBecomeActiveCall = false;

        SyncCursorLimits();

        if (FConfig.HackRelayoutStackedPages)
        {
        }
    }

    // Analytics 
    public static void TrackScreenView(string screenName)
    {
    }

    public static bool IsInternetReachable()
    {
        return true;
    }

    public static void TrackEvent(string eventName)
    {
    }

    public static void AddNodeConstructorInfo()
    {
    }

    //the method that does the work of adding custom progression images
    public static bool LoadLooseImageXml(XmlElement root)
    {
        bool resultVal = true;
        //iterate through all the images we want to load
        foreach (XmlNode imageNode in root.ChildNodes)
        {
            if (imageNode.NodeType != XmlNodeType.Element)
                continue;

            XmlElement imageElement = imageNode as XmlElement;
            //if its an image and has a source to load
            if (imageNode.Name == "Image")
            {
                string fileName = imageElement.GetAttrib("Name", string.Empty);

                if (fileName.Valid())
                {
                    Futile.AtlasManager.LoadImage(fileName);
                }
            }
        }

        return resultVal;
    }

    public static void ReloadPlayerData()
    {
        if (PlayerData != null)
            PlayerData.Save();

        PlayerData = new FPlayerData();
        PlayerData.PreLoad(true);
        PlayerData.Load();
    }

    public static void SendAssertExceptionReport(string message, string callstack, bool isException)
    {
        string name;
        string comments;
        bool result = GetAssertExceptionComments(isException, out name, out comments);

        if (result == false)
        {
            return;
        }

        // do something with the message, callstack, name and comments
        string nowString = DateTime.Now.ToString();
        string title = string.Format("Salsa {0} Report -- Map: {1} version: {2} / {3} ({4})",
                    isException ? "Crash" : "Assert", "<none>", FVersionInfo.GetVersionString(), FVersionInfo.Branch, nowString);

        List<string> filenamesToIncludeInZip = new List<string>(); // all of these are real filenames that have been saved to disk
        AddDefaultBugReportFiles(filenamesToIncludeInZip);

        string zipFilename = null;
        string newFilenamePrefix = isException ? "/CrashReport-" : "/AssertReport-";

        zipFilename = FUtil.PersistentDataPath + newFilenamePrefix + System.DateTime.Now.ToString("yyyy-dd-M.HH-mm-sss.fff") + ".zip";
        using (var zip = ZipStorer.Create(zipFilename, string.Empty))
        {
            foreach (var filename in filenamesToIncludeInZip)
            {
                if (System.IO.File.Exists(filename))
                {
                    string filenameInZip = Path.GetFileName(filename);
                    using (FileStream fileStream = new System.IO.FileStream(filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        zip.AddStream(ZipStorer.Compression.Store, filenameInZip, fileStream, DateTime.Now, string.Empty);
                    }
                }
            }
        }

        bool showEmailViaApplication = true;
        bool showForumById = false;
        if (FConfig.BugButtonOpensForum)
        {
            showEmailViaApplication = !FConfig.BugButtonOpensForum;
            showForumById = FConfig.BugButtonOpensForum;
        }

        if (showEmailViaApplication)
        {
            string body = "From: " + name + " (" + (PlayerData != null ? PlayerData.EmailAddress : "<unknown>") + ")";
            body += "\n\nComments:\n\n";
            body += comments;

            body += "\n\n";
            body += "-------------------------------------------------------\n\n";

            string temp = body;
            body = temp
                + "Platform: " + Application.platform + "\n";
            body += message + "\n\n";
            body += callstack;
            body += "\n-------------------------------------------------------\n\n";

            // email the file
            bool useZipFile = false;

            useZipFile = File.Exists(zipFilename);
            string[] filenameArray = useZipFile ? new string[] { zipFilename } : filenamesToIncludeInZip.ToArray();
            if (FEmail.CanShowComposer())
            {
                FEmail.ShowComposerWithImageAndFiles(FConfig.BugReportEmail, FConfig.BugReportBCC, title, body, null, 0.9f, filenameArray, null, null, !isException);
            }
            else
            {
                FEmail.APISendWithImageAndFiles(FConfig.BugReportEmail, FConfig.BugReportBCC, title, body, null, 0.9f, filenameArray, null, null, !isException);
            }
        }
        if (showForumById)
        {
            Application.OpenURL("http://example.com/");
        }
    }

    public static bool GetAssertExceptionComments(bool isException, out string name, out string comments)
    {
        string title;
        if (isException)
        {
            title = "Crash -- Additional Info";
        }
        else
        {
            title = "Assert -- Additional Info";
        }

        return GetComments(title, false, out name, out comments);
    }

    public static bool GetComments(string title, bool canCancel, out string name, out string comments)
    {
        string defaultName = string.Empty;
        if(PlayerData != null)
        {
            defaultName = PlayerData.BugReportName;
        }

        bool result = FAssert.ShowCommentsDialog(title, defaultName, canCancel, out name, out comments);

        if (result == false)
        {
            return false;
        }

        if (PlayerData != null)
        {
            PlayerData.BugReportName = name;
            PlayerData.Save();
        }

        return true;
    }

    public static void AddDefaultBugReportFiles(List<string> filenameList)
    {
        FLog.AddFilenameList(filenameList);

        filenameList.Add(UserConfigFilename); // user config file including console startup file and map file listings

        string fullDate = System.DateTime.Now.ToString("yyyy-dd-M.HH-mm-ss.fff");

        //Game Data export
        if (PlayerData != null)
        {
            string fileName = FUtil.PersistentDataPath + "/PlayerData_export" + fullDate + ".xml";
            PlayerData.RealSave(fileName, false);
            filenameList.Add(fileName);
        }
    }

    public static void CheckForCrashReport()
    {
    }

    public static void UpdateDefaultQuality(bool forceDefaults = false)
    {
        if (PlayerData == null) return;

        // Adjust the default quality and other internal display quality settings 
        if (!forceDefaults && PlayerData.ShadowQuality != FPlayerData.InvalidShadowQuality)
        {
            return;
        }

        int defaultQuality;
        bool defaultSmoothed;
        bool defaultTextureQuality;
        FPerformanceManager.GetDefaultQualityLevels(out defaultQuality, out defaultSmoothed, out defaultTextureQuality);

        PlayerData.SetEnableAA(defaultSmoothed, false);
        PlayerData.SetEnableHDTextures(defaultTextureQuality, false);
        PlayerData.SetShadowQuality(defaultQuality, false);

        UpdateQualitySettings();
    }

    public static void UpdateQualitySettings()
    {
        int numQualityState = PlayerData.ShadowQuality;
        if (numQualityState < 0)
        {
            numQualityState = 0;
        }
        if (numQualityState > QualitySettings.names.Length - 1)
        {
            numQualityState = QualitySettings.names.Length - 1;
        }

        int maxMip = FPerformanceManager.GetMaxMipQuality();
        int mipMapAllowed = Mathf.Max(maxMip, PlayerData.EnableHDTextures ? 0 : 1);

        int theQuality = FPerformanceManager.GetUnityRawQualityLevel(numQualityState, mipMapAllowed);

        // this turns on/off transparency quality
        if (numQualityState == 0)
        {
            Shader.globalMaximumLOD = 300;
        }
        else
        {
            Shader.globalMaximumLOD = 1000;
        }

        if (FConfigCore.LowResSupport)
        {
            // Performance Manager may still cause this to drop down into a low resolution
            if (numQualityState == 0)
            {
                FPerformanceManager.TryReduceResolutionForPerformance();
            }
            else
            {
                FPerformanceManager.RestoreResolution();
            }
        }

        QualitySettings.SetQualityLevel(theQuality);

        int aaVal = 0;
        if (IsMSAAAllowed() && PlayerData.EnableAA)
        {
            aaVal = 2;
        }
        QualitySettings.antiAliasing = aaVal;

        // Separate from the above modifications, do any post-process based AA's make send
        UpdateForPostProcessAA(Camera.main);

        // framerate. 30 is for performance when the device is on low battery
        int targetFrameRate = 60;
        if (PlayerData.BatterySaver)
        {
            targetFrameRate = 30;
        }
        Application.targetFrameRate = targetFrameRate;

        QualitySettings.vSyncCount = 0;
    }

    public static void UpdateForPostProcessAA(Camera camera)
    {
    }

    public static bool IsMSAAAllowed()
    {
        if (SystemInfo.graphicsDeviceType == GraphicsDeviceType.Metal)
        {
            return false;
        }
        return true;
    }

    public static bool IsAntialiasingAllowed()
    {
        if (IsMSAAAllowed())
        {
            return true;
        }

        return false;
    }

    public static void UpdateVideoMode()
    {
    }

    protected static IEnumerator UpdateResolutionDialog(FPageOkDialog dialog)
    {
        int countdown = cResolutionCountdownTime;

        while (countdown >= 0)
        {
            yield return new WaitForSeconds(1.0f);

            dialog.SetBodyText(FLoc.Format("Resolution.BodyText", countdown));
            countdown--;
        }

        dialog.DoButton1Action();
    }

    public static void DoResetData(string frozenStateId)
    {
        if (!FConfig.BowtiesAreCool || !FConfig.EnsureDefeat)
            return;

        FApp.SoundManager.PlaySoundSet("UIButton");
    }

    /// <summary>
    /// This wipes out user progress and/or options.
    /// </summary>
    public static void DoResetOptions(bool options, bool progress)
    {
        string currentEmail = PlayerData.EmailAddress;

        FApp.SoundManager.PlaySoundSet("UIButton");

        // NOTE: This function basically erases all player progress data and options

        if (options)
        {
            PlayerData.ClearOptions(false);
        }

        if (progress)
        {
            PlayerData.ClearProgress(false);
            if(HUD.PageMainMenu != null)
            {
                HUD.PageMainMenu.RecalculateCampaignScore();
                HUD.PageMainMenu.RecalculateCampaignStars();
            }
        }

        if (!String.IsNullOrEmpty(currentEmail))
        {
            PlayerData.EmailAddress = currentEmail;
        }

        // Clear Ad wait counters
        PlayerData.ResetAdCounters();

        PlayerData.LastRatedMajorVersion = -1;
        PlayerData.RatingPageSquelchSessionCounter = 0;

        // We need to save player data to reset codex notification count
        PlayerData.Save();

        // Resync settings with new state
        if (HUD.PagePregameOptions != null)
            HUD.PagePregameOptions.SyncSettings();

        if(HUD.PageMainMenu != null)
            HUD.PageMainMenu.LayoutPage();
    }

    public static void SyncCursorLimits()
    {
    }

    public static void FreeResources()
    {
        FAssetPreloader.ClearMultiRefs();

        Futile.QueueGCCollect(true, 10.0f);
        Resources.UnloadUnusedAssets();
        FFont.ClearDFLabelTracking();
    }
    public static float GetDefaultTimeScale()
    {
        return 1.0f;
    }

    /// <summary>
    /// Quit game without teardown... Mainly for programmatic use such as missions, where we dont keep track of "where" we are.
    /// </summary>
    public static IEnumerator QuitGameCoroutine(Action afterDestroyAction, bool loadDefaultLevel)
    {
        FAssetPreloader.ClearMultiRefs();
        Futile.Instance.DestroyOldRenderLayers();

        yield return null;  // Wait for everything to finish cleaning up.

        DestroyHookWorld();

        Time.timeScale = FApp.GetDefaultTimeScale();
        Futile.EnableCameraClearing(true);

        // unload and reload sound
        if (FPerformanceManager.LowMemoryMode)
        {
            FApp.SoundManager.UnloadSoundData();
        }

        if (loadDefaultLevel)
        {
            FAssetBundleManager.LoadScene("Default", LoadSceneMode.Single);
        }
        else
        {
            // unload all asset bundles to make sure we start with clean slate HACK
            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        // Remove the VisWorld stage from Unity (but only after the new scene has been loaded, which defers
        // disposing of the Stage until the end of the frame), ensuring the new scene is the first frame rendered
        Futile.RemoveStage(Futile.GetStage("VisWorld"));

        // Spend a frame doing nothing so we know asset bundles are safe to unload (resolves crash when loading an Act)
        yield return null;

        if (afterDestroyAction != null)
            afterDestroyAction();

        // unload all asset bundles to make sure we start with clean slate HACK
        if (FConfigCore.AssetBundleUnloading && FPerformanceManager.LowMemoryMode)
        {
            PeriodicAssetBundleUnload();
            yield return new WaitForEndOfFrame();
            Resources.UnloadUnusedAssets();
            GC.Collect();

            yield return new WaitForEndOfFrame();
            GC.Collect();
        }

        Futile.Instance.DestroyOldRenderLayers(); // may as well call it here too, just in case any were made since the previous call
        GC.Collect();
        FFont.ClearDFLabelTracking();
    }
    #region External Interface
    public static bool InGame
    {
        get
        {
            if (HookWorld == null)
                return false;
            else
                return true;
        }
    }
    
    public static void QuitGame(FUIPage destinationPage = null)
    {
        if (!InGame || mIsQuittingGame) return;

        mIsQuittingGame = true;

        if(HookWorld != null)
        {
            HookWorld.QuitGame("ManualQuit");
            FAnalytics.SendLevelQuit(HookWorld.MapName, HookWorld.ElapsedSeconds, HookWorld.HooksUsed); 
        }

        //Show a simple load page while cleaning up the current active game
        HUD.ShowLoadScreen(string.Empty, string.Empty, true, delegate ()
        {
            PelmeVioUtil.StartCoroutine(QuitGameCoroutine(delegate ()
            {
                if (destinationPage == null)
                {
                    destinationPage = HUD.PageMainMenu;
                }

                //Remove existing pages but keep the load screen page active to allow looping animations
                HUD.RemoveAllUIPagesExceptFor(HUD.PageLoad);

                //Show the main menu, or the specified destination page
                HUD.PushPage(destinationPage, true, false);

                mIsQuittingGame = false;

                if (QuitGameCompleteEvent != null)
                    QuitGameCompleteEvent();
            }, true));
        });
    }

    public static event Action QuitGameCompleteEvent;

    // game status stuff
    public static float InitPercentage { get { return mInitPercentage; } }

    // Returns true if startup is complete. newCompletion is the new percentage of completion of the progressbar.
    protected static bool CheckStartupYield(float? newInitPercentage = null)
    {
        if (newInitPercentage.HasValue)
        {
            if (newInitPercentage.HasValue && newInitPercentage.Value < mInitPercentage)
            {
                FCoreUtil.Warning("FApp.CheckStartupYield passed newInitPercentage={0}, but current value={1}", newInitPercentage, mInitPercentage);
            }
            else
            {
                mInitPercentage = newInitPercentage.Value;
            }
        }

        float nowTime = Time.realtimeSinceStartup;
        if (nowTime - mLastStartupYieldTime < 0.5f)
        {
            return false;
        }
        mLastStartupYieldTime = nowTime;
        return true;
    }

    // profiling stuff
    [Conditional("DEBUG_STARTUP_TIMING")]
    public static void StartupTiming(string str)
    {
    }

    [Conditional("DEBUG_STARTUP_TIMING")]
    public static void DumpTimingReport()
    {
    }

    public static System.DateTime UtcNow
    {
        get
        {
            return (DateTime.UtcNow.ToUniversalTime() - mTimeOffset).ToUniversalTime();
        }
        set
        {
            mTimeOffset = (DateTime.UtcNow.ToUniversalTime() - value.ToUniversalTime());
        }
    }

    public static DateTime GetUtcNow()
    {
        return UtcNow;
    }

    public static DateTime Now
    {
        get
        {
            return DateTime.Now;
        }
    }
    protected static TimeSpan mTimeOffset = TimeSpan.Zero;

    /// <summary>
    /// Returns the local time zone offset from UTC in whole hours.
    /// </summary>
    public static int HackGetLocalTimeZone
    {
        get
        {
            var nowTime = DateTime.Now;
            var utcTime = DateTime.UtcNow;
            TimeSpan diff = nowTime - utcTime;

            int timezoneOffset = 0;

            // Get the timezone offset directly from the diffrence, do some charing for floats
            double totalHours = diff.TotalHours;
            if (totalHours > 0)
            {
                timezoneOffset = (int)System.Math.Floor(totalHours);
            }
            else
            {
                timezoneOffset = (int)System.Math.Ceiling(totalHours);
            }

            return timezoneOffset;
        }
    }

    public static System.IO.Stream GetDataAssetStream(string filename)
    {
        filename = Path.ChangeExtension(filename, null); // remove extension
        string assetName = "Data/" + filename;

        var textAsset = FAssetBundleManager.Get<TextAsset>(assetName);
        if (textAsset == null)
        {
            return null;
        }

        MemoryStream ms = new MemoryStream(textAsset.bytes); // provides an unclosed MemoryStream on the asset bytes.
        return ms;
    }

    public static void AddWorldAttachment(GameObjectWrapper attachGOW)
    {
    }

    public static void RemoveWorldAttachment(GameObjectWrapper gow, bool dispose)
    {
    }

    public static Camera GetWorldCamera()
    {
        return null;
    }

    /// <summary>
    /// Reset the application, and start a new level.
    /// </summary>
    public static void StartLocalGameHook(string mapName)
    {
        // Show the loading screen while initializing the world
        HUD.ShowLoadScreen(string.Empty, string.Empty, false, FHookWorld.Init(mapName));
    }

    protected static bool mIsStartingGame = false;
    public static bool IsStartingGame { get { return mIsStartingGame; } }

    protected static bool mIsQuittingGame = false;
    public static bool IsQuittingGame { get { return mIsQuittingGame; } }

    #endregion

    public static string SavegamePath { get { return FUtil.PersistentDataPath + "/Savegames/"; } }


    protected static Dictionary<string, int> mNavMeshAgentIDsByName = new Dictionary<string, int>();

    public static string GetFullSavegamePath(string name)
    {
        return SavegamePath + name + ".SalsaSave";
    }
    public static string GetFullRecordGamePath(string name)
    {
        return SavegamePath + name + ".SalsaRecord";
    }

    public static void PurgeFiles()
    {
    }


    protected static void UpdateLogHandler(ref string text, bool forUnityConsole)
    {
        if (forUnityConsole)
        {
            return;
        }
        text = "(" + DateTime.UtcNow.ToString("yyyy-dd-MM HH:mm:ss.fffZ") + ") " + text;
    }

    public static bool OnMobile()
    {
        return true;
    }

    /// <summary>
    /// This is the core code for OnMobileSmallScreen(), do not use this to poll that status.
    /// It is too slow. Use it instead to possibly derive Futile's OnSmallScreen implicit configuration.
    /// </summary>
    protected static bool OverrideIsSmallScreen()
    {
        return false;
    }

    /// <summary>
    /// Small screens are found on iPhones 4, 5, 6 and 6+, iPod Touch and some android phones
    /// Large screens are found on iPad 1 through Air 2 (except for Android tablets, of which there is only one currently,
    /// which should be classified as a small screen even though it looks and acts like a large screen device).
    /// Android tablets today perform like Android phones, and do not qualify for Large Layout mode.
    /// </summary>
    protected static bool CalculateOnMobileSmallScreen()
    {
        // PlayerData overrides the system screen measurement, as it may not be accurate
        // any longer.  This was implemented because the Android device we had that showed up
        // as a tablet, but which ran the small screen UI paradigm, unintentionally showed up as
        // a large screen.
        if (PlayerData.MobileUIParadigm == FPlayerData.MobileUIParadigms.SmallScreen)
        {
            return true;
        }

        // We've been having trouble getting accurate dps reads on Android, so to resolve this problem, we're going to use a
        // very specific formula that uses mDpi to account for a wide range of possible hand-held sizes. This is short of
        // having a perfect list of device dimensions.
        const float ANDROID_LARGE_SCREEN_DIAGONAL = 6.1f; //Unity diagonal
        if (Screen.dpi > 0)
        {
            float xInches = Screen.width / Screen.dpi;
            float yInches = Screen.height / Screen.dpi;

            float diagonal = Mathf.Sqrt((xInches * xInches) + (yInches * yInches));
            if (diagonal < ANDROID_LARGE_SCREEN_DIAGONAL)
            {
                return true;
            }
        }

        return false;
    }

    // This is an expensive operation, so let's not run it a lot.
    public static bool OnMobileSmallScreen()
    {
        bool result = CalculateOnMobileSmallScreen();
        Futile.OnSmallScreen = result;
        return result;
    }
    public static bool OnMobileLargeScreen()
    {
        bool result = CalculateOnMobileSmallScreen();
        Futile.OnSmallScreen = result;
        return !result;
    }

    //iPhoneX
    public static Vector2 cIPhoneXNotchSize = new Vector2(86, 602);
    public static float cIPhoneXCornerOffset = 80;
    public static float GetIPhoneXCornerOffset()
    {
        if (OnIPhoneX())
        {
            return cIPhoneXCornerOffset;
        }
        return 0;
    }

    public static bool GetIPhoneXNotchOnLeft()
    {
        if (!OnIPhoneX())
        {
            return false;
        }

        if (Futile.Screen == null)
        {
            // Essentially only for iOS
            return false;
        }

        if (Futile.Screen.CurrentOrientation == ScreenOrientation.LandscapeLeft ||
            Futile.Screen.CurrentOrientation == ScreenOrientation.Landscape)
        {
            return true;
        }

        ScreenOrientation newOrientation = Futile.Screen.GetScreenOrientationFromDevice(true);

        if (newOrientation == ScreenOrientation.Portrait ||
            newOrientation == ScreenOrientation.PortraitUpsideDown)
        {
            return true;
        }

        return false;
    }

    public static bool OnIPhoneX()
    {
        return false;
    }

    public static void VisWorldInitDone()
    {
        mIsStartingGame = false;
    }

    public static Stream GetDataAssetLoadStream(string filename, bool quiet = false)
    {
        var returnStream = GetDataAssetStream(filename);
        
        if (returnStream == null)
        {
            if (!quiet)
            {
                FLog.Info("GetDataAssetLoadStream: could not load \"{0}\", not present!", filename);
            }
            return null;
        }

        return returnStream;
	}

	public static Stream GetDataAssetLoadStream(string filename, out byte[] hash)
	{
        hash = null;
        Stream dataStream = GetDataAssetStream(filename);
		if (dataStream == null)
		{
			return null;
		}

		hash = dataStream.SHA1Hash();

		// GetDataAssetLoadStream always returns a stream at position zero. If we read out data
		// to create the hash, we need to rewind the stream. If the stream doesn't support rewinding,
		// close it, and reopen it.
		if (dataStream.CanSeek)
		{
			dataStream.Position = 0;
		}
		else
		{
			dataStream.Close();
            dataStream = GetDataAssetStream(filename);
            if (dataStream == null)
            {
                return null;
            }
        }

        return dataStream;
	}

	/// <summary>
	/// Opens a text asset for reading and returns its contents.
	/// </summary>
	public static string LoadDataTextAsset(string filename)
	{
		byte[] hash;
		return LoadDataTextAsset(filename, out hash);
	}

	public static string LoadDataTextAsset(string filename, out byte[] hash)
	{
		using (Stream dataStream = GetDataAssetLoadStream(filename, out hash))
		{
			if (dataStream == null)
			{
				return null;
			}

			StreamReader textReader = new StreamReader(dataStream);
			return textReader.ReadToEnd();
		}
	}

	/// <summary>
	/// Parses a text asset, and returns the doc element.
	/// </summary>
	public static XmlDocument LoadDataXmlAssetDoc(string filename, bool preserveWhitespace = false)
	{
		byte[] hash;
		return LoadDataXmlAssetDoc(filename, out hash, preserveWhitespace);
	}

	/// <summary>
	/// Parses a text asset, and returns the doc element. Still work in progress.
	/// </summary>
	public static XmlDocument LoadDataXmlAssetDoc(string filename, out byte[] hash, bool preserveWhitespace = false)
	{        
		using (Stream dataStream = GetDataAssetLoadStream(filename, out hash))
		{
			if (dataStream == null)
			{
				return null;
			}

			XmlDocument doc = new XmlDocument();
			doc.XmlResolver = null;
			doc.PreserveWhitespace = preserveWhitespace;

			try
			{
				doc.Load(dataStream);
			}
			catch (Exception exception)
			{
				FLog.Warn("AppPlatform.LoadDataXmlAssetDoc(\"{0}\") threw \"{1}\"", filename, exception.Message);
				return null;
			}

			return doc;
        }
	}

	/// <summary>
	/// Parses a text asset, and returns the root element. This will behave the same as the old
	/// FLoadDataXmlAsset for most cases.
	/// </summary>
	public static XmlElement LoadDataXmlAsset(string filename, bool preserveWhitespace = false)
	{
		byte[] hash;
		return LoadDataXmlAsset(filename, out hash, preserveWhitespace);
	}

	/// <summary>
	/// Parses a text asset, and returns the root element. Still work in progress.
	/// </summary>
	public static XmlElement LoadDataXmlAsset(string filename, out byte[] hash, bool preserveWhitespace = false)
	{        
		XmlDocument doc = LoadDataXmlAssetDoc(filename, out hash, preserveWhitespace);
		if (doc == null)
		{
			return null;
		}

		XmlElement root = doc.DocumentElement;
		if (root == null)
		{
			return null;
		}

		return root;
	}


	public static bool DoesDataAssetExist(string name)
	{
		Stream dataStream = GetDataAssetStream(name);
		if (dataStream == null)
		{
			return false;
		}
		dataStream.Close();

		return true;
	}


	//==========
	// FDataFileManagerEntry
	// Stores a record about things that want to save/load the system wide data files during savegames.
	//==========
	protected class FDataFileManagerEntry
	{
		public Action ClearFunc;
		public Func<FDataFileList> GetDataFilesFunc;

		public FDataFileManagerEntry(Type managerType)
		{
			ClearFunc = managerType.GetStaticDelegate<Action>("Clear");
			GetDataFilesFunc = managerType.GetStaticDelegate<Func<FDataFileList>>("GetDataFiles");
		}

		public FDataFileManagerEntry(object obj)
		{
			ClearFunc = obj.GetDelegate<Action>("Clear");
			GetDataFilesFunc = obj.GetDelegate<Func<FDataFileList>>("GetDataFiles");
		}
	}

	public static void AddDataFileManager(Type managerType)
	{
		var entry = new FDataFileManagerEntry(managerType);
		mDataFileManagers.Add(entry);
	}

	/// <summary>
	/// Registers a data file manager that supports AllDataFileListProvider with an instance method.
	/// All methods are expected to be public.
	/// </summary>
	public static void AddDataFileManager(object obj)
	{
		var entry = new FDataFileManagerEntry(obj);
		mDataFileManagers.Add(entry);
	}

	protected static List<FDataFileManagerEntry> mDataFileManagers = new List<FDataFileManagerEntry>();

	/// <summary>
	/// Saves external data files.
	/// </summary>
	public static void SaveDataFiles(FSavegameWriter writer)
	{
		writer.BeginChunk("DataFiles");

		// Initial pass - save headers. All systems need to complete this pass before moving
		// onto doing anything else.
		foreach (var dataFileManagerEntry in mDataFileManagers)
		{
			FDataFileList dataFileList = dataFileManagerEntry.GetDataFilesFunc();
			dataFileList.SaveHeader(writer);
		}

		// Final pass - save contents.
		foreach (var dataFileManagerEntry in mDataFileManagers)
		{
			FDataFileList dataFileList = dataFileManagerEntry.GetDataFilesFunc();
			dataFileList.SaveContents(writer);
		}

		writer.EndChunk("DataFiles");
	}

	/// <summary>
	/// Loads external data files.
	/// </summary>
	public static void LoadDataFiles(FSavegameReader reader)
	{
		reader.BeginChunk("DataFiles", throwOnFailure: true);
		bool canonical = true;

		// Initial pass.
		foreach (var dataFileManagerEntry in mDataFileManagers)
		{
			// Note that we don't need to clear the old data here, since we'll do the full clear/reload pass
			// after we're done testing for new data.
			FDataFileList dataFileList = dataFileManagerEntry.GetDataFilesFunc();

			if (!dataFileList.LoadHeader(reader))
			{
				// Save didn't match what we have.
				canonical = false;
			}
		}

		if (canonical)
		{
			// We can skip clearing the data because we're already on the right contents.
			reader.SkipRestOfChunk("DataFiles", throwOnFailure: true);
		}
		else
		{
			// Another pass - clear out all the old data first.
			foreach (var dataFileManagerEntry in mDataFileManagers)
			{
				dataFileManagerEntry.ClearFunc();

				FDataFileList dataFileList = dataFileManagerEntry.GetDataFilesFunc();
				dataFileList.LoadContents(reader);
			}

			reader.EndChunk("DataFiles", throwOnFailure: true);
		}
	}

	/// <summary>
	/// Checks if all tracked data files have identical contents.
	/// </summary>
	public static bool IsDataCanonical()
	{
		foreach (var dataFileManagerEntry in mDataFileManagers)
		{
			FDataFileList dataFileList = dataFileManagerEntry.GetDataFilesFunc();
			if (!dataFileList.IsCanonical())
			{
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Removes modified data files and then checks again.
	/// force causes us to always refresh data - significantly slows down 'revert to canonical'
	/// strategies.
	/// </summary>
	public static void RevertToCanonicalData(bool force = false)
	{
		if (IsDataCanonical() && !force)
		{
			return;
		}

		FLog.Info("Reverting to canonical data.");
		foreach (var dataFileManagerEntry in mDataFileManagers)
		{
			FDataFileList dataFileList = dataFileManagerEntry.GetDataFilesFunc();
			dataFileManagerEntry.ClearFunc();
			dataFileList.RevertToCanonical();
		}
	}

    protected static void RecoverSave()
    {
        if (PlayerData.HasRecoveredSaves)
            return;

        FPlayerData recoverPlayerData = FPlayerData.CheckForSavegameToRecover();
        if (recoverPlayerData != null)
        {
            FLog.LogContext(FConfigCore.RecoveryLoggingContext, "PlayerData recovery...");
            PlayerData.MergeProgress(recoverPlayerData);
        }
        else
        {
            FLog.LogContext(FConfigCore.RecoveryLoggingContext, "PlayerData recovery... nothing to recover from");
        }

        PlayerData.HasRecoveredSaves = true;
        PlayerData.Save();
    }
}
