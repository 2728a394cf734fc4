/*
 * Lists log severities from debug to error in lowercase names, so ToString yields lowercase words.
 */
namespace Tapdaq
{
    public enum TDLogSeverity
    {
        debug,
        warning,
        error
    }
}
