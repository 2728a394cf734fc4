/*
 * Lists mediation adapters in alphabetical order from AdColony to ZPlay; each value's number
 * follows its position, so inserting a name renumbers every later adapter.
 */
namespace Tapdaq
{
    public enum TapdaqAdapter
    {
        AdColonyAdapter,
        AdMobAdapter,
        AppLovinAdapter,
        ChartboostAdapter,
        FANAdapter,
        HyprMXAdapter,
        InMobiAdapter,
        IronSourceAdapter,
        KiipAdapter,
        MoPubAdapter,
        ReceptivAdapter,
        TapjoyAdapter,
        UnityAdsAdapter,
        VungleAdapter,
        YouAppiAdapter,
        ZPlayAdapter
    }

}
