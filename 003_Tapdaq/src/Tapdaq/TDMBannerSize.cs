/*
 * Lists banner sizes: standard, large, medium, full, leaderboard, and smart sizes for portrait and
 * landscape.
 */
namespace Tapdaq
{
    public enum TDMBannerSize
    {
        TDMBannerStandard,
        TDMBannerLarge,
        TDMBannerMedium,
        TDMBannerFull,
        TDMBannerLeaderboard,
        TDMBannerSmartPortrait,
        TDMBannerSmartLandscape
    }

}
