/*
 * One persistent Unity object relays engine callbacks (pause, focus, quit, destroy) and outside
 * requests such as custom URLs and bug reports into the app's static systems. Init creates that
 * object and stores it in Instance. The static entry points that start coroutines (ReportBug,
 * TakeScreenshot, DisableUI) rely on Init having run during play. URLs that arrive before
 * AppInitComplete are queued and replayed in arrival order once it is called. A bug report takes a
 * screenshot and gathers comments. It then builds a subject and body, zips the screenshot with the
 * default report files, and either sends mail or opens a web page, depending on configuration.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text.RegularExpressions;
using UnityEngine;
using Object = UnityEngine.Object;
using Tapdaq;


public class FPluginRelay : MonoBehaviour
{
	/// <summary>
	/// Assigned only by Init while playing; the static helpers below dereference it without a null
	/// check.
	/// </summary>
	public static FPluginRelay Instance = null;
	
	/// <summary>
	/// Stays false until AppInitComplete, so HandleCustomURL queues every URL it receives before
	/// that point.
	/// </summary>
	protected bool mReadyForURLs = false;
	protected List<string> mPendingURLs = new List<string>();
	/// <summary>
	/// Set by BadHashEvent when FSaveFile raises its event; nothing in this class clears it again.
	/// </summary>
	public bool BadHashHackFlag = false;

	/// <summary>
	/// Updated by OnApplicationFocus; while it is true, Update re-syncs the cursor limits every
	/// frame.
	/// </summary>
	public static bool AppHasFocus { get; protected set; }
	public static bool IsAppShuttingDown { get; protected set; }
	/// <summary>
	/// True from just before the end-of-frame waits in TakeScreenshotInternal until the pixels have
	/// been read back.
	/// </summary>
	public static bool IsTakingScreenshot { get; protected set; }
	public static bool ScreenshotShowUI { get; protected set; }

	protected static bool mNeedsLandscapeReverseHack = false;

	/// <summary>
	/// Outside play mode no object is created, so Instance keeps whatever value it had and the
	/// event is not subscribed.
	/// </summary>
	public static void Init()
	{
		IsTakingScreenshot = false;
		ScreenshotShowUI = false;

		if (Application.isPlaying)
		{
			GameObject go = new GameObject("zPluginRelay");
			// Keeping the object across scene loads lets its callbacks, coroutines and event
			// subscription outlive any single scene.
			Object.DontDestroyOnLoad(go);
			Instance = go.AddComponent<FPluginRelay>();

			FSaveFile.BadHashEvent += Instance.BadHashEvent;
		}
	}

	public void BadHashEvent()
	{
		BadHashHackFlag = true;
	}

	public void Update()
	{
		// Saves are flushed here once per frame: a NeedSave or QueuedSave request raised anywhere
		// is written on the next Update.
		if (FApp.Instance != null && FApp.PlayerData != null){
			if (FApp.PlayerData.NeedSave || FApp.PlayerData.QueuedSave)
			{
				FApp.PlayerData.RealSave();
			}
		}
		if (FPluginRelay.mNeedsLandscapeReverseHack)
			{
			}

		if (FPluginRelay.AppHasFocus) {
			FApp.SyncCursorLimits();
		}
	}

	public void OnApplicationPause(bool pause)
	{
		// The ad manager hears about every pause change; DidBecomeActive runs only on resume, when
		// pause is false.
		Tapdaq.AdManager.OnApplicationPause(pause);

		if (!pause)
		{
			FApp.DidBecomeActive();
		}
	}

	public void OnApplicationFocus(bool focus)
	{
		AppHasFocus = focus;
		if (focus) {
			FApp.SyncCursorLimits();
		}
	}

	public void NewsUpdated(string newsJSON)
	{
	}

	public void FAppConfigSaved(string unused)
	{
		FApp.ConfigSaved();
	}

	/// <summary>
	/// A URL with either known prefix gets trimmedUrl set and takes the first branch. Other URLs
	/// whose host and path match the two patterns go to HandleGameUri, and anything else is opened
	/// externally. A malformed string throws from the Uri constructor before any branch runs.
	/// </summary>
	public void HandleCustomURL(string url)
	{
		if (mReadyForURLs)
		{
			string trimmedUrl = null;
			if (url.StartsWith("salsa://"))
			{
				trimmedUrl = FCoreUtil.TrimPrefix(url, "salsa://");
			}
			else if (url.StartsWith("http://salsaapp.dordelin.com/"))
			{
				trimmedUrl = FCoreUtil.TrimPrefix(url, "http://salsaapp.dordelin.com/");
			}

			Uri uri = new Uri(url);
			if (trimmedUrl != null)
			{

			}
			else if (Regex.Match(uri.Host, @"^*\.facebook.com$").Success && Regex.Match(uri.AbsolutePath, @"^/[^/]+/cavemaniagame[/?]?").Success)
				{
					HandleGameUri(uri);
				}
			else
			{
				Application.OpenURL(url);
			}
		}
		else
		{
			// These are replayed, in order, by AppInitComplete.
			mPendingURLs.Add(url);
		}
	}

	protected static void HandleGameUri(Uri uri)
	{
	}

	/// <summary>
	/// Opens the in-game bug page when it exists and is not already on stage. Otherwise it runs the
	/// full report with an empty name and comments, which makes DoReportBug prompt for them.
	/// </summary>
	public static void ReportBug()
	{
		bool useClickableHUDForBugDetail = true;

		if (useClickableHUDForBugDetail
			&& FApp.HUD.PageBugReport != null
			&& ! FApp.HUD.PageBugReport.OnStage)
			{
				FApp.HUD.PushPage( FApp.HUD.PageBugReport, true, false );
			}
		else
		{
			Instance.StartCoroutine( Instance.DoReportBug( string.Empty, string.Empty ) );
		}
	}

	public static void ReportBug( string reporterName, string comments )
	{
		Instance.StartCoroutine( Instance.DoReportBug( reporterName, comments ) );
	}

	/// <summary>
	/// The name is built from local time down to milliseconds. The format puts the day before the
	/// month and leaves the month unpadded; the extension is chosen by jpg.
	/// </summary>
	public static string GetScreenshotName( bool jpg )
	{
		string path = FUtil.PersistentDataPath + "/Screenshot " + System.DateTime.Now.ToString( "yyyy-dd-M.HH-mm-ss.fff" );
		if (jpg)
		{
			path = path + ".jpg";
		}
		else
		{
			path = path + ".png";
		}
		return path;
	}

	public static void TakeScreenshot( string path, bool jpg, bool showUI, bool showPause )
	{
		Instance.StartCoroutine( Instance.TakeScreenshotInternal( path, jpg, showUI, showPause ) );
	}
	public static void DisableUI( float time )
	{
		Instance.StartCoroutine(Instance.DisableUIInternal(time));
	}

	public IEnumerator DisableUIInternal( float time )
	{
		yield return new WaitForEndOfFrame();
	}

	/// <summary>
	/// Hides the requested UI, then waits for the end of frame twice, or three times when UI is
	/// shown, so the changed state has rendered. It reads the whole screen into an RGB24 texture,
	/// encodes it as JPG at quality 90 or as PNG, and writes it to path. Finally it restores the UI
	/// and the antialiasing level.
	/// </summary>
	public IEnumerator TakeScreenshotInternal( string path, bool jpg, bool showUI, bool showPause )
	{
		if (FApp.HUD != null)
		{
			if (! showUI && FApp.PageHookWorld != null)
			{
				FApp.PageHookWorld.TurnOff();
			}
			if (! showPause) {
				if (FApp.HUD.PagePause != null) {
					FApp.HUD.PagePause.ScreenShotOn();
				}
				if (FApp.HUD.PageBugReport != null) {
					FApp.HUD.PageBugReport.ScreenShotOn();
				}
			}
		}

		// The current antialiasing level is saved so the last line can put it back after the
		// capture, which runs with it set to 0.
		int effectiveAA = QualitySettings.antiAliasing;

		if (effectiveAA != 0)
		{
			QualitySettings.antiAliasing = 0;
		}

		IsTakingScreenshot = true;
		ScreenshotShowUI = showUI;

		yield return new WaitForEndOfFrame();
		yield return new WaitForEndOfFrame();
		if (showUI)
		{
			yield return new WaitForEndOfFrame();
		}
		// File.Delete does not throw for a missing file, so any earlier file at this path is
		// simply removed first.
		File.Delete(path);
		Texture2D tempTex = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		// ReadPixels reads from the active render target; it runs after WaitForEndOfFrame so the
		// frame is complete.
		tempTex.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0, false);      
		tempTex.Apply();
		IsTakingScreenshot = false;
		byte[] bytes = null;
		if (jpg)
		{
			bytes = tempTex.EncodeToJPG(90);
		}
		else
		{
			bytes = tempTex.EncodeToPNG();
		}
		// The texture is only needed until the bytes are encoded, so it is destroyed before the
		// file is written.
		Destroy(tempTex);      
		File.WriteAllBytes(path, bytes);

		if (FApp.HUD != null)
		{
			if (! showUI && FApp.PageHookWorld != null)
			{
				FApp.PageHookWorld.TurnOn();
			}
			if (! showPause) {
				if (FApp.HUD.PagePause != null) {
					FApp.HUD.PagePause.ScreenShotOff();
				}
				if (FApp.HUD.PageBugReport != null) {
					FApp.HUD.PageBugReport.ScreenShotOff();
				}
			}
		}
		QualitySettings.antiAliasing = effectiveAA;
	}

	public static string GetSavegameName(string stem)
	{
		// Uses the same timestamp format as the screenshot name, joined to the stem with an
		// underscore.
		string name = stem + "_" + System.DateTime.Now.ToString( "yyyy-dd-M.HH-mm-ss.fff" );
		return name;
	}
	
	public IEnumerator DoReportBug( string reporterName, string comments )
	{
		bool shouldEmail = true;
		bool shouldGoToForum = false;

		// When the config asks for the forum, email is switched off and the forum page is opened
		// at the end instead.
		if (FConfig.BugButtonOpensForum) {
			shouldEmail = !FConfig.BugButtonOpensForum;
			shouldGoToForum = FConfig.BugButtonOpensForum;
		}

		// take screenshot
		string screenshotPath = GetScreenshotName(true);
		// Waits for the capture to finish, so the screenshot file exists before the zip is built;
		// UI is shown, and the pause and bug pages are hidden.
		yield return StartCoroutine(TakeScreenshotInternal(screenshotPath, true, true, false));

		// prompt for comments
		if (string.IsNullOrEmpty(comments))
		{
			if (shouldEmail || shouldEmail)
			{
				bool confirmed = FApp.GetComments("Bug Report -- Describe the Issue", true, out reporterName, out comments);
				if (!confirmed)
				{
					yield break;
				}
			}
		}

		// With a HookWorld the subject names the map. Without one it names the reporter when there
		// is one; both forms carry the version, branch and time.
		string subject = "No Subject";
		if (FApp.HookWorld != null)
		{
			subject = (
				"Salsa Bug: " +
					"Map: " + FApp.HookWorld.MapName + ", " +
						"Version: " + FVersionInfo.GetVersionString() +
						" / " + FVersionInfo.Branch +
						" (" + DateTime.Now.ToString() + ")"
			);
		}
		else
		{
			string tempSubject = string.Format(" Version: {0} / {1} ({2})", FVersionInfo.GetVersionString(), FVersionInfo.Branch, DateTime.Now.ToString());
			if (! string.IsNullOrEmpty(reporterName))
			{
				subject = "Salsa Bug: From: " + reporterName + tempSubject;
			}
			else
			{
				subject = "Salsa Bug:" + tempSubject;
			}
		}

		// The player's email address is shown when PlayerData exists, otherwise "<unknown>".
		string body = "From: " + reporterName + " (" + ((FApp.PlayerData != null) ? FApp.PlayerData.EmailAddress : "<unknown>") + ")";
		body += "\n\nComments: \n\n";
		body += comments;

		body += "\n\n-------------------------------------------------------" + "\n";
		if (FApp.World != null)
		{
			body += "Level: " + FApp.HookWorld.MapName + "\n";
		}

		body += "Details: " + subject + "\n";
		body += "Platform: " + Application.platform + "\n";

		body += "-------------------------------------------------------" + "\n\n";

		List<string> filenameList = new List<string>();
		FApp.AddDefaultBugReportFiles(filenameList);

		string zipfilePath = null;
		zipfilePath = FUtil.PersistentDataPath + "/BugReport-" + System.DateTime.Now.ToString( "yyyy-dd-M.HH-mm-sss.fff" ) + ".zip";
		// Every failure is swallowed. The outer try covers creating the zip, and each inner try
		// covers one file, so an unreadable file is skipped while the rest are still added. All
		// entries are stored uncompressed.
		try
		{
			using(ZipStorer zip = ZipStorer.Create(zipfilePath, string.Empty))
			{
				try
				{
					if (File.Exists( screenshotPath ) )
					{
						string entryName = Path.GetFileName(screenshotPath);
						zip.AddFile( ZipStorer.Compression.Store, screenshotPath, entryName, string.Empty );
					}
				}
				catch (Exception)
				{	
				}

				foreach( string filename in filenameList )
				{
					try
					{
						if (File.Exists( filename ) )
						{
							string entryName = Path.GetFileName(filename);
							// FileShare.ReadWrite allows a file to be read even while another
							// handle still has it open for writing.
							using (FileStream stream = new FileStream( filename, FileMode.Open, FileAccess.Read, FileShare.ReadWrite ))
							zip.AddStream( ZipStorer.Compression.Store, entryName, stream, DateTime.Now, string.Empty );
						}
					}
					catch (Exception)
					{	
					}
				}
			}
		}
		catch (Exception)
		{
		}

		if (shouldEmail)
		{
			string to = FConfig.BugReportEmail;

			string bcc = FConfig.BugReportBCC;

			bool useZip = false;
			// When the zip exists it is the only attachment and the separate screenshot is
			// dropped, because the zip already holds it. Otherwise the raw files and the
			// screenshot are sent separately.
			useZip = File.Exists(zipfilePath);

			string[] filenames = (useZip) ? (new string[]{zipfilePath}) : filenameList.ToArray();

			screenshotPath = (useZip) ? null : screenshotPath;

			bool useAPI = true;

			if (useAPI || !FEmail.CanShowComposer())
			{
				FEmail.APISendWithImageAndFiles(to, bcc, subject, body, screenshotPath, 0.9f, filenames, null, null, true);
			}
			else
			{
				FEmail.ShowComposerWithImageAndFiles(to, bcc, subject, body, screenshotPath, 0.9f, filenames, null, null, true);
			}
		}

		if (shouldGoToForum)
		{
			Application.OpenURL("http://example.com");
		}
	}

	/// <summary>
	/// The flag is set before the replay, so each queued URL is handled instead of queued again.
	/// Adding to mPendingURLs inside this foreach would throw InvalidOperationException.
	/// </summary>
	public void AppInitComplete()
	{
		mReadyForURLs = true;

		foreach( string url in mPendingURLs )
		{
			HandleCustomURL(url);
		}

		mPendingURLs.Clear();
	}


	/// <summary>
	/// Shuts down the file watcher and the log when the persistent relay itself is destroyed.
	/// </summary>
	public void OnDestroy()
	{
		FFileWatcher.Shutdown();
		FLog.Shutdown();
	}

	/// <summary>
	/// Raised when the application is quitting, ahead of OnDestroy.
	/// </summary>
	public void OnApplicationQuit()
	{
		IsAppShuttingDown = true;
	}
}
