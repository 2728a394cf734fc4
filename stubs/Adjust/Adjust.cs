// Stands in for the Adjust attribution SDK (com.adjust.sdk): the start and tracked events are logged, nothing is sent.
namespace com.adjust.sdk
{
    public enum AdjustEnvironment
    {
        Production
    }

    public enum AdjustLogLevel
    {
        Suppress
    }

    public class AdjustConfig
    {
        public string AppToken { get; private set; }
        public AdjustEnvironment Environment { get; private set; }
        public bool AllowSuppressLogLevel { get; private set; }
        public AdjustLogLevel LogLevel { get; private set; }

        public AdjustConfig(string appToken, AdjustEnvironment environment, bool allowSuppressLogLevel)
        {
            AppToken = appToken;
            Environment = environment;
            AllowSuppressLogLevel = allowSuppressLogLevel;
        }

        public void setLogLevel(AdjustLogLevel logLevel)
        {
            // The level is kept but nothing here reads it, while the Adjust SDK applies it to its
            // own log output.
            LogLevel = logLevel;
        }
    }

    public class AdjustEvent
    {
        public string EventToken { get; private set; }
        public double? Revenue { get; private set; }
        public string Currency { get; private set; }
        public string Receipt { get; private set; }
        public string TransactionId { get; private set; }

        public AdjustEvent(string eventToken)
        {
            EventToken = eventToken;
        }

        public void setRevenue(double amount, string currency)
        {
            Revenue = amount;
            Currency = currency;
        }

        public void setReceipt(string receipt, string transactionId)
        {
            Receipt = receipt;
            TransactionId = transactionId;
        }
    }

    public static class Adjust
    {
        public static void start(AdjustConfig config)
        {
            UnityEngine.Debug.Log("[Adjust] start app token " + config.AppToken + " (" + config.Environment + ")");
        }

        public static void trackEvent(AdjustEvent adjustEvent)
        {
            string text = "[Adjust] trackEvent " + adjustEvent.EventToken;
            if (adjustEvent.Revenue.HasValue)
            {
                text += " revenue " + adjustEvent.Revenue.Value + " " + adjustEvent.Currency;
            }
            if (adjustEvent.TransactionId != null)
            {
                text += " transaction " + adjustEvent.TransactionId;
            }
            UnityEngine.Debug.Log(text);
        }
    }
}
