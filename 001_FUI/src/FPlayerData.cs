/*
 * Holds one player's saved settings, install identity, ad and rating counters, console-command
 * history and per-map campaign progress, and converts them to and from an XML save file. Loading
 * happens in two phases. PreLoad reads the file into a held XmlDocument and pulls out only the
 * install identity. Load then resets everything through Init, overlays the held document with
 * LoadXml and releases it. Mutating methods call Save, which only sets NeedSave; RealSave builds
 * the XML and writes it to the main save file or to a named backup, and map progress records can
 * be merged across two instances.
 */
using System;
using System.Xml;
using System.Text;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using PreviewLabs;

public class FPlayerData
{ 
	//
	// Static Fields
	//
	public static int CurrentVersion = 22;


	// XML Attributes
	protected int mVersion;

	/// <summary>
	/// Rebuilt whenever Filename is assigned; PreLoad and RealSave both go through it, so Filename
	/// must be set (PreInit does this) before either runs.
	/// </summary>
	protected FSaveFile mSaveFile;
	
	// Actual values
	//
	public static float DefaultSelectionRadius		= 0.5f;
	public static float DefaultCardSpeed			= 0.5f;


	/// <summary>
	/// Defaults applied by Init and used by LoadXml as fallbacks when an element is missing from
	/// the file.
	/// </summary>
	public static float DefaultMasterVolume			= 1.0f;
	public static float DefaultEffectVolume			= 0.9f;
	public static float DefaultMusicVolume			= 0.5f;
	public static float DefaultPopupTimeout			= 0.4f;
	public static float DefaultPopupDistanceLimit   = 40;
	public static bool DefaultEnableVO				= true;
	
	public static int DefaultShadowQuality = 4;
	/// <summary>
	/// Sentinel stored in mShadowQuality by the field initializer and by Init; LoadXml replaces it
	/// with the file's value or DefaultShadowQuality.
	/// </summary>
	public static int InvalidShadowQuality = 1000;
	public static int DefaultResolutionWidth = 1920;
	public static int DefaultResolutionHeight = 1080;
	public static int DefaultRefreshRate = 60;
	
	/// <summary>
	/// AddConsoleCommand trims the history back to this many entries after each addition.
	/// </summary>
	public static int cConsoleCommandLimit = 25;

	public static int DefaultNextRatingPrompt = 4;
	
	public enum Currency
	{
		None,
		Money,
		Credits
	}
	
	/// <summary>
	/// Saved by name via ToString and parsed back by name in LoadXml, so renaming a member makes
	/// older saves keep the None value Init set.
	/// </summary>
	public enum MobileUIParadigms
	{
		None,
		SmallScreen,
		LargeScreen
	}

	public static int cLastServerLimit = 5;

	protected string mFilename;

	// Actual values
	//
	public float MasterVolume{
		get;
		set;
	}
	
	public float EffectVolume {
		get;
		set;
	}
	
	public float MusicVolume {
		get;
		set;
	}
	
	/// <summary>
	/// The setter reapplies quality settings through FApp.UpdateQualitySettings, including when
	/// Init and LoadXml assign it.
	/// </summary>
	public bool BatterySaver
	{
		get
		{
			return mBatterySaver;
		}
		set
		{
			mBatterySaver = value;
			
			FApp.UpdateQualitySettings();
		}
	}

	/// <summary>
	/// DateTime.MinValue means not yet recorded; HandleInstall then stores the current UTC time.
	/// </summary>
	public DateTime InstalledDateTime
	{
		get;
		set;
	}

	/// <summary>
	/// Guid.Empty means no identity yet; HandleInstall and GetPlayerGuid generate one.
	/// GetRandomSubsetScore derives a stable per-player number from it.
	/// </summary>
	public Guid PlayerGuid
	{
		get;
		set;
	}

	public int TipIndex
	{
		get;
		set;
	}

	/// <summary>
	/// -1 after Init and when the element is missing from the file.
	/// </summary>
	public int HighestBuildNumberSeen
	{
		get;
		set;
	}

	public bool EnableVO
	{
		get;
		set;
	}

	public int NextRatingPrompt
	{
		get;
		set;
	}

	public DateTime NextLocalNotifCheck
	{
		get;
		set;
	}

	public uint NotifLaterCount
	{
		get;
		set;
	}

	public DateTime NextQuestAnnounceFlowTime
	{
		get;
		set;
	}

	public bool AllowLocalNotif
	{
		get;
		set;
	}

	//
	// IAPs Section
	//
	public bool NoAds
	{
		get;
		set;
	}
	
	/// <summary>
	/// Incremented alongside the per-map PlayCount in IncrementSalsaMapPlayCount; ResetAdCounters
	/// zeroes this and the other three counters.
	/// </summary>
	public int PlaysSinceAd
	{
		get;
		set;
	}

	public int WinsSinceAd
	{
		get;
		set;
	}

	public int LossesSinceAd
	{
		get;
		set;
	}

	public int QuitsSinceAd
	{
		get;
		set;
	}

	//
	// End IAPs
	//

	//
	// More Games Overlay Pip Section
	//
	public DateTime NextTimeMoreGamesPip
	{
		get;
		set;
	}

	/// <summary>
	/// ShouldShowMoreGamesPip returns true once this reaches 10.
	/// </summary>
	public int NumStartupsSinceViewedMoreGames
	{
		get;
		set;
	}
	//
	// End MoreGames Overlay Section
	//
	
	public bool ShouldShowAd
	{
		get;
		set;
	}


	/// <summary>
	/// -1 after Init; CanShowRatingPage refuses while this is at or above the current major version
	/// number.
	/// </summary>
	public int LastRatedMajorVersion
	{
		get;
		set;
	}

	/// <summary>
	/// Any positive value makes CanShowRatingPage return false.
	/// </summary>
	public int RatingPageSquelchSessionCounter
	{
		get;
		set;
	}

	/// <summary>
	/// Only this setter triggers the quality update; Init, LoadXml and SetShadowQuality write
	/// mShadowQuality directly.
	/// </summary>
	public int ShadowQuality
	{
		get
		{
			return mShadowQuality;
		}
		set
		{
			mShadowQuality = value;
			
			FApp.UpdateQualitySettings();
		}
	}
	
	/// <summary>
	/// The setter mirrors the choice into Futile.OnSmallScreen, true only for SmallScreen, so
	/// assigning through the property keeps that flag in step, as Init and LoadXml do.
	/// </summary>
	public MobileUIParadigms MobileUIParadigm
	{
		get
		{
			return _MobileUIParadigm;
		}
		set
		{
			if(value == MobileUIParadigms.SmallScreen)
			{
				Futile.OnSmallScreen = true;
			}
			else
			{
				Futile.OnSmallScreen = false;
			}
			
			_MobileUIParadigm = value;
		}
	}

	/// <summary>
	/// The video-mode values are read-only here; SetResolution, SetFullScreen, SetConstrainCursor
	/// and UpdateResolutionFromCurrent change them.
	/// </summary>
	public int ResolutionWidth
	{
		get
		{
			return mResolutionWidth;
		}
	}

	public int ResolutionHeight
	{
		get
		{
			return mResolutionHeight;
		}
	}

	public int RefreshRate
	{
		get
		{
			return mRefreshRate;
		}
	}

	public bool FullScreen
	{
		get
		{
			return mFullScreen;
		}
	}
	
	public bool ConstrainCursor
	{
		get
		{
			return mConstrainCursor;
		}
	}
	
	public bool EnableAA
	{
		get
		{
			return mEnableAA;
		}
	}
	
	public bool EnableHDTextures
	{
		get
		{
			return mEnableHDTextures;
		}
	}
	
	public bool EnableGibs
	{
		get
		{
			return mEnableGibs;
		}
		set
		{
			mEnableGibs = value;
		}
	}
	
	public bool ReplayingLastLevel
	{
		get;
		set;
	}

	/// <summary>
	/// Returns the live list rather than a copy.
	/// </summary>
	public List<string> ConsoleCommands
	{
		get
		{
			return mConsoleCommands;
		}
	}
	
	//
	// Methods
	//
	public FPlayerData()
	{
		
	}
	
	/// <summary>
	/// Assigning a name also builds a new FSaveFile for it, replacing the previous one.
	/// </summary>
	public string Filename
	{
		get
		{
			return mFilename;
		}
		set
		{
			mFilename = value;
			
			mSaveFile = new FSaveFile( Filename, true, true, false, true, true );
		}
	}
	
	public bool HasPreLoaded
	{
		get;
		set;
	}

	/// <summary>
	/// False until Load runs; RealSave returns without writing while it is false, so nothing is
	/// written between PreLoad and Load.
	/// </summary>
	public bool HasLoaded
	{
		get;
		set;
	}

	/// <summary>
	/// Save only sets this flag; RealSave clears it after a main-file write but not after a backup
	/// write.
	/// </summary>
	public bool NeedSave
	{
		get;
		set;
	}

	/// <summary>
	/// Set when RealSave finds a main-file write still running and returns without writing; cleared
	/// at the start of every write that proceeds.
	/// </summary>
	public bool QueuedSave
	{
		get;
		set;
	}
	
	/// <summary>
	/// While true, RealSave returns immediately.
	/// </summary>
	public bool BlockSaves;

	/// <summary>
	/// Parsed document held between PreLoad and Load; Load applies it, sets it to null, and uses
	/// its presence to decide whether Init should mark fresh defaults for saving.
	/// </summary>
	protected XmlDocument mLoadedXmlDoc;
	
	public string BugReportName
	{
		get;
		set;
	}

	public string EmailAddress
	{
		get;
		set;
	}
	
	/// <summary>
	/// PreInit assigns this; CheckForSavegameToRecover uses a different file name.
	/// </summary>
	public const string cDefaultFilename = "PlayerData_Online.xml";
	public static int cBugReportNameMaxLength = 32;
	

	

	// Mobile Configure Screen defaults to what the device told us
	protected int mShadowQuality = InvalidShadowQuality;
	protected int mResolutionWidth = DefaultResolutionWidth;
	protected int mResolutionHeight = DefaultResolutionHeight;
	protected int mRefreshRate = DefaultRefreshRate;
	/// <summary>
	/// Init overwrites these initial values, and sets mConstrainCursor to false instead of true.
	/// </summary>
	protected bool mFullScreen = true;
	protected bool mConstrainCursor = true;
	protected bool mEnableAA = true;
	protected bool mEnableHDTextures = true;
	protected bool mEnableGibs = true;
	protected bool mBatterySaver;
	/// <summary>
	/// Backing field; write through MobileUIParadigm so that Futile.OnSmallScreen stays in step.
	/// </summary>
	private MobileUIParadigms _MobileUIParadigm;

	
	//=== Installation Info ===

	public bool HasLoggedInstall
	{
		get;
		set;
	}

	public bool HasLoggedFTUEDone
	{
		get;
		set;
	}

	/// <summary>
	/// Saved with the rest of the data and read in PreLoadXml, so its value is known before Load.
	/// </summary>
	public bool HasRecoveredSaves;
	
	protected List<string> mConsoleCommands = new List<string>();

    #region SalsaMapProgress

    /// <summary>
    /// Per-map record holding the unlock flag, outcome counters and the stats of the best-scoring
    /// win. BestScore starts at -1, so any win scoring 0 or more replaces it.
    /// </summary>
    public class FSalsaMapProgress
  	{
  		public FSalsaMapProgress()
  		{
  			MapName = string.Empty;
  			Unlocked = false;
  			PlayCount = 0;
  			WinCount = 0;
  			LoseCount = 0;
  			QuitCount = 0;
  			BestScore = -1;
  			Time = 0;
  			HooksUsed = 0;
  			TotalHooks = 0;
			TotalCollectiblesCollected = 0;
  		}
  
  		public string MapName
  		{
  			get;
  			set;
  		}
  		
  		public bool Unlocked
  		{
  			get;
  			set;
  		}
  		
  		public int PlayCount
  		{
  			get;
  			set;
  		}
  		
  		public int WinCount
  		{
  			get;
  			set;
  		}
  		
  		public int LoseCount
  		{
  			get;
  			set;
  		}
  		
  		public int QuitCount
  		{
  			get;
  			set;
  		}
  		
  		public int BestScore
  		{
  			get;
  			set;
  		}
  		
  		public float Time
  		{
  			get;
  			set;
  		}
  		
  		public int HooksUsed
  		{
  			get;
  			set;
  		}
  		
  		public int TotalHooks
  		{
  			get;
  			set;
  		}		

		public int TotalCollectiblesCollected
  		{
  			get;
  			set;
  		}

  		
  		/// <summary>
  		/// Each attribute falls back to the value already in the field, so a new record read from
  		/// an element without TotalCollectiblesCollected keeps 0 and keeps BestScore at -1. Always
  		/// returns true.
  		/// </summary>
  		public bool LoadXml( XmlElement root )
  		{
  			MapName = root.GetAttrib( "MapName", MapName );
  			Unlocked = root.GetAttrib( "Unlocked", Unlocked );
  			PlayCount = root.GetAttrib( "PlayCount", PlayCount );
  			WinCount = root.GetAttrib( "WinCount", WinCount );
  			LoseCount = root.GetAttrib( "LoseCount", LoseCount );
  			QuitCount = root.GetAttrib( "QuitCount", QuitCount );
  			BestScore = root.GetAttrib( "BestScore", BestScore );
  			Time = root.GetAttrib( "Time", Time );
  			HooksUsed = root.GetAttrib( "HooksUsed", HooksUsed );
  			TotalHooks = root.GetAttrib( "TotalHooks", TotalHooks );
			TotalCollectiblesCollected = root.GetAttrib( "TotalCollectiblesCollected", TotalCollectiblesCollected );

  			
  			return true;
  		}
  
  		/// <summary>
  		/// Appends one Map child under root on each call; LoadSalsaMapProgress reads these back by
  		/// the Map element name and the same attribute names.
  		/// </summary>
  		public void SaveXml( XmlElement root )
  		{
  			XmlElement mapRoot = root.AddChild( "Map" );
  			mapRoot.AddAttribute( "MapName", MapName );
  			mapRoot.AddAttribute( "Unlocked", Unlocked );
  			mapRoot.AddAttribute( "PlayCount", PlayCount );
  			mapRoot.AddAttribute( "WinCount", WinCount );
  			mapRoot.AddAttribute( "LoseCount", LoseCount );
  			mapRoot.AddAttribute( "QuitCount", QuitCount );
  			mapRoot.AddAttribute( "BestScore", BestScore );
  			mapRoot.AddAttribute( "Time", Time );
  			mapRoot.AddAttribute( "HooksUsed", HooksUsed );
  			mapRoot.AddAttribute( "TotalHooks", TotalHooks );
			mapRoot.AddAttribute( "TotalCollectiblesCollected", TotalCollectiblesCollected );

  		}
  		
  		/// <summary>
  		/// Unlock is OR-ed in, the four counters are summed, collectibles take the maximum, and
  		/// score, time and hooks are copied together only when the other score is strictly higher.
  		/// Example: 5 plays with best 300 merged with 2 plays with best 450 gives 7 plays and best
  		/// 450, with the other record's time and hooks. MapName is left unchanged.
  		/// </summary>
  		public void Merge( FSalsaMapProgress otherProgress )
  		{
  			if( otherProgress.Unlocked )
  			{
  				Unlocked = true;
  			}
  			
  			PlayCount += otherProgress.PlayCount;
  			WinCount += otherProgress.WinCount;
  			LoseCount += otherProgress.LoseCount;
  			QuitCount += otherProgress.QuitCount;
  
  			if( otherProgress.BestScore > BestScore )
  			{
  				BestScore = otherProgress.BestScore;
  				Time = otherProgress.Time;
  				HooksUsed = otherProgress.HooksUsed;
  				TotalHooks = otherProgress.TotalHooks;
  			}

			TotalCollectiblesCollected = Mathf.Max( TotalCollectiblesCollected, otherProgress.TotalCollectiblesCollected );
  		}
  	}
  	
  	#endregion
  	
	#region Initialization API
	/// <summary>
	/// Clears install identity and logging flags and points the save file at the default name. The
	/// empty GUID and MinValue date it leaves are what later make HandleInstall generate new ones.
	/// </summary>
	public void PreInit()
	{
		InstalledDateTime = DateTime.MinValue;
		PlayerGuid = System.Guid.Empty;
		Filename = Filename = FPlayerData.cDefaultFilename;

		HasLoggedInstall = false;
		HasLoggedFTUEDone = false;

		HasRecoveredSaves = false;
	}
	
	/// <summary>
	/// Resets every setting to its default. resetGuidAndInstallDate also runs PreInit;
	/// resetGameplayData clears map progress and re-unlocks each campaign's first map; saveToFile
	/// only marks the data dirty through Save. Load passes saveToFile true only when no document
	/// was preloaded, so a fresh install gets its defaults written.
	/// </summary>
	public void Init( bool resetGuidAndInstallDate, bool saveToFile, bool resetGameplayData )
	{
		mVersion = CurrentVersion;
		
		if(resetGuidAndInstallDate){
			PreInit();
		}
		
		MasterVolume = DefaultMasterVolume;
        EffectVolume = DefaultEffectVolume;
        MusicVolume = DefaultMusicVolume;
        // Goes through the property, so quality settings are reapplied here.
        BatterySaver = false;

		BugReportName = "[Enter Name Please]";
		
		
		TipIndex = 0;
		HighestBuildNumberSeen = -1;

		// A direct field write, so the ShadowQuality setter's quality update does not run; the
		// sentinel remains until LoadXml supplies a value.
		mShadowQuality = InvalidShadowQuality;
		// Assigned through the property so that Futile.OnSmallScreen is reset to false.
		MobileUIParadigm = MobileUIParadigms.None;
		mResolutionWidth =  DefaultResolutionWidth;
		mResolutionHeight = DefaultResolutionHeight;
		mRefreshRate = DefaultRefreshRate;
		mFullScreen = true;
		mConstrainCursor = false;
		mEnableAA = true;
		mEnableHDTextures = true;
		mEnableGibs = true;

		EnableVO = FPlayerData.DefaultEnableVO;

		NextRatingPrompt = DefaultNextRatingPrompt;
		
		NextTimeMoreGamesPip = DateTime.MinValue;
		NumStartupsSinceViewedMoreGames = 0;
		ShouldShowAd = false;

		LastRatedMajorVersion = -1;
		RatingPageSquelchSessionCounter = 0;

		mConsoleCommands.Clear();

		EmailAddress = string.Empty;
		
		if(resetGameplayData)
			InitGameplayData();
		
		if(saveToFile)
			this.Save();
	}
	
	/// <summary>
	/// Each unlock made by UnlockStartingMapsForAllCampaigns also calls Save. ResetCampaignProgress
	/// performs the same two steps.
	/// </summary>
	public void InitGameplayData()
	{
		mSalsaMapProgress.Clear();
		UnlockStartingMapsForAllCampaigns();
	}
	
	public void ResetCampaignProgress()
	{
		mSalsaMapProgress.Clear();
		UnlockStartingMapsForAllCampaigns();
	}

	#endregion
	#region Save / Load Framework
	
	// Do NOT save from worker thread
	[System.Diagnostics.Conditional("DEBUG_PLAYER_SAVE_DATA")]
	public void PDLog( string str )
	{
		if(BlockSaves) return;
	}
	
	/// <summary>
	/// Only marks the data dirty; nothing is written until RealSave runs, so the frequent calls
	/// from the progress methods cost little.
	/// </summary>
	public void Save()
	{
		NeedSave = true;
	}
	
	/// <summary>
	/// With no backup name it writes to mSaveFile, deferring through QueuedSave if a write is
	/// already running, and spins until done only when blockUntilDone is set. With a backup name it
	/// writes a string copy through a new FSaveFile and always spins until that write finishes.
	/// </summary>
	public void RealSave( string toBackupFilename = null, bool blockUntilDone = false )
	{
		if(HasLoaded == false) return;
		
		if(BlockSaves) {
			return;
		}
		
		// Only main-file writes check for an overlapping save; a backup uses its own FSaveFile.
		if( toBackupFilename == null )
		{
			if(mSaveFile.SaveInProgess){
				QueuedSave = true; return;
			}
		}

		QueuedSave = false;

		// The root element is SalsaSave, tagged with CurrentVersion. The child names below are the
		// keys LoadXml and PreLoadXml look up, so renaming one here makes older files fall back to
		// the default for that value.
		XmlElement rootNode = FCoreUtil.CreateXmlDoc( "SalsaSave", "Version", CurrentVersion );
		
		rootNode.AddChild( "MasterVolume", MasterVolume );
		rootNode.AddChild( "EffectVolume", EffectVolume );
		rootNode.AddChild( "MusicVolume", MusicVolume );
		rootNode.AddChild( "BatterySaver", BatterySaver );

		rootNode.AddChild( "InstalledDateTime", InstalledDateTime );
		rootNode.AddChild( "PlayerGuid", PlayerGuid.ToString() );
		rootNode.AddChild( "EmailAddress", EmailAddress );
		
		rootNode.AddChild( "BugReportName", BugReportName );
		rootNode.AddChild( "TipIndex", TipIndex );
		rootNode.AddChild( "HighestBuildNumberSeen", HighestBuildNumberSeen );

		rootNode.AddChild( "ShadowQuality", ShadowQuality );
		rootNode.AddChild( "MobileUIParadigm", MobileUIParadigm.ToString() );
		rootNode.AddChild( "ResolutionWidth", ResolutionWidth );
		rootNode.AddChild( "ResolutionHeight", ResolutionHeight );
		rootNode.AddChild( "RefreshRate", RefreshRate );
		rootNode.AddChild( "FullScreen", FullScreen );
		rootNode.AddChild( "ConstrainCursor", ConstrainCursor );
		rootNode.AddChild( "EnableAA", EnableAA );
		rootNode.AddChild( "EnableHDTextures", EnableHDTextures );
		rootNode.AddChild( "EnableGibs", EnableGibs );
		
		rootNode.AddChild( "EnableVO", EnableVO );
		
		rootNode.AddChild( "NextRatingPrompt", NextRatingPrompt );

		rootNode.AddChild( "HasLoggedInstall", HasLoggedInstall );
		rootNode.AddChild( "HasLoggedFTUEDone", HasLoggedFTUEDone );
		
		rootNode.AddChild( "HasRecoveredSaves", HasRecoveredSaves );

		rootNode.AddChild( "NextLocalNotifCheck", NextLocalNotifCheck );
		rootNode.AddChild( "NotifLaterCount", NotifLaterCount );
		rootNode.AddChild( "NextQuestAnnounceFlowTime", NextQuestAnnounceFlowTime );
		rootNode.AddChild( "AllowLocalNotif", AllowLocalNotif );

		rootNode.AddChild( "NoAds", NoAds );

		rootNode.AddChild( "PlaysSinceAd", PlaysSinceAd );
		rootNode.AddChild( "WinsSinceAd", WinsSinceAd );
		rootNode.AddChild( "LossesSinceAd", LossesSinceAd );
		rootNode.AddChild( "QuitsSinceAd", QuitsSinceAd );

		rootNode.AddChild( "NextTimeMoreGamesPip", NextTimeMoreGamesPip );
		rootNode.AddChild( "NumStartupsSinceViewedMoreGames", NumStartupsSinceViewedMoreGames );

		rootNode.AddChild( "ShouldShowAd", ShouldShowAd );

		rootNode.AddChild( "LastRatedMajorVersion", LastRatedMajorVersion );
		rootNode.AddChild( "RatingPageSquelchSessionCounter", RatingPageSquelchSessionCounter );
		
		SaveConsoleCommands( rootNode );

		SaveSalsaMapProgress( rootNode );

		if( toBackupFilename == null )
		{
			mSaveFile.Save( rootNode );
			
			// Busy-waits on the calling thread until the save file reports that it has finished.
			while(blockUntilDone && mSaveFile.SaveInProgess){}
		}
		else
		{
			FSaveFile backupSave = new FSaveFile( toBackupFilename, false, false, false, false, false );
			backupSave.Save( rootNode.ConvertDocToString( true ) );
			
			while(backupSave.SaveInProgess){}
		}
		
		// A backup write leaves NeedSave set, so a pending main save still happens.
		if( toBackupFilename == null )
			NeedSave = false;
	}
	
	/// <summary>
	/// First load phase. Reads the save file and, if the text parses, keeps the document and reads
	/// only the version and install identity through PreLoadXml. Returns the file's Version
	/// attribute, or 0 when there is no data, the parse throws, or there is no root. Exceptions are
	/// caught and ignored.
	/// </summary>
	public int PreLoad(bool shouldPreInit = true)
	{
		// CheckForSavegameToRecover passes false so that PreInit does not reset its own Filename
		// to the default.
		if(shouldPreInit)PreInit();
		
		mSaveFile.Load();
		
		string dataString = mSaveFile.DataAsUTF8String;
		
		int loadedVersion = 0;

		if( dataString != null )
		{
			mLoadedXmlDoc = new XmlDocument();
			try{
				mLoadedXmlDoc.LoadXml( dataString );
	
				XmlElement root = mLoadedXmlDoc.DocumentElement;
				
				if( root != null )
					loadedVersion = PreLoadXml( root );
			}
			catch(Exception){
			}
		}
		else
		{
			// Just a brand new blank one if none-- let's get the date recorded
			HandleInstall();
		}
		
		HasPreLoaded = true;
		// HasLoaded stays false until Load runs, which keeps RealSave from writing in between.
		HasLoaded = false;
		
		return loadedVersion;
	}

	/// <summary>
	/// Second load phase; call after PreLoad. Resets to defaults, marks the data loaded, overlays
	/// the held document, pushes volumes to the sound manager and releases the document. It then
	/// either applies the stored resolution to the screen or records the current screen mode, and
	/// reapplies quality settings.
	/// </summary>
	public void Load()
	{
		bool isLoaded = (mLoadedXmlDoc != null);
		
		// Init must run before LoadXml so that values missing from the file keep their defaults.
		Init(false, !isLoaded, true);
		
		HasLoaded = true;
		
		if( mLoadedXmlDoc != null )
		{
			if(mLoadedXmlDoc.DocumentElement != null)
				LoadXml(mLoadedXmlDoc.DocumentElement);
		}
		
		ForceOptions();
		
		mLoadedXmlDoc = null;
		
		// When this config flag is off, the stored resolution is replaced by the current screen
		// mode.
		if(FConfig.ForceResFromSettings)
		{
			Screen.SetResolution( ResolutionWidth, ResolutionHeight, FullScreen, RefreshRate );
		}
		else
		{
			UpdateResolutionFromCurrent();
		}
		
		FApp.UpdateQualitySettings();
	}


	/// <summary>
	/// Reads only the version attribute, the install identity and the logging flags. If either the
	/// install date or the GUID is missing, HandleInstall fills in whichever is unset. A malformed
	/// GUID string makes the Guid constructor throw, and PreLoad's catch absorbs the exception.
	/// </summary>
	public int PreLoadXml( XmlElement root )
	{
		int loadedVersion = root.GetAttrib( "Version", 0);
		
		InstalledDateTime = root.GetChildValue( "InstalledDateTime", DateTime.MinValue );
		
		{
			string guidString = root.GetChildValue( "PlayerGuid", (string)null );
			if( guidString != null )
				PlayerGuid = new Guid( guidString );
			
			if( InstalledDateTime == DateTime.MinValue || PlayerGuid == Guid.Empty ) HandleInstall();
		}

		HasLoggedInstall = root.GetChildValue( "HasLoggedInstall", HasLoggedInstall );
		HasLoggedFTUEDone = root.GetChildValue( "HasLoggedFTUEDone", HasLoggedFTUEDone );
		
		HasRecoveredSaves = root.GetChildValue( "HasRecoveredSaves", HasRecoveredSaves );
		
		return loadedVersion;

	}
	
	/// <summary>
	/// Applies a full saved document over the values Init set. Settings fall back to fixed defaults
	/// when missing; notification, ad, more-games and rating fields fall back to their current
	/// values. Returns the document's version, or CurrentVersion if the attribute is absent.
	/// </summary>
	public int LoadXml( XmlElement root )
	{
		mVersion = root.GetAttrib( "Version", CurrentVersion);
		
		MasterVolume = root.GetChildValue( "MasterVolume", DefaultMasterVolume );
		EffectVolume = root.GetChildValue( "EffectVolume", DefaultEffectVolume );
		MusicVolume = root.GetChildValue( "MusicVolume", DefaultMusicVolume );
		BatterySaver = root.GetChildValue( "BatterySaver", BatterySaver );
		
		InstalledDateTime = root.GetChildValue( "InstalledDateTime", DateTime.MinValue );

		{
			string guidString = root.GetChildValue( "PlayerGuid", (string)null );
			if( guidString != null )
				PlayerGuid = new Guid( guidString );
			
			if( InstalledDateTime == DateTime.MinValue || PlayerGuid == Guid.Empty ) HandleInstall();
		}
		
		EmailAddress = root.GetChildValue( "EmailAddress", EmailAddress );
		BugReportName = root.GetChildValue( "BugReportName", BugReportName );
		
		
		TipIndex = root.GetChildValue( "TipIndex", 0 );
		HighestBuildNumberSeen = root.GetChildValue( "HighestBuildNumberSeen", -1 );

		mShadowQuality = root.GetChildValue( "ShadowQuality", DefaultShadowQuality );

		{
			// A missing element yields "None". An empty or unrecognized name fails FEnum.TryParse
			// and leaves MobileUIParadigm as Init set it.
			string ui = root.GetChildValue( "MobileUIParadigm", "None");
	
			if( !String.IsNullOrEmpty( ui ) )
			{
				MobileUIParadigms tempParadigm = MobileUIParadigms.None;
	
				if( FEnum.TryParse<MobileUIParadigms>( ui, ref tempParadigm ) )
				{
					MobileUIParadigm = tempParadigm;
				}
			}
		}
		
		mResolutionWidth = root.GetChildValue( "ResolutionWidth", DefaultResolutionWidth );
		mResolutionHeight = root.GetChildValue( "ResolutionHeight", DefaultResolutionHeight );
		mRefreshRate = root.GetChildValue( "RefreshRate", DefaultRefreshRate );
		// Unlike the initializers and Init, a missing FullScreen or ConstrainCursor falls back to
		// false here.
		mFullScreen = root.GetChildValue( "FullScreen", false );
		mConstrainCursor = root.GetChildValue( "ConstrainCursor", false );
		mEnableAA = root.GetChildValue( "EnableAA", true );
		mEnableHDTextures = root.GetChildValue( "EnableHDTextures", true );
		mEnableGibs = root.GetChildValue( "EnableGibs", true );
		
		EnableVO = root.GetChildValue("EnableVO", FPlayerData.DefaultEnableVO );
		
		NextRatingPrompt = root.GetChildValue( "NextRatingPrompt", FPlayerData.DefaultNextRatingPrompt );

		NextLocalNotifCheck = root.GetChildValue( "NextLocalNotifCheck", NextLocalNotifCheck );
		NotifLaterCount = root.GetChildValue( "NotifLaterCount", NotifLaterCount );
		NextQuestAnnounceFlowTime = root.GetChildValue( "NextQuestAnnounceFlowTime", NextQuestAnnounceFlowTime );
		AllowLocalNotif = root.GetChildValue( "AllowLocalNotif", AllowLocalNotif );

		LoadIAPs( root );

		PlaysSinceAd = root.GetChildValue( "PlaysSinceAd", PlaysSinceAd );
		WinsSinceAd = root.GetChildValue( "WinsSinceAd", WinsSinceAd );
		LossesSinceAd = root.GetChildValue( "LossesSinceAd", LossesSinceAd );
		QuitsSinceAd = root.GetChildValue( "QuitsSinceAd", QuitsSinceAd );

		NextTimeMoreGamesPip = root.GetChildValue( "NextTimeMoreGamesPip", NextTimeMoreGamesPip );
		NumStartupsSinceViewedMoreGames = root.GetChildValue( "NumStartupsSinceViewedMoreGames", NumStartupsSinceViewedMoreGames );

		ShouldShowAd = root.GetChildValue( "ShouldShowAd", ShouldShowAd );
		
		LastRatedMajorVersion = root.GetChildValue( "LastRatedMajorVersion", LastRatedMajorVersion );
		RatingPageSquelchSessionCounter = root.GetChildValue( "RatingPageSquelchSessionCounter", RatingPageSquelchSessionCounter );

		// Appends to mConsoleCommands; Init has already cleared it during Load, so the list holds
		// just what the file had.
		LoadConsoleCommands( root );

		// This also unlocks the map after each won map, and every unlock calls Save, so loading a
		// file with any wins leaves NeedSave set.
		LoadSalsaMapProgress( root );
		
		EnableVO = true;

		return mVersion;
	}
	
	/// <summary>
	/// Kept separate so that CheckForSavegameToRecover can read the purchase flag without running a
	/// full LoadXml.
	/// </summary>
	protected void LoadIAPs( XmlElement root )
	{
		NoAds = root.GetChildValue("NoAds", NoAds );
	}

	/// <summary>
	/// Zeroes the counters that the map play, win, lose and quit methods increment.
	/// </summary>
	public void ResetAdCounters()
	{
		PlaysSinceAd = 0;
		WinsSinceAd = 0;
		LossesSinceAd = 0;
		QuitsSinceAd = 0;

		ShouldShowAd = false;

		Save();
	}

	/// <summary>
	/// Pushes the next pip a week ahead in UTC and restarts the startup count, which are the two
	/// conditions ShouldShowMoreGamesPip checks.
	/// </summary>
	public void ResetMoreGamesCounters()
	{
		NextTimeMoreGamesPip = DateTime.UtcNow.AddDays(7);
		NumStartupsSinceViewedMoreGames = 0;

		Save();
	}

	/// <summary>
	/// Returns true only when no ad is pending, this major version has not been rated, the squelch
	/// counter is zero, the Hook campaign's GetNthMap(6) map has at least one win, and the current
	/// HookWorld is in GameOverWin. It returns false at the first condition that fails.
	/// </summary>
	public bool CanShowRatingPage()
	{
		if(ShouldShowAd)
			return false;
		
		if(LastRatedMajorVersion >= FVersionInfo.MajorVersionNumber)
			return false;
		
		//A session lasts until the app is set to the background or quit.
		//This protects against spamming the rating page
		if(RatingPageSquelchSessionCounter > 0)
			return false;
		
		FSalsaCampaign campaign = FSalsaCampaignManager.GetCampaignOfType(FSalsaGameType.Hook);
		if(campaign == null)
			return false;
		
		FSalsaMap map = campaign.GetNthMap(6);
		if(map == null)
			return false;
		
		int num = GetSalsaMapWinCount( map.Name );
		if(num <= 0)
			return false;

		FHookWorld curWorld = FApp.HookWorld;
		if(curWorld == null)
			return false;

		if(curWorld.State != FHookWorld.eWorldState.GameOverWin)
			return false;

		return true;
	}

	/// <summary>
	/// Either trigger is enough: 10 or more startups, or the scheduled UTC time having passed. With
	/// NextTimeMoreGamesPip at MinValue after Init, this returns true until ResetMoreGamesCounters
	/// runs.
	/// </summary>
	public bool ShouldShowMoreGamesPip()
	{
		if(NumStartupsSinceViewedMoreGames >= 10)
			return true;
		
		if(DateTime.UtcNow >= NextTimeMoreGamesPip)
			return true;

		return false;
	}

	//safe to run on worker thread
	public void SaveGenericKey( string name, string value )
	{
		// Stored in PlayerPrefs, separately from the XML save file; ClearOptions deletes all such
		// keys.
		PreviewLabs.PlayerPrefs.SetString( name, value );
	}
	
	//safe to run on worker thread
	public string LoadGenericKey( string name, string defaultValue )
	{
		return PreviewLabs.PlayerPrefs.GetString( name, defaultValue );
	}
	
	/// <summary>
	/// Pushes the three stored volumes to the sound manager, and does nothing when none exists.
	/// </summary>
	public void ForceOptions()
	{
		if(FApp.SoundManager != null)
		{
			FApp.SoundManager.MasterVolume = MasterVolume;
			FApp.SoundManager.EffectVolume = EffectVolume;
			FApp.SoundManager.MusicVolume = MusicVolume;
		}
	}
	
	/// <summary>
	/// Wipes all PlayerPrefs keys and resets settings to their defaults while keeping the install
	/// date and GUID. They are copied out before Init(true, ...) empties them through PreInit, then
	/// restored. PreInit also points Filename back at the default file. Map progress and NoAds are
	/// untouched because resetGameplayData is false.
	/// </summary>
	public void ClearOptions(bool save)
	{
		PreviewLabs.PlayerPrefs.DeleteAll();
		
		DateTime installed = InstalledDateTime;
		Guid playerGuid = PlayerGuid;

		this.Init( true, false, false );

		// Get platform specific options
		FApp.UpdateDefaultQuality( false );

		ForceOptions();
		
		// Clear options without resetting install date/time or player GUID
		InstalledDateTime = installed;
		PlayerGuid = playerGuid;

		if(save)
			this.Save();
	}

	/// <summary>
	/// Clears map progress and re-unlocks first maps; those unlocks call Save even when save is
	/// false.
	/// </summary>
	public void ClearProgress(bool save)
	{
		InitGameplayData();

		if(save)
			this.Save();
	}

	/// <summary>
	/// Passes false to both steps and calls Save once at the end; neither step resets NoAds.
	/// </summary>
	public void ClearAllExceptPurchases()
	{
		ClearOptions(false);
		ClearProgress(false);

		this.Save();
	}

	/// <summary>
	/// Builds a JSON array of the keys whose value is true. For example, a:true, b:false, c:true
	/// gives ["a","c"], and no true entries gives [].
	/// </summary>
	protected string BuildJSONUnlockSnippet( Dictionary<string,bool> unlockDict )
	{
		StringBuilder sb = new StringBuilder();
		sb.Append("[");

		bool appendedString = false;

		foreach(var unlock in unlockDict)
		{
			if( !unlock.Value )
				continue;

			sb.Append("\"");
			sb.Append(unlock.Key);
			sb.Append("\",");
			appendedString = true;
		}

		// Remove the last comma
		if(appendedString)
		{
			// Drops the trailing comma left after the last appended key.
			sb.Length--;
		}

		sb.Append("]");

		return sb.ToString();
	}
	
	/// <summary>
	/// Fills in only whichever of the GUID and install date is unset, so an existing identity is
	/// kept, then starts WaitToReportInstall as a coroutine.
	/// </summary>
	protected void HandleInstall()
	{
		if(PlayerGuid == Guid.Empty)
		{
			PlayerGuid = FCoreUtil.GenerateRandomGuid();
		}
		
		if(InstalledDateTime == DateTime.MinValue)
		{
			InstalledDateTime = DateTime.UtcNow;
		}

		PelmeVioUtil.StartCoroutine( WaitToReportInstall() );
	}
	
	/// <summary>
	/// Waits up to 10 frames for FVersionInfo.CoreBuildNumber to become non-negative, then waits
	/// with no frame limit until FApp.InitComplete is true.
	/// </summary>
	public IEnumerator WaitToReportInstall()
	{
		int failsafeCount = 10;
		while(FVersionInfo.CoreBuildNumber < 0 && failsafeCount > 0)
		{
			yield return null;
			failsafeCount--;
		}

		while(!FApp.InitComplete)
		{
			yield return null;
		}
	}
	
	/// <summary>
	/// Returns a random number from 0 to 1 for this player
	/// This number is only based on the PlayerGuid, therefore it will be consistent throughout the game
	/// The number is equally distributed among the population
	/// </summary>
	public float GetRandomSubsetScore( byte[] randomizer = null )
	{
		// Without a randomizer, the first four GUID bytes decide the score. With one, the GUID
		// bytes followed by the randomizer are SHA-1 hashed and the first four hash bytes are
		// used, so different randomizers sort the same player into different buckets.
		byte[] guidBytes = PlayerGuid.ToByteArray();
		
		if(randomizer != null)
		{
			guidBytes = FCoreUtil.SHA1Hash( FCoreUtil.Concat<byte>(guidBytes,randomizer) );
		}
		
		
		uint val = BitConverter.ToUInt32(guidBytes,0);
		// Dividing the unsigned value by UInt32.MaxValue gives a result from 0 to 1 inclusive; for
		// example, 0x80000000 gives about 0.5.
		float result = (float)val / UInt32.MaxValue;
		
		return result;
	}
	
	/// <summary>
	/// percent runs from 0 to 100: with percent 25, a player is in the subset when the score is
	/// below 0.25. The strict comparison means 0 selects nobody.
	/// </summary>
	public bool IsInRandomSubset( float percent, byte[] randomizer = null )
	{
		if(GetRandomSubsetScore(randomizer) < (.01f * percent))
		{
			return true;
		}
		else
		{
			return false;
		}
	}
	
	/// <summary>
	/// Ignores a command identical to the most recent one, so repeating a command does not fill the
	/// history. After adding, it removes the oldest entry once the count exceeds
	/// cConsoleCommandLimit.
	/// </summary>
	public void AddConsoleCommand( string command )
	{
		if(mConsoleCommands.Count > 0 && mConsoleCommands[mConsoleCommands.Count - 1] == command)
			return;
		
		mConsoleCommands.Add(command);
		
		if(mConsoleCommands.Count > cConsoleCommandLimit)
			mConsoleCommands.RemoveAt(0);
	}
	
	/// <summary>
	/// Writes each command as a Command element with a Name attribute, oldest first.
	/// </summary>
	protected void SaveConsoleCommands( XmlElement root )
	{
		XmlElement commandsRoot = root.AddChild("ConsoleCommands");
		
		for(int i = 0; i < mConsoleCommands.Count; i++)
		{
			commandsRoot.AddChild("Command").AddAttribute("Name",mConsoleCommands[i]);
		}
	}
	
	/// <summary>
	/// Skips non-element nodes and elements without a Name attribute. Appends to the existing list
	/// and does not apply cConsoleCommandLimit.
	/// </summary>
	protected void LoadConsoleCommands( XmlElement root )
	{
		XmlElement commandsNode = root.GetChild("ConsoleCommands");
		if( commandsNode == null )
			return;
		
		foreach( XmlNode node in commandsNode.ChildNodes )
		{
			if( node.NodeType != XmlNodeType.Element )
				continue;
			
			XmlElement el = node as XmlElement;
			if( el == null )
			{
				continue;
			}
			
			string name = el.GetAttrib( "Name" );
			if( name == null )
			{
				continue;
			}
			
			mConsoleCommands.Add(name);
		}
	}
	#endregion
	#region Map Progress API
	/// <summary>
	/// Keyed by map name, which matches each record's MapName; a loaded record with a repeated name
	/// replaces the earlier one.
	/// </summary>
	protected Dictionary<string,FSalsaMapProgress> mSalsaMapProgress =
		new Dictionary<string, FSalsaMapProgress>();
	
	
	protected void SaveSalsaMapProgress( XmlElement root )
	{
		XmlElement salsaMapRoot = root.AddChild("SalsaMapProgress");
		
		foreach(FSalsaMapProgress progress in mSalsaMapProgress.Values)
		{
			progress.SaveXml(salsaMapRoot);
		}
	}

	/// <summary>
	/// Reads Map elements into the dictionary, then walks every campaign and unlocks the map that
	/// follows each map with at least one win. Returns false only if a record's LoadXml fails, and
	/// FSalsaMapProgress.LoadXml always returns true. A missing SalsaMapProgress element returns
	/// true with nothing loaded.
	/// </summary>
	protected bool LoadSalsaMapProgress( XmlElement root )
	{
		XmlElement progressRoot = root.GetChild("SalsaMapProgress");
		if( progressRoot == null )
			return true; // Soft Corruption.


		foreach(XmlElement node in progressRoot.Elements("Map"))
		{
			FSalsaMapProgress progress = new FSalsaMapProgress();
			if( !progress.LoadXml(node) )
			{
				return false; // Hard Corruption
			}
			
			mSalsaMapProgress[progress.MapName] = progress;
		}

		// Because unlocks are re-derived from wins, a file without unlock flags still unlocks
		// every map that follows one already won.
		var campaignList = FSalsaCampaignManager.GetCampaignNames();
		foreach(string campaignName in campaignList)
		{
			var campaign = FSalsaCampaignManager.GetCampaignWithName(campaignName);
			if(campaign == null)
				continue;

			var mapList = campaign.GetMapNames();
			foreach(string mapName in mapList)
			{
				int winCount = GetSalsaMapWinCount(mapName);
				
				if(winCount <= 0)
					continue;

				var nextMap = FSalsaCampaignManager.GetNextMap(mapName);
				
				if(nextMap == null)
					continue;

				SetSalsaMapUnlocked(nextMap.Name);
			}
		}

		return true;
	}

	/// <summary>
	/// Scans the maps in campaign order and keeps the last unlocked one, so gaps are passed over.
	/// Returns null when no campaign of that type exists or none of its maps is unlocked.
	/// </summary>
	public string GetHighestUnlockedSalsaMapName(FSalsaGameType gameType)
	{
		var campaign = FSalsaCampaignManager.GetCampaignOfType(gameType);
		
		if(campaign == null)
			return null;
		
		string highestMapName = null;
		
		var mapList = campaign.GetMapNames();
		for(int i = 0, nMaps = mapList.Count; i < nMaps; ++i)
		{
			bool unlocked = GetSalsaMapUnlocked(mapList[i]);
			
			if(unlocked == true)
			{
				highestMapName = mapList[i];
			}
		}
		
		return highestMapName;
	}
	
	
	/// <summary>
	/// Returns false for null or empty names and for maps without a record, and does not create
	/// one.
	/// </summary>
	public bool GetSalsaMapUnlocked( string mapName )
	{
		if(string.IsNullOrEmpty(mapName))
			return false;
		
		FSalsaMapProgress progress = null;
		if( !mSalsaMapProgress.TryGetValue(mapName, out progress ) )
			return false;

		if(progress == null) return false;
		
		return progress.Unlocked;
	}
	
	/// <summary>
	/// Unlike the getters, this adds an empty record (locked, BestScore -1) for an unseen name, so
	/// the increment and unlock methods have a record to change; only null or empty names yield
	/// null.
	/// </summary>
	protected FSalsaMapProgress GetOrCreateSalsaMapProgress( string mapName )
	{
		if(string.IsNullOrEmpty(mapName))
			return null;
		
		FSalsaMapProgress progress = mSalsaMapProgress.Get(mapName);
		
		if(progress == null) {
			progress = new FSalsaMapProgress();
			progress.MapName = mapName;
			mSalsaMapProgress.Add( mapName, progress );
		}

		return progress;
	}

	/// <summary>
	/// Requires both a map definition known to the campaign manager and a progress record; the star
	/// count comes from the map's own scoring of BestScore.
	/// </summary>
	public int GetSalsaMapStars( string mapName )
	{
		if(string.IsNullOrEmpty(mapName))
			return 0;
		
		FSalsaMap map = FSalsaCampaignManager.GetMapWithName( mapName );
		if(map == null)
			return 0;
		
		FSalsaMapProgress progress = mSalsaMapProgress.Get(mapName);
		
		if( progress == null )
		{
			return 0;
		}
		
		return map.GetStarsForScore( progress.BestScore );
	}

	public int GetSalsaMapCollectiblesCollected( string mapName )
	{
		if(string.IsNullOrEmpty(mapName))
			return 0;
		
		FSalsaMap map = FSalsaCampaignManager.GetMapWithName( mapName );
		if(map == null)
			return 0;
		
		FSalsaMapProgress progress = mSalsaMapProgress.Get(mapName);
		
		if( progress == null )
		{
			return 0;
		}
		
		return progress.TotalCollectiblesCollected;
	}

	/// <summary>
	/// Creates the record if needed; every call marks the data dirty through Save.
	/// </summary>
	public void SetSalsaMapUnlocked( string mapName )
	{
		FSalsaMapProgress progress = GetOrCreateSalsaMapProgress( mapName );
		if(progress == null)
			return;
		
		progress.Unlocked = true;

		Save();
	}

	public void UnlockStartingMapsForAllCampaigns()
	{
		var campaignList = FSalsaCampaignManager.GetCampaignFirstMapNames();
		for(int i = 0; i < campaignList.Count; i++)
		{
			SetSalsaMapUnlocked(campaignList[i]);
		}
	}
	
	public void UnlockAllMaps()
	{
		//Don't actually need to save out the attributes... unlocking the maps should be sufficient
		var campaignList = FSalsaCampaignManager.GetCampaignNames();
		foreach(var cName in campaignList) {
			var campaign = FSalsaCampaignManager.GetCampaignWithName(cName);
			if(campaign == null) continue;
			
			var mapList = campaign.GetMapNames();
			foreach(var mName in mapList) {
				SetSalsaMapUnlocked(mName);
			}
		}

		Save();
	}

	/// <summary>
	/// Returns the live record rather than a copy, or null; it does not create one.
	/// </summary>
	public FSalsaMapProgress GetSalsaMapProgress( string mapName )
	{
		if(string.IsNullOrEmpty(mapName))
			return null;
		
		FSalsaMapProgress progress = null;
		mSalsaMapProgress.TryGetValue(mapName, out progress );

		return progress;
	}

	public int GetSalsaMapPlayCount( string mapName )
	{
		if(string.IsNullOrEmpty(mapName))
			return 0;
		
		FSalsaMapProgress progress = null;
		if( !mSalsaMapProgress.TryGetValue(mapName, out progress ) )
			return 0;

		if(progress == null) return 0;
		
		return progress.PlayCount;
	}

	/// <summary>
	/// Counts toward PlaysSinceAd as well as the map's own PlayCount.
	/// </summary>
	public void IncrementSalsaMapPlayCount( string mapName )
	{
		FSalsaMapProgress progress = GetOrCreateSalsaMapProgress( mapName );
		if(progress == null)
			return;

		PlaysSinceAd++;

		progress.PlayCount++;

		Save();
	}
	
	public int GetSalsaMapWinCount( string mapName )
	{
		if(string.IsNullOrEmpty(mapName))
			return 0;
		
		FSalsaMapProgress progress = null;
		if( !mSalsaMapProgress.TryGetValue(mapName, out progress ) )
			return 0;

		if(progress == null) return 0;
		
		return progress.WinCount;
	}


	public float GetSalsaMapTime( string mapName )
	{
		if(string.IsNullOrEmpty(mapName))
			return 0f;
		
		FSalsaMapProgress progress = null;
		if( !mSalsaMapProgress.TryGetValue(mapName, out progress ) )
			return 0f;
		
		if(progress == null) return 0f;
		
		return progress.Time;
	}
	
	public int GetSalsaMapHooksUsed( string mapName )
	{
		if(string.IsNullOrEmpty(mapName))
			return 0;
		
		FSalsaMapProgress progress = null;
		if( !mSalsaMapProgress.TryGetValue(mapName, out progress ) )
			return 0;

		if(progress == null) return 0;
		
		return progress.HooksUsed;
	}
	
	public int GetSalsaMapTotalHooks( string mapName )
	{
		if(string.IsNullOrEmpty(mapName))
			return 0;
		
		FSalsaMapProgress progress = null;
		if( !mSalsaMapProgress.TryGetValue(mapName, out progress ) )
			return 0;

		if(progress == null) return 0;
		
		return progress.TotalHooks;
	}
	
	/// <summary>
	/// Every call counts a win, and collectibles keep the highest total seen. Score, time and hooks
	/// are replaced together only on a strictly higher score. Example: a best of 300 at 40s
	/// followed by a new 300 at 30s keeps 40s, because 300 is not greater than 300.
	/// </summary>
	public void IncrementSalsaMapWinCount( string mapName, int score, float time, int hooksUsed, int totalHooks, int totalCollectibles )
	{
		FSalsaMapProgress progress = GetOrCreateSalsaMapProgress( mapName );
		if(progress == null)
			return;
		
		progress.WinCount++;
		WinsSinceAd++;
		
		if(totalCollectibles > progress.TotalCollectiblesCollected)
		{
			progress.TotalCollectiblesCollected = totalCollectibles;
		}
		
		if( score > progress.BestScore )
		{
			progress.BestScore = score;
			progress.Time = time;
			progress.HooksUsed = hooksUsed;
			progress.TotalHooks = totalHooks;
		}
		
		Save();
	}

	public int GetSalsaMapLoseCount( string mapName )
	{
		if(string.IsNullOrEmpty(mapName))
			return 0;
		
		FSalsaMapProgress progress = null;
		if( !mSalsaMapProgress.TryGetValue(mapName, out progress ) )
			return 0;

		if(progress == null) return 0;
		
		return progress.LoseCount;
	}

	public void IncrementSalsaMapLoseCount( string mapName )
	{
		FSalsaMapProgress progress = GetOrCreateSalsaMapProgress( mapName );
		if(progress == null)
			return;
		
		LossesSinceAd++;

		progress.LoseCount++;

		Save();
	}


	public int GetSalsaMapQuitCount( string mapName )
	{
		if(string.IsNullOrEmpty(mapName))
			return 0;
		
		FSalsaMapProgress progress = null;
		if( !mSalsaMapProgress.TryGetValue(mapName, out progress ) )
			return 0;

		if(progress == null) return 0;
		
		return progress.QuitCount;
	}

	public void IncrementSalsaMapQuitCount( string mapName )
	{
		FSalsaMapProgress progress = GetOrCreateSalsaMapProgress( mapName );
		if(progress == null)
			return;
		
		QuitsSinceAd++;

		progress.QuitCount++;

		Save();
	}
	
	/// <summary>
	/// -1 means no score is recorded, matching a new record's initial BestScore.
	/// </summary>
	public int GetSalsaMapBestScore( string mapName )
	{
		if(string.IsNullOrEmpty(mapName))
			return -1;
		
		FSalsaMapProgress progress = null;
		if( !mSalsaMapProgress.TryGetValue(mapName, out progress ) )
			return -1;
		
		if(progress == null) return -1;
		
		return progress.BestScore;
	}
	
	/// <summary>
	/// Counts records with a positive best score, a map the campaign manager still knows, and at
	/// least one win.
	/// </summary>
	public int GetSalsaMapLevelsCompleted()
	{
		int levels = 0;
		
		foreach(FSalsaMapProgress progress in mSalsaMapProgress.Values)
		{
			if(progress.BestScore > 0)
			{
				FSalsaMap map = FSalsaCampaignManager.GetMapWithName(progress.MapName);
				if(map != null)
				{
					if(progress.WinCount > 0)
						levels++;
				}
			}
		}
		
		return levels;
	}

	public int GetSalsaMapTotalScores()
	{
		int total = 0;
		
		foreach(FSalsaMapProgress progress in mSalsaMapProgress.Values)
		{
			if(progress.BestScore > 0)
			{
				FSalsaMap map = FSalsaCampaignManager.GetMapWithName(progress.MapName);
				if(map != null)
				{
					total += progress.BestScore;
				}
			}
		}
		
		return total;
	}
	
	/// <summary>
	/// Computes both totals in one pass; like GetSalsaMapTotalScores, it counts only positive
	/// scores on known maps.
	/// </summary>
	public void GetSalsaMapTotalScoresAndStars( out int totalScore, out int totalStars )
	{
		totalScore = 0;
		totalStars = 0;
		
		foreach(FSalsaMapProgress progress in mSalsaMapProgress.Values)
		{
			int score = progress.BestScore;
			if(score > 0)
			{
				FSalsaMap map = FSalsaCampaignManager.GetMapWithName(progress.MapName);
				if(map != null)
				{
					totalScore += score;
					totalStars += map.GetStarsForScore(score);
				}
			}
		}
	}

	/// <summary>
	/// Folds another instance's map progress into this one. Unseen maps take the other instance's
	/// record object itself, shared and not copied; existing maps merge through
	/// FSalsaMapProgress.Merge. NoAds is OR-ed in, nothing else is taken, and Save is not called.
	/// </summary>
	public void MergeProgress( FPlayerData otherPlayerData )
	{
        Dictionary<string, FPlayerData.FSalsaMapProgress> dict = otherPlayerData.mSalsaMapProgress;
        Dictionary<string, FPlayerData.FSalsaMapProgress>.ValueCollection values = dict.Values;

        foreach ( FPlayerData.FSalsaMapProgress progress in values )
		{
			FSalsaMapProgress existingMap = mSalsaMapProgress.Get(progress.MapName);
			if(existingMap == null)
			{
				// No existing record - just take it.
				mSalsaMapProgress[progress.MapName] = progress;
			}
			else
			{
				// Existing record - merge it.
				existingMap.Merge(progress);
			}
		}
		
		if(otherPlayerData.NoAds) {
			NoAds = true;
		}
	}
	
	#endregion
	
	
	/// <summary>
	/// Stores the choice; apply=true calls FApp.UpdateVideoMode so it takes effect now.
	/// </summary>
	public void SetFullScreen( bool fs, bool apply  )
	{
		mFullScreen = fs;
	
		if(apply)
			FApp.UpdateVideoMode();
	}

	public void SetConstrainCursor( bool v, bool apply  )
	{
		mConstrainCursor = v;

		if(apply)
			FApp.UpdateVideoMode();
	}
	
	/// <summary>
	/// Stores all four values. Without apply, they take effect only on a later UpdateVideoMode, or
	/// on the next Load when FConfig.ForceResFromSettings is set.
	/// </summary>
	public void SetResolution( int width, int height, int refreshRate, bool fullScreen, bool apply = false )
	{
		mResolutionWidth = width;
		mResolutionHeight = height;
		mRefreshRate = refreshRate;
		mFullScreen = fullScreen;
		
		if(apply)
			FApp.UpdateVideoMode();
	}
	
	/// <summary>
	/// Overwrites the stored mode with what the screen currently reports; Load does this when
	/// settings are not forced.
	/// </summary>
	public void UpdateResolutionFromCurrent()
	{
		mResolutionWidth = Screen.width;
		mResolutionHeight = Screen.height;
		mRefreshRate = Screen.currentResolution.refreshRate;
		mFullScreen = Screen.fullScreen;
	}
	
	// This exists due to a bug on PC/Mac/Linux where a Screen.SetResolution with all the same parameters as the
	//   current resolution will cause a mode switch
	public bool DoesDesiredVideoModeDiffer()
	{
		// A single difference is enough to return true; false comes only when fullscreen, width,
		// height and refresh rate all match.
		if(Screen.fullScreen != FullScreen) return true;
		if(Screen.width != ResolutionWidth) return true;
		if(Screen.height != ResolutionHeight) return true;
		if(Screen.currentResolution.refreshRate != RefreshRate) return true;
		
		return false;
	}
	
	public void SetEnableAA( bool aa, bool apply )
	{
		mEnableAA = aa;
		
		if(apply)
			FApp.UpdateQualitySettings();
	}
	
	public void SetEnableHDTextures( bool hdTextures, bool apply  )
	{
		mEnableHDTextures = hdTextures;
		
		if(apply)
			FApp.UpdateQualitySettings();
	}
	
	/// <summary>
	/// Writes the field directly, so without apply the quality update does not happen.
	/// </summary>
	public void SetShadowQuality( int quality, bool apply  )
	{
		mShadowQuality = quality;
		
		if(apply)
			FApp.UpdateQualitySettings();
	}
	
	public string GetUniqueIdentifier()
	{
		Guid id = GetPlayerGuid();
		string str = id.ToString();
		
		return str;
	}
	
	/// <summary>
	/// Creates and saves a GUID on first use if none exists, so callers do not get the empty GUID.
	/// </summary>
	public Guid GetPlayerGuid()
	{
		if(PlayerGuid == Guid.Empty)
		{
			PlayerGuid = FCoreUtil.GenerateRandomGuid();
			Save();
		}
		
		return PlayerGuid;
	}

	/// <summary>
	/// Reads PlayerData.xml into a separate instance and returns it only if the file parsed to a
	/// root element and its map progress loaded; otherwise returns null. Only map progress and
	/// NoAds are read, which is what MergeProgress takes.
	/// </summary>
	public static FPlayerData CheckForSavegameToRecover()
	{
		FPlayerData newPlayerData = new FPlayerData();
		
		newPlayerData.InstalledDateTime = DateTime.MinValue;
		newPlayerData.PlayerGuid = System.Guid.Empty;
		newPlayerData.Filename = "PlayerData.xml";
		
		int version = newPlayerData.PreLoad(false);
		
		// PreLoad returns 0 for a missing file, so the document checks decide whether anything was
		// found.
		if(version < 0 || newPlayerData.mLoadedXmlDoc == null || newPlayerData.mLoadedXmlDoc.DocumentElement == null)
			return null;

		bool result = newPlayerData.LoadSalsaMapProgress(newPlayerData.mLoadedXmlDoc.DocumentElement);

		if(!result)
		{
			return null;
		}

		newPlayerData.LoadIAPs(newPlayerData.mLoadedXmlDoc.DocumentElement);

		return newPlayerData;
	}
}
