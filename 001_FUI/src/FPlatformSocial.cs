using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using UnityEngine;
using UnityEngine.SocialPlatforms;

public class FPlatformSocial {

    static bool? mIsAvailable;

    public static bool IsAvailable { 
        get {
            if (mIsAvailable == null) {
                mIsAvailable = true;
            }
            return mIsAvailable.Value;
        }
    }

    public static bool IsAuthenticated { get; private set; }

    /// <summary>
    /// Event sent when system is authenticated and also every time
    /// someone calls <see cref="AuthenticateAndDo" /> and
    /// the system is already authenticated.
    /// </summary>
    public static event Action AuthenticatedEvent;

    /// <summary>
    /// Initializes the Google Play Games library and activates the platform.
    /// </summary>
    public static void Init() {
        FCoreUtil.Log("FPlatformSocial.Init()");
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder().Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.Activate();
    }


    /// <summary>
    /// Sends the authentication request, which will produce
    /// a <see cref="AuthenticatedEvent" /> if successful.
    /// </summary>
    public static void Authenticate() {
        AuthenticateAndDo(OnAuthenticated);
    }

    /// <summary>
    /// Authenticates, if not already done (will not do anything if already
    /// authenticated), then call the given callback.
    /// </summary>
    /// <param name="callback">Callback, will receive 'true' if authenticate successfuly, 'false' if not (or if underlying platform is not available).</param>
    public static void AuthenticateAndDo(Action<bool> callback = null) {
        if (!IsAvailable) {
            if (callback != null) {
                callback(false);
            }
            return;
        }
        if (IsAuthenticated) {
            if (callback != null) {
                callback(true);
            }
            return;
        }
        FCoreUtil.Log("FPlatformSocial." + nameof(AuthenticateAndDo) + " - About to call Social.localUser.Authenticate");
        Social.localUser.Authenticate((success) => {
            FCoreUtil.Log("FPlatformSocial." + nameof(AuthenticateAndDo) + " - callback with success={0}", success);
            IsAuthenticated = success;
            if (callback != null) {
                callback(success);
            }
        });
    }

    public static void AuthenticateAndDo(Action successCallback = null, Action failureCallback = null) {
        AuthenticateAndDo((bool success) => {
            if (success && successCallback != null) {
                successCallback();
            } else if (!success && failureCallback != null) {
                failureCallback();
            }
        });
    }

    public static void ShowAchievementsUI() {
        AuthenticateAndDo(Social.ShowAchievementsUI);
    }

    public static void ShowLeaderboardUI() {
        AuthenticateAndDo(Social.ShowLeaderboardUI);
    }

    public static void ReportProgress(string achievementID, float progress) {
    }


    public static void ReportScore(string leaderboardID, long score) {
        if (IsAvailable && !string.IsNullOrEmpty(leaderboardID)) {
            Social.Active.ReportScore(score, leaderboardID, null /* callback */);
        }
    }

    static void OnAuthenticated() {
        if (AuthenticatedEvent != null) {
            AuthenticatedEvent();
        }
    }
}
