// Stand-in for the Google Mobile Ads SDK's BannerView: a banner that loads at once (OnAdLoaded).
using System;

namespace GoogleMobileAds.Api
{
    /// <summary>A banner ad at a fixed place on the screen.</summary>
    public class BannerView
    {
        public event EventHandler<EventArgs> OnAdLoaded;

        public BannerView(string adUnitId, AdSize adSize, AdPosition position)
        {
        }

        /// <summary>Loads the banner at once and raises OnAdLoaded.</summary>
        public void LoadAd(AdRequest request)
        {
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Releases the banner; it raises no more events.</summary>
        public void Destroy()
        {
            OnAdLoaded = null;
        }
    }
}
