// Stand-in for the Google Mobile Ads SDK's MobileAds and InitializationStatus: no network,
// Initialize reports back at once.
using System;

namespace GoogleMobileAds.Api
{
    /// <summary>The state handed to the Initialize callback; the stand-in is always ready.</summary>
    public class InitializationStatus
    {
    }

    /// <summary>Entry point of the ad service.</summary>
    public static class MobileAds
    {
        /// <summary>Calls the callback at once with an init status.</summary>
        public static void Initialize(Action<InitializationStatus> initCompleteAction)
        {
            initCompleteAction?.Invoke(new InitializationStatus());
        }
    }
}
