// The game's entry to achievements: Init at start (before sign-in), CheckAchievements after a win.
public static class FAchievementHandler
{
    public static void Init()
    {
        FAchievementManager.Init();
    }

    public static void CheckAchievements()
    {
        FAchievementManager.SyncAchievements();
    }
}
