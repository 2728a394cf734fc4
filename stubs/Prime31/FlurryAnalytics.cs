// Stands in for Prime31's Flurry analytics plugin (Prime31.FlurryAnalytics): the session and events are logged, nothing is sent.
using System.Collections.Generic;
using System.Linq;

namespace Prime31
{
    public static class FlurryAnalytics
    {
        public static void startSession(string apiKey, bool reportLocation)
        {
            UnityEngine.Debug.Log("[Flurry] startSession");
        }

        public static void setUserID(string userId)
        {
            UnityEngine.Debug.Log("[Flurry] setUserID " + userId);
        }

        public static void logEvent(string eventName, Dictionary<string, string> parameters)
        {
            string text = "[Flurry] logEvent " + eventName;
            if (parameters != null)
            {
                text += " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}";
            }
            UnityEngine.Debug.Log(text);
        }
    }
}
