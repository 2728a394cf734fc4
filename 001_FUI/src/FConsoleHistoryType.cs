/** Kind of a console history line; FConsoleHistoryItem colours it by this */
public enum FConsoleHistoryType
{
    Command,
    CommandSaved,
    CommandOutput,
    CommandWarning,
    CommandError,
}
