/*
 * Watches of data files for live reloading. No watch is started in this build (nothing creates
 * one), so shutting down at exit has nothing to stop.
 */
public static class FFileWatcher
{
    public static void Shutdown()
    {
    }
}
