/*
 * Places a banner at the bottom (0, the default) or at the top.
 */
namespace Tapdaq
{
    public enum TDBannerPosition
    {
        Bottom,
        Top
    }
}
