/*
 * Sets screen orientation to portrait, landscape or universal; the names are lowercase, as
 * ToString returns them.
 */
namespace Tapdaq
{
    public enum TDOrientation
    {
        portrait,
        landscape,
        universal
    }
}
