// Stands in for the Facebook SDK for Unity (Facebook.Unity): app events are logged, nothing is sent.
using System.Collections.Generic;
using System.Linq;

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public static class AppEventName
    {
        public const string Purchased = "fb_mobile_purchase";
    }

    public static class FB
    {
        public static bool IsInitialized { get; private set; }

        public static void Init(InitDelegate onInitComplete = null, HideUnityDelegate onHideUnity = null, string authResponse = null)
        {
            IsInitialized = true;
            UnityEngine.Debug.Log("[Facebook] Init");
            // The callback runs before Init returns, while the Facebook SDK calls it later, once
            // set up. onHideUnity is never called here.
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
            UnityEngine.Debug.Log("[Facebook] ActivateApp");
        }

        public static void LogAppEvent(string logEvent, float? valueToSum = null, Dictionary<string, object> parameters = null)
        {
            string text = "[Facebook] LogAppEvent " + logEvent;
            if (valueToSum.HasValue)
            {
                text += " value=" + valueToSum.Value;
            }
            if (parameters != null)
            {
                text += " {" + string.Join(", ", parameters.Select(p => p.Key + "=" + p.Value)) + "}";
            }
            UnityEngine.Debug.Log(text);
        }
    }
}
