/*
 * Static front for Unity Analytics and Flurry, gated by a master switch and a switch per service
 * in FConfig. Each level event starts from the common build version, adds its own values and the
 * player's stored progress for that level, sends to Unity with the level name as a separate
 * argument, then adds level_name and sends to Flurry. Flurry takes only string values, so every
 * value goes through ToString first. Purchase events go only to Flurry, and Init must run for a
 * Flurry session to start.
 */
using System.Collections.Generic;

public class FAnalytics {

    /// <summary>
    /// Only Flurry needs setup here; Unity events are sent directly when enabled.
    /// </summary>
    public static void Init(string userId) {
        if (!IsEnabled()) {
            return;
        }

        FCoreUtil.Log("Initializing Analytics system with userId:{0}", userId);

        if (IsFlurryEnabled()) {
            InitFlurry(userId);
        }
    }

    public static void SendLevelStart(string levelName) {
        if (!IsEnabled()) {
            return;
        }

        var parms = CreateCommonParams();
        var prog = FApp.PlayerData.GetSalsaMapProgress(levelName);
        // A level with no stored progress sends only the version and, for Flurry, the level name.
        if (prog != null) {
            // Negative best scores are sent as 0, e.g. -1 becomes 0.
            parms.Add("best_score", System.Math.Max(prog.BestScore, 0));
            parms.Add("lose_count", prog.LoseCount);
            parms.Add("play_count", prog.PlayCount);
            parms.Add("win_count", prog.WinCount);

            parms.Add("best_score_time", prog.Time);
            // Unused hooks of the best run, e.g. 5 total minus 2 used gives 3.
            parms.Add("best_score_unused_hooks", prog.TotalHooks - prog.HooksUsed);
        }

        if (IsUnityEnabled()) {
            UnityEngine.Analytics.AnalyticsEvent.LevelStart(levelName, parms);
        }

        // Added only after the Unity call, so the level name reaches Unity once, as its own
        // argument.
        parms.Add("level_name", levelName);
        SendFlurryEvent("level_start", parms);
    }

    public static void SendLevelFail(string levelName, float elapsedSeconds, int hooksUsed, int score) {
        if (!IsEnabled()) {
            return;
        }

        var parms = CreateCommonParams();
        parms.Add("time", elapsedSeconds);
        parms.Add("used_hooks", hooksUsed);
        parms.Add("score", score);

        // The prior_ values are whatever player data holds when this is called.
        var prog = FApp.PlayerData.GetSalsaMapProgress(levelName);
        if (prog != null) {
            parms.Add("prior_best_score", System.Math.Max(prog.BestScore, 0));
            parms.Add("prior_lose_count", prog.LoseCount);
            parms.Add("prior_win_count", prog.WinCount);
        }
        
        if (IsUnityEnabled()) {
            UnityEngine.Analytics.AnalyticsEvent.LevelFail(levelName, parms);
        }
        
        parms.Add("level_name", levelName);
        SendFlurryEvent("level_fail", parms);
    }

    public static void SendLevelQuit(string levelName, float elapsedSeconds, int hooksUsed) {
        if (!IsEnabled()) {
            return;
        }

        var parms = CreateCommonParams();
        parms.Add("time", elapsedSeconds);
        parms.Add("used_hooks", hooksUsed);

        var prog = FApp.PlayerData.GetSalsaMapProgress(levelName);
        if (prog != null) {
            parms.Add("prior_best_score", System.Math.Max(prog.BestScore, 0));
            parms.Add("prior_lose_count", prog.LoseCount);
            parms.Add("prior_win_count", prog.WinCount);
        }

        if (IsUnityEnabled()) {
            UnityEngine.Analytics.AnalyticsEvent.LevelQuit(levelName, parms);
        }

        parms.Add("level_name", levelName);
        SendFlurryEvent("level_quit", parms);
    }

    /// <summary>
    /// Unlike the start event, unused hooks arrive from the caller rather than being derived from
    /// stored progress.
    /// </summary>
    public static void SendLevelComplete(string levelName, int stars, float elapsedSeconds, int score, int unusedHooks) {
        if (!IsEnabled()) {
            return;
        }

        var parms = CreateCommonParams();
        parms.Add("time", elapsedSeconds);
        parms.Add("unused_hooks", unusedHooks);
        parms.Add("score", score);
        parms.Add("stars", stars);

        var prog = FApp.PlayerData.GetSalsaMapProgress(levelName);
        if (prog != null) {
            parms.Add("prior_best_score", System.Math.Max(prog.BestScore, 0));
            parms.Add("prior_lose_count", prog.LoseCount);
            parms.Add("prior_win_count", prog.WinCount);
        }

        if (IsUnityEnabled()) {
            UnityEngine.Analytics.AnalyticsEvent.LevelComplete(levelName, parms);
        }
        
        parms.Add("level_name", levelName);
        SendFlurryEvent("level_complete", parms);
    }

    public static void SendPayment(string productName, string productId, int quantity, decimal price, string currency, string transactionId) {
        if (!IsEnabled()) {
            return;
        }

        // Successful purchases go only to Flurry, under its fl.-prefixed keys and the
        // Flurry.purchase event name.
        if (!IsFlurryEnabled()) {
            return;
        }

        // Another pass through the ToString gauntlet because Prime31 only supports filling out an event map with strings.
        var strParms = ConvertForFlurry(CreateCommonParams());
        strParms.Add("fl.ProductName", productName);
        strParms.Add("fl.ProductID", productId);
        strParms.Add("fl.Quantity", quantity.ToString());
        // Price always has two decimals, e.g. 1.5 becomes "1.50".
        strParms.Add("fl.Price", price.ToString("0.00"));
        strParms.Add("fl.Currency", currency);
        strParms.Add("fl.TransactionIdentifier", transactionId);
        Prime31.FlurryAnalytics.logEvent("Flurry.purchase", strParms);
    }

    public static void SendPaymentFailed(string productName, string productId, int quantity, decimal price, string currency, string failureReason) {
        if (!IsEnabled()) {
            return;
        }

        if (!IsFlurryEnabled()) {
            return;
        }

        var parms = CreateCommonParams();
        parms.Add("product_name", productName);
        parms.Add("product_id", productId);
        // Price stays a decimal here and gets no fixed format when converted for Flurry.
        parms.Add("price", price);
        parms.Add("currency", currency);
        parms.Add("failure_reason", failureReason);
        SendFlurryEvent("payment_failed", parms);
    }

    private static Dictionary<string, object> CreateCommonParams() {
        var parms = new Dictionary<string, object>();
        parms.Add("version", FVersionInfo.CoreBuildNumber);

        return parms;
    }

    private static void SendFlurryEvent(string eventName, Dictionary<string, object> parms) {
        if (!IsFlurryEnabled()) {
            return;
        }

        var strParms = ConvertForFlurry(parms);
        Prime31.FlurryAnalytics.logEvent(eventName, strParms);
    }

    private static Dictionary<string, string> ConvertForFlurry(Dictionary<string, object> input) {
        var output = new Dictionary<string, string>(input.Count);
        foreach (var pair in input) {
            // Every value must be non-null, since ToString on a null value throws; keys must be
            // unique for Add.
            output.Add(pair.Key, pair.Value.ToString());
        }

        return output;
    }

    private static void InitFlurry(string userId) {
        string flurryMobileAppKey = null;
        bool reportLocation = false;
        
        // The Android key is used whatever the platform.
        flurryMobileAppKey = FConfig.FlurryApiKeyAndroid;

        // An empty userId still starts a session, just without a user ID.
        if (!string.IsNullOrEmpty(userId)) {
            Prime31.FlurryAnalytics.setUserID(userId);
        }

        // With no key, no Flurry session is started, though later events are still passed to
        // logEvent.
        if (!string.IsNullOrEmpty(flurryMobileAppKey)) {
            Prime31.FlurryAnalytics.startSession(flurryMobileAppKey, reportLocation);
        }
    }

    /// <summary>
    /// Master switch checked first by every public method; the service switches below only matter
    /// when it is on.
    /// </summary>
    private static bool IsEnabled() {
        return FConfig.EnableAnalytics;
    }

    private static bool IsUnityEnabled() {
        return FConfig.EnableAnalyticsUnity;
    }

    private static bool IsFlurryEnabled() {
        return FConfig.EnableAnalyticsFlurry;
    }

}
