// Stand-in for the Google Mobile Ads SDK's GoogleMobileAds.Common namespace: LevelManager imports it
// but calls nothing in it.
namespace GoogleMobileAds.Common
{
    /// <summary>Keeps the namespace in the library; nothing calls it.</summary>
    public static class MobileAdsEventExecutor
    {
    }
}
