// Stands in for the Google Play Games plugin (GooglePlayGames): activating it leaves UnityEngine.Social on its local platform, which signs a local user in and keeps scores and progress in memory.
using GooglePlayGames.BasicApi;

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}

namespace GooglePlayGames
{
    public class PlayGamesPlatform
    {
        /// <summary>The built configuration carries no settings, so there is nothing to keep.</summary>
        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
        }

        /// <summary>
        /// The callers reach the platform only through UnityEngine.Social, whose default local platform already
        /// answers as this plugin would (sign-in succeeds, scores and progress kept in memory, UIs logged).
        /// </summary>
        public static void Activate()
        {
            UnityEngine.Debug.Log("[PlayGames] activated");
        }
    }
}
