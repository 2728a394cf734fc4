// Stands in for the Unity IAP receipt-key classes generated per project (GooglePlayTangle, AppleTangle): no key, as the billing stand-in issues no store receipt.
namespace UnityEngine.Purchasing.Security
{
    public class GooglePlayTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }

    public class AppleTangle
    {
        public static byte[] Data()
        {
            return new byte[0];
        }
    }
}
