/*
 * Holds a three-state flag, FALSE (0), TRUE (1) or UNKNOWN (2), which a bool cannot express.
 */
namespace Tapdaq
{
    public enum TDStatus
    {
        FALSE,
        TRUE,
        UNKNOWN
    }
}
