/*
 * Runs the loading screen and the first startup. Awake shows the loading canvas when bootstrap is
 * needed, clears the texts, wires the retry and bug buttons, and starts a coroutine. Until init
 * completes or bootstrap finishes, that coroutine polls each frame for init percent, tips,
 * download progress and download errors. Start runs Bootstrap only while FApp.NeedsBootstrap is
 * set and clears the flag, so any later instance destroys itself at once. Bootstrap waits for
 * FApp.Init and a ready HUD, pushes the main menu, reports completion, destroys this object and
 * unloads unused assets.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;


public class FBootstrap : MonoBehaviour
{
	public enum StartModes
	{
		None,
		Game
	}


	public List<GameObject> PreloadPrefabs = new List<GameObject>();

	public Canvas LoadingCanvas = null;
	public UnityEngine.UI.Text PercentInitializedText = null;
	public UnityEngine.UI.Text DownloadingPercentText = null;
	public UnityEngine.UI.Text GameTipText = null;
	public UnityEngine.UI.Text GameTipText2 = null;
	public GameObject ErrorPanel = null;
	public Button ErrorButton = null;
	public Text ErrorText = null;
	public Button BugButton = null;
	public RawImage BackgroundDisplay;
	public Texture[] LoadingBackgrounds;
	/// <summary>
	/// Percent thresholds matched by index to LoadingBackgrounds. Entry k is the init percent at
	/// which background k appears.
	/// </summary>
	public int[] LoadingBackgroundSteps;
	/// <summary>
	/// Index of the shown background, or -1 when none has been picked from the steps yet.
	/// </summary>
	protected int mCurrentLoadingBackground;

	public GameObject BuildMismatchPanel;
	public Text BuildMismatchTitle;
	public Text BuildMismatchBody;

	public Text VersionText = null;


	/// <summary>
	/// A new tip is picked at most once every 10 seconds.
	/// </summary>
	protected TimeSpan GameTipMinTimeSpan = new TimeSpan(0, 0, 10);
	/// <summary>
	/// MinValue makes the first loop pass pick a tip immediately.
	/// </summary>
	protected DateTime GameTipChangeTime = DateTime.MinValue;
	protected bool mBootstrapDone = false;

	public StartModes StartMode = StartModes.None;

	// Normalized anchor values, with both axis being [0.0, 1.0].
	private Vector2 mGameTipAnchorMin = new Vector2(0.2f, 0.0f);
	private Vector2 mGameTipAnchorMax = new Vector2(0.8f, 0.1f);
	/// <summary>
	/// Used in place of the default anchors while downloading or after a download error, but only
	/// when a download percent text exists.
	/// </summary>
	private Vector2 mGameTipAnchorMinWhenDownloading = new Vector2(0.2f, 0.20f);
	private Vector2 mGameTipAnchorMaxWhenDownloading = new Vector2(0.8f, 0.3f);


	// ------------------------------------------------------------------------
	void Awake()
	{
		// Loading screen canvas needs to be active so it is immediately visible.
		if (LoadingCanvas != null && FApp.NeedsBootstrap)
		{
			if (LoadingCanvas.gameObject != null)
			{
				LoadingCanvas.gameObject.SetActive(true);
			}
			LoadingCanvas.enabled = true;
		}

		if (PercentInitializedText != null)
		{
			PercentInitializedText.text = string.Empty;
			PercentInitializedText.enabled = true;
		}

		if (GameTipText != null)
		{
			GameTipText.text = string.Empty;
			GameTipText.enabled = true;
		}

		if (GameTipText2 != null)
		{
			GameTipText2.text = string.Empty;
			GameTipText2.enabled = true;
		}

		if (ErrorPanel != null)
		{
			ErrorPanel.SetActive(false);
		}

		if (ErrorButton != null)
		{
			ErrorButton.onClick.AddListener(delegate
			{
				FAssetBundleManager.RetryDownload();
			});
		}

		if (BugButton != null)
		{
			BugButton.gameObject.SetActive(false);
			BugButton.onClick.AddListener(delegate
			{
				// Starts hidden and hides itself again after sending one report.
				FPluginRelay.ReportBug("Pregame", "Pregame asset bundle report");
				BugButton.gameObject.SetActive(false);
			});
		}

		// -1 makes the first background step test against LoadingBackgroundSteps[0].
		mCurrentLoadingBackground = -1;

		StartCoroutine(UpdateLoadingScreen());
	}

	private System.Collections.IEnumerator UpdateLoadingScreen()
	{
		// Differs from any real value, so the first pass always writes the percent text.
		float previousInitPercentage = -1.0f;
		while (FApp.InitComplete == false && mBootstrapDone == false)
		{
			float currentInitPercentage = FApp.InitPercentage;
			if (previousInitPercentage != currentInitPercentage)
			{
				previousInitPercentage = currentInitPercentage;
				if (PercentInitializedText != null)
				{
					// InitPercentage is shown on a 0 to 100 scale. Example: 42.7 shows as "42%".
					string initPercentString = string.Format("{0}%", Mathf.FloorToInt(currentInitPercentage));
					PercentInitializedText.text = initPercentString;
				}

				// Backgrounds only advance once at least 1 percent is reached. A step of 0
				// therefore first triggers at 1.
				if (currentInitPercentage >= 1.0f)
				{
					TrySetBackground(Mathf.FloorToInt(currentInitPercentage));
				}
			}

			// Tips
			if (GameTipText != null)
			{
				if (DateTime.UtcNow > GameTipChangeTime)
				{
					FTip tip = FTipManager.GetRandomTip();
					if (tip != null)
					{
						GameTipText.text = tip.Details;
						GameTipChangeTime = DateTime.UtcNow + GameTipMinTimeSpan;
					}
				}

				if ((FAssetBundleManager.IsDownloading == false &&
					FAssetBundleManager.IsDownloadError == false) ||
					DownloadingPercentText == null)
				{
					GameTipText.rectTransform.anchorMin = mGameTipAnchorMin;
					GameTipText.rectTransform.anchorMax = mGameTipAnchorMax;
				}
				else
				{
					GameTipText.rectTransform.anchorMin = mGameTipAnchorMinWhenDownloading;
					GameTipText.rectTransform.anchorMax = mGameTipAnchorMaxWhenDownloading;
				}
			}

			// Download progress:
			if (DownloadingPercentText != null)
			{
				if (FAssetBundleManager.IsDownloading == true)
				{
					// DownloadPercent is a 0 to 1 fraction scaled to whole percent. Example: 0.456
					// gives 45.
					int percent = Mathf.FloorToInt(100.0f * FAssetBundleManager.DownloadPercent);
					DownloadingPercentText.text = FLoc.Format("Downloading.Percent", percent);
					DownloadingPercentText.enabled = true;

					if (PercentInitializedText != null)
					{
						PercentInitializedText.enabled = false;
					}

					// Switches to the download background and resets the step index, so the init
					// background sequence restarts after the download.
					TrySetDownloadingBackground();
				}
				else
				{
					DownloadingPercentText.enabled = false;

					if (PercentInitializedText != null)
					{
						PercentInitializedText.enabled = true;
					}
				}
			}

			// Download error:
			if (ErrorPanel != null)
			{
				if (FAssetBundleManager.State == FAssetBundleManager.States.Error)
				{
					ErrorPanel.SetActive(true);
					// Expects ErrorText and ErrorButton, with a child Text, to be assigned
					// whenever ErrorPanel is.
					ErrorText.text = FLoc.GetString("Downloading.Error", false);
					ErrorButton.GetComponentInChildren<Text>().text = FLoc.GetString("Downloading.Retry", false);
				}
				else
				{
					ErrorPanel.SetActive(false);
				}
			}

			// Version:
			bool showVersion = false;
			if (VersionText != null && showVersion)
			{
				VersionText.enabled = true;
				VersionText.text = FVersionInfo.GetVersionString();
			}
			else if (VersionText != null)
			{
				VersionText.enabled = false;
			}

			yield return null;
		}
	}


	// ------------------------------------------------------------------------
	protected void TrySetBackground(int percent)
	{
		if (BackgroundDisplay == null)
		{
			return;
		}

		if (LoadingBackgrounds == null || LoadingBackgrounds.Length == 0)
		{
			return;
		}

		// Advances at most one step per call, and is called only when the percent changes. A
		// skipped threshold is reached on later changes. Example: steps {0,30,60} at index 0 and
		// percent 65 reach index 1 now and index 2 on the next change.
		if (mCurrentLoadingBackground >= LoadingBackgrounds.Length - 1)
		{
			return;
		}

		if (mCurrentLoadingBackground >= LoadingBackgroundSteps.Length - 1)
		{
			return;
		}

		if (percent < LoadingBackgroundSteps[mCurrentLoadingBackground + 1])
		{
			return;
		}

		mCurrentLoadingBackground++;
		BackgroundDisplay.texture = LoadingBackgrounds[mCurrentLoadingBackground];
	}

	
	// ------------------------------------------------------------------------
	protected void TrySetDownloadingBackground()
	{
		if (BackgroundDisplay == null)
		{
			return;
		}

		if (LoadingBackgrounds == null || LoadingBackgrounds.Length == 0)
		{
			return;
		}

		// The last background doubles as the download background. The early return avoids
		// resetting the index on every frame of the download.
		Texture downloadingBackground = LoadingBackgrounds[LoadingBackgrounds.Length - 1];
		if (BackgroundDisplay.texture == downloadingBackground)
		{
			return;
		}

		mCurrentLoadingBackground = -1;
		BackgroundDisplay.texture = downloadingBackground;
	}


	// ------------------------------------------------------------------------
	// ------------------------------------------------------------------------
	void Start()
	{
		if (FApp.NeedsBootstrap)
		{
			FApp.NeedsBootstrap = false;
			StartCoroutine(Bootstrap());
		}
		else
		{	
			// Never show the loading screen.
			GameObject.Destroy(gameObject);
		}
	}


	// ------------------------------------------------------------------------
	private IEnumerator Bootstrap()
	{
		mBootstrapDone = false;

		// Waits for the whole init coroutine before checking the HUD.
		yield return StartCoroutine(FApp.Init());

		// The HUD can appear later than init finishes, so polling continues frame by frame until
		// it reports itself initialized.
		while (FApp.HUD == null || FApp.HUD.Initialized == false)
		{
			yield return null;
		}

		bool goToBlade = true;

		if (goToBlade == true)
		{
			FApp.HUD.PushPage(FApp.HUD.PageMainMenu, false, false);
			// Gives the pushed page one frame before bootstrap is reported complete.
			yield return null;
		}

		FApp.BootstrapComplete();

		// Ends the loading screen loop even if FApp.InitComplete is still false.
		mBootstrapDone = true;
		GameObject.Destroy(gameObject);

		Resources.UnloadUnusedAssets();
	}
}
