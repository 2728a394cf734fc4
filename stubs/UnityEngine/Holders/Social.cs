// Stand-in for UnityEngine.Social / UnityEngine.SocialPlatforms and UnityEngine.Analytics: a local user signs in, scores and progress are kept in memory, the UIs and events are logged.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
        void Authenticate(Action<bool> callback);
    }

    public interface IAchievement
    {
        string id { get; set; }
        bool completed { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void Authenticate(ILocalUser user, Action<bool> callback);
        void ReportScore(long score, string board, Action<bool> callback);
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void LoadAchievements(Action<IAchievement[]> callback);
        void ShowAchievementsUI();
        void ShowLeaderboardUI();
    }

    /// <summary>The platform used until another is made active: a local user, with scores and progress in memory.</summary>
    public class Local : ISocialPlatform
    {
        private sealed class LocalUser : ILocalUser
        {
            private readonly Local mPlatform;

            public LocalUser(Local platform)
            {
                mPlatform = platform;
            }

            public bool authenticated { get; set; }

            public void Authenticate(Action<bool> callback)
            {
                mPlatform.Authenticate(this, callback);
            }
        }

        private sealed class Achievement : IAchievement
        {
            public string id { get; set; }
            public double percentCompleted { get; set; }

            public bool completed
            {
                get { return percentCompleted >= 100.0; }
            }
        }

        private readonly LocalUser mUser;
        private readonly Dictionary<string, long> mScores = new Dictionary<string, long>();
        private readonly Dictionary<string, Achievement> mAchievements = new Dictionary<string, Achievement>();

        public Local()
        {
            mUser = new LocalUser(this);
        }

        public ILocalUser localUser
        {
            get { return mUser; }
        }

        public void Authenticate(ILocalUser user, Action<bool> callback)
        {
            mUser.authenticated = true;
            Debug.Log("[Social] local user signed in");
            if (callback != null)
            {
                callback(true);
            }
        }

        public void ReportScore(long score, string board, Action<bool> callback)
        {
            long best;
            if (!mScores.TryGetValue(board, out best) || score > best)
            {
                mScores[board] = score;
            }
            if (callback != null)
            {
                callback(true);
            }
        }

        public void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Achievement a;
            if (!mAchievements.TryGetValue(achievementID, out a))
            {
                a = new Achievement { id = achievementID };
                mAchievements[achievementID] = a;
            }
            a.percentCompleted = Math.Max(a.percentCompleted, progress);
            if (callback != null)
            {
                callback(true);
            }
        }

        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            if (callback != null)
            {
                callback(mAchievements.Values.Cast<IAchievement>().ToArray());
            }
        }

        public void ShowAchievementsUI()
        {
            Debug.Log("[Social] achievements: " + string.Join(", ", mAchievements.Values.Select(a => a.id + " " + a.percentCompleted + "%")));
        }

        public void ShowLeaderboardUI()
        {
            Debug.Log("[Social] leaderboards: " + string.Join(", ", mScores.Select(s => s.Key + " " + s.Value)));
        }
    }
}

namespace UnityEngine
{
    public static class Social
    {
        private static ISocialPlatform sActive;

        public static ISocialPlatform Active
        {
            get
            {
                // The first read here always makes the in-memory Local platform. In Unity the
                // default depends on the build target, and iOS builds get Game Center instead.
                if (sActive == null)
                {
                    sActive = new Local();
                }
                return sActive;
            }
            set { sActive = value; }
        }

        public static ILocalUser localUser
        {
            get { return Active.localUser; }
        }

        public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
        {
            Active.ReportProgress(achievementID, progress, callback);
        }

        public static void LoadAchievements(Action<IAchievement[]> callback)
        {
            Active.LoadAchievements(callback);
        }

        public static void ShowAchievementsUI()
        {
            Active.ShowAchievementsUI();
        }

        public static void ShowLeaderboardUI()
        {
            Active.ShowLeaderboardUI();
        }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok = 0,
        NotInitialized = 1,
        AnalyticsDisabled = 2,
        TooManyItems = 3,
        SizeLimitReached = 4,
        TooManyRequests = 5,
        InvalidData = 6,
        UnsupportedPlatform = 7
    }

    /// <summary>Standard analytics events: each is written to the log.</summary>
    public static class AnalyticsEvent
    {
        /// <summary>
        /// Every event is only written to the log here, and the result is always Ok. Unity's
        /// AnalyticsEvent sends the event to the analytics service, and it can return other
        /// results, such as NotInitialized or AnalyticsDisabled, when the service is not ready.
        /// </summary>
        private static AnalyticsResult Send(string eventName, string levelName, IDictionary<string, object> eventData)
        {
            string data = eventData != null ? string.Join(", ", eventData.Select(kv => kv.Key + "=" + kv.Value)) : "";
            Debug.Log("[Analytics] " + eventName + " " + levelName + (data.Length > 0 ? " {" + data + "}" : ""));
            return AnalyticsResult.Ok;
        }

        public static AnalyticsResult LevelStart(string name, IDictionary<string, object> eventData = null)
        {
            return Send("level_start", name, eventData);
        }

        public static AnalyticsResult LevelFail(string name, IDictionary<string, object> eventData = null)
        {
            return Send("level_fail", name, eventData);
        }

        public static AnalyticsResult LevelQuit(string name, IDictionary<string, object> eventData = null)
        {
            return Send("level_quit", name, eventData);
        }

        public static AnalyticsResult LevelComplete(string name, IDictionary<string, object> eventData = null)
        {
            return Send("level_complete", name, eventData);
        }
    }
}
