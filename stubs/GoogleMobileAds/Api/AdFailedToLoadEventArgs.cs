// Stand-in for the Google Mobile Ads SDK's AdFailedToLoadEventArgs: why an ad did not load.
using System;

namespace GoogleMobileAds.Api
{
    /// <summary>Arguments of OnAdFailedToLoad (never raised by the stand-in, which always loads).</summary>
    public class AdFailedToLoadEventArgs : EventArgs
    {
        public string Message { get; set; }
    }
}
