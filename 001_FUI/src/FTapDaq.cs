using System;
using UnityEngine;
using Tapdaq;

public class FTapDaq : MonoBehaviour
{
	public const string cInterstitialType	= "INTERSTITIAL";
	public const string cInterstitialTag	= "video-interstitial";
	public const string cVideoInterstitialType	= "VIDEO";
	public const string cVideoInterstitialTag	= "video-interstitial";

	private Action mOnInterstitialClosed					= null;
	private Action mOnVideoInterstitialClosed				= null;

	public const double cTooLongToWaitForAds				= 20;

	public bool InterstitialReady			{ get; protected set; }
	public bool VideoInterstitialReady		{ get; protected set; }
	public bool IsShowingAd					{ get; protected set; }		// NOTE: get set in ShowInterstitial/ShowVideo. Done this way because there's a delay in getting a response from ad network (test put 2s)
	public DateTime StartedAdTimestamp		{ get; protected set; }

	public bool HasBeenWaitingForAdTooLong()
	{
		DateTime now = DateTime.UtcNow;
		if (now >= StartedAdTimestamp)
		{
			TimeSpan span = now.Subtract(StartedAdTimestamp);
			if (span.TotalSeconds > cTooLongToWaitForAds)
			{
				return true;
			}
		}
		return false;
	}

	protected void Log(string txt)
	{
	}

	void Start()
	{
		Log("Start()");
		VideoInterstitialReady = false;
		InterstitialReady = false;
		StartedAdTimestamp = DateTime.MaxValue;
		IsShowingAd = false;
		AdManager.Init();
	}

	void OnEnable()
	{
		Log("OnEnable()");
		TDCallbacks.TapdaqConfigLoaded += OnTapdaqConfigLoaded;
		TDCallbacks.TapdaqConfigFailedToLoad += OnTapdaqConfigFailToLoad;
		TDCallbacks.AdAvailable += OnAdAvailable;
		TDCallbacks.AdClosed += OnAdClosed;
	}

	void OnDisable()
	{
		Log("OnDisable()");
		TDCallbacks.TapdaqConfigLoaded -= OnTapdaqConfigLoaded;
		TDCallbacks.TapdaqConfigFailedToLoad -= OnTapdaqConfigFailToLoad;
		TDCallbacks.AdAvailable -= OnAdAvailable;
		TDCallbacks.AdClosed -= OnAdClosed;
	}

	void OnTapdaqConfigLoaded()
	{
		Log("OnTapdaqConfigLoaded()");

		AdManager.LoadInterstitial(cVideoInterstitialTag);
		AdManager.LoadVideo(cVideoInterstitialTag);
	}

	void OnTapdaqConfigFailToLoad(TDAdError error)
	{
		Log("OnTapdaqConfigFailedToLoad()");

		// "Could not download Tapdaq Config file."
	}

	void OnAdAvailable(TDAdEvent e)
	{
		Log(string.Format("OnAdAvailable() - adType:{0}, tag:{1}", e.adType, e.tag));

		if ((e.adType == cVideoInterstitialType) && (e.tag == cVideoInterstitialTag))
		{
			VideoInterstitialReady = true;
			return;
		}
		else if ((e.adType == cInterstitialType) && (e.tag == cInterstitialTag))
		{
			InterstitialReady = true;
			return;
		}
	}

	public void ShowInterstitial(Action onInterstitialClosed)
	{
		Log("ShowInterstitial() Called.");

		if (FApp.PlayerData.ShouldShowAd == false)
			return;

		// We are ready to show a ad, we cannot just be trying to show a ad because we do not know for sure that the ad can already be shown.
		if (InterstitialReady == false)
			return;

		// Sanity check, make sure the ad is actually ready to be shown.
		if (AdManager.IsInterstitialReady(cInterstitialTag) == false)
			return;

		// We cannot be currently showing an ad.
		if (IsShowingAd == true)
			return;

		if (onInterstitialClosed != null)
		{
			mOnInterstitialClosed = onInterstitialClosed;
		}

		IsShowingAd = true;												// NOTE: Set to false in OnAdClosed() callback.
		StartedAdTimestamp = DateTime.UtcNow;							// NOTE: Gets reset to DateTime.MaxValue when ad closes.
		InterstitialReady = false;

		FApp.SoundManager.FadeOutMusic(0.0f);

		Log("ShowInterstitial() Requested Interstitial.");
		AdManager.ShowInterstitial(cInterstitialTag);
	}

	public void ShowVideoInterstitial(Action onVideoInterstitialClosed)
	{
		Log("ShowVideoInterstitial() Called.");

		if (FApp.PlayerData.ShouldShowAd == false)
			return;

		// We are ready to show a ad, we cannot just be trying to show a ad because we do not know for sure that the ad can already be shown.
		if (VideoInterstitialReady == false)
			return;

		// Sanity check, make sure the ad is actually ready to be shown.
		if (AdManager.IsVideoReady(cInterstitialTag) == false)
			return;

		// We cannot be currently showing an ad.
		if (IsShowingAd == true)
			return;

		if (onVideoInterstitialClosed != null)
		{
			mOnVideoInterstitialClosed = onVideoInterstitialClosed;
		}

		IsShowingAd = true;													// NOTE: Set to false in OnAdClosed() callback.
		StartedAdTimestamp = DateTime.UtcNow;								// NOTE: Gets reset to DateTime.MaxValue when ad closes.
		VideoInterstitialReady = false;

		FApp.SoundManager.FadeOutMusic(0.0f);

		Log("ShowVideoInterstitial() Requested Video Interstitial.");
		AdManager.ShowVideo(cInterstitialTag);
	}

	void OnAdClosed(TDAdEvent e)
	{
		Log(string.Format("OnAdClosed() - adType:{0}, tag:{1}", e.adType, e.tag));

		if (e.IsVideoEvent())
		{
			VideoInterstitialReady = false;

			IsShowingAd = false;
			StartedAdTimestamp = DateTime.MaxValue;

			FApp.PlayerData.ShouldShowAd = false;
			FApp.PlayerData.Save();
			FApp.PlayerData.ResetAdCounters();

			AdManager.LoadVideo(e.tag);

			if (mOnVideoInterstitialClosed != null)
			{
				mOnVideoInterstitialClosed();
				mOnVideoInterstitialClosed = null;
			}

			FApp.SoundManager.PlayMusic("HCMusic", 1.0f, 0.25f, false);
		}
		else if (e.IsInterstitialEvent())
		{
			InterstitialReady = false;

			IsShowingAd = false;
			StartedAdTimestamp = DateTime.MaxValue;

			FApp.PlayerData.ShouldShowAd = false;
			FApp.PlayerData.Save();
			FApp.PlayerData.ResetAdCounters();

			AdManager.LoadInterstitial(e.tag);

			if (mOnInterstitialClosed != null)
			{
				mOnInterstitialClosed();
				mOnInterstitialClosed = null;
			}

			FApp.SoundManager.PlayMusic("HCMusic", 1.0f, 0.25f, false);
		}
	}

	public bool ShouldShowAd(FSalsaMap map)
	{
		if (map == null)
			return false;

		FPlayerData playerData = FApp.PlayerData;
		if (playerData == null)
			return false;

		if (playerData.NoAds)
			return false;

		bool allowAds = map.AllowAds;
		if (allowAds == false)
			return false;

		int playsSinceAd = playerData.PlaysSinceAd;

		// Don't show ad if not past lower bound threshold.
		if (playsSinceAd <= 2)
			return false;

		// Show ad if past upper bound threshold.
		if (playsSinceAd >= 5)
			return true;

		// Show ad randomly if between threshold bounds.
		bool random = FRandom.Generic.RandBool();
		return random;
	}

}
