// Stand-in for the Google Mobile Ads SDK's MobileAdsEventExecutor (GoogleMobileAds.Common): the
// stand-in has no other thread, so an action is run at once.
using System;

namespace GoogleMobileAds.Common
{
    /// <summary>Runs ad callbacks on the game's thread.</summary>
    public static class MobileAdsEventExecutor
    {
        public static void ExecuteInUpdate(Action action)
        {
            action?.Invoke();
        }
    }
}
