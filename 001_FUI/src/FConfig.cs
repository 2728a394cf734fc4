/*
 * Holds process-wide settings as static members, read and written from across the game. Most are
 * plain fields with starting values. A few properties have setters with side effects: turning
 * Music off fades the current track, ConsoleAlpha and ConsoleHeight pass the new value to the HUD
 * when one exists, and AllConsoleOutput makes FConsole re-attach or detach its log forwarding.
 * Static fields hold their initial values before any member is used, so backing fields declared
 * further down are ready when the properties are first read.
 */
using UnityEngine;

public class FConfig : FConfigCore
{
	public static bool HackRelayoutStackedPages = false;

	public static string MetaServerString = string.Empty;
	public static string MetaServerName = "embedded";
	public static string MetaServerLogs = string.Empty;

	public static string PasswordResetURL = "https://www.gamestudio.example";

	public static bool UseSteam = false;
	
	protected static bool mAllConsoleOutput = false;

	public static bool BugButtonOpensForum = true;
	public static bool EnableLeaderboards = false;

	public static bool PNGScreenshots = false;
	public static bool FinalCrashDialog = false;
	public static bool DropZonePrototype = false;

	public static bool Music
	{
		get { return mMusic; }
		set
		{
			// Only switching off triggers the one-second fade, and only if a sound manager exists;
			// switching on just stores the flag.
			if (FApp.SoundManager != null && !value)
			{
				FApp.SoundManager.FadeOutMusic(1.0f);
			}

			mMusic = value;
		}
	}

	public static bool DisableMusicIntensityLevels
	{
		get;
		set;
	}

	public static Fix64 AutoObjectDiffInterval
	{
		get;
		set;
	}

	public static bool LogFileOn
	{
		get;
		set;
	}

	/// <summary>
	/// Backing field for Music; it starts true, so music is on until the setter turns it off.
	/// </summary>
	private static bool mMusic = true;

	public static bool LoadGamePaused = false;
	public static bool BowtiesAreCool = false;
	public static bool EnsureDefeat = false;

	public static bool KillCam = false;

	public static string FacilitatorIP;
    public static string MasterServerIP;

    public static string LeaderboardsUri = "http://www.example.com/leaderboards?currentUser={0}";

	public static bool TestNewUnitSelection = false;

	public static string DefaultServerSteamID = string.Empty;

	public static string GameServerAddress;
	public static string GameServerClientGuid;

	public static int FacilitatorPort = -1;
    public static int MasterServerPort = -1;
	public static bool AlwaysUseNAT = true;

	public static string BugReportEmail = "playtest@gamestudio.example";

	// Get scores only performed every 30 seconds
	protected static int mGetScoresCacheSeconds = 30;
	public static int GetScoresCacheSeconds
	{
		get { return mGetScoresCacheSeconds; }
		set { mGetScoresCacheSeconds = value; }
	}

	public static string BugReportBCC = "bugreports@gamestudio.example";

	/// <summary>
	/// Public and also wrapped by Antialias, so the field and the property are one value; the same
	/// holds for mBitDepth and BitDepth.
	/// </summary>
	public static int mAntialias = -1;
	public static int Antialias
	{
		get { return mAntialias; }
		set { mAntialias = value; }
	}

	public static int mBitDepth = -1;
	public static int BitDepth
	{
		get { return mBitDepth; }
		set
		{
			mBitDepth = value;
		}
	}

	public static string SupportEmail = "support@gamestudio.example";
	public static string HackyMetaAddress = "http://metaserver.example:8080/";
	public static int GameServerPort = 4895;

	/// <summary>
	/// Has no initializer, so it holds the enum's zero value until set.
	/// </summary>
	public static FSavegameCompressionMode SavegameCompressionMode;

	public static bool ManaGlobe = false;

	public static bool Pregame3DTest = true;

	public static float MatchmakingWaitTime = 300.0f;
	public static float JoinServerWaitTime = 20.0f;
	public static int CommandQueueLimit = -1;
	public static bool AttacksClearsAP = true;

	public static bool ForceResFromSettings = false;

	public static bool CrystalWIP = true;

	public static bool TestDeoverlap = true;

	public static bool MoveUnitContextDialog = true;
	public static bool MoveUnitContextCamera = true;
	public static bool MoveConversationCamera = true;

	public static bool ColorBlindFPSGraph
	{
		get;
		set;
	}

	public static string ForceLocale
	{
		get;
		set;
	}

	public static string ForceLanguage
	{
		get;
		set;
	}

	public static bool AllowHook = true;
	public static bool OpenVentImmediately = true;

	public static bool AutoTurnEnd = false;

	public static bool AllowGameRestart = false;
	public static bool ShowRestart
	{
		get;
		set;
	}
	public static string TestS3Logs;

	public static bool TestRangeIcons = false;
	public static bool TestRangeFence = false;

	public static bool NanoMode = false;

	public static bool EnableAnalytics = false;
	public static bool EnableAnalyticsEditor = false;
	public static bool EnableAnalyticsUnity = true;
	public static bool EnableAnalyticsFlurry = true;
	public static string AnalyticsServerMode = "Sandbox";

	public static bool MouseWheelZoomsCamera
	{
		get;
		set;
	}

	public static string FlurryApiKeyAndroid = "YOUR_FLURRY_API_KEY_ANDROID";
	public static string FlurryApiKeyIOS = "YOUR_FLURRY_API_KEY_IOS";

	public static int WebSocketPingIntervalSeconds = 20;

	public static bool UseOutline = false;

	public static bool AllowDrop = false;
	public static bool SkipIntro = false;

	public static bool UseFakeEmailForNewUsers = false;

	public static float ConsoleAlpha
	{
		get { return mConsoleAlpha; }
		set
		{
			mConsoleAlpha = value;
			// Without a HUD the value is only stored; nothing in this setter applies it to a HUD
			// created later.
			if(FApp.HUD != null)
			{
				FApp.HUD.SetConsoleAlpha(value);
			}
		}
	}

	public static float ConsoleHeight
	{
		get { return mConsoleHeight; }
		set
		{
			mConsoleHeight = value;
			if(FApp.HUD != null)
			{
				FApp.HUD.SetConsoleHeight(value);
			}
		}
	}

	public static bool AllConsoleOutput
	{
		get { return mAllConsoleOutput; }
		set
		{
			// The flag is stored before FConsole is told, because AllConsoleOutputChanged reads it
			// back through this getter to decide whether to subscribe.
			mAllConsoleOutput = value;
			FConsole.AllConsoleOutputChanged();
		}
	}
	
	/// <summary>
	/// Backing store for ConsoleAlpha (starts at 1) and ConsoleHeight (starts at 0.4).
	/// </summary>
	protected static float mConsoleAlpha = 1.0f;
	protected static float mConsoleHeight = 0.4f;
}
