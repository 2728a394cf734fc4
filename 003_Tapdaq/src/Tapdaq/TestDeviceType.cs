/*
 * Picks the test device platform, Android (0) or iOS (1).
 */
namespace Tapdaq
{
    public enum TestDeviceType
    {
        Android,
        iOS
    }
}
