// Stand-in for the Google Mobile Ads SDK's InterstitialAd: loads at once, Show raises
// OnAdOpening then OnAdClosed. No network, nothing is drawn.
using System;

namespace GoogleMobileAds.Api
{
    /// <summary>A full-screen ad.</summary>
    public class InterstitialAd
    {
        private bool m_loaded;
        private bool m_destroyed;

        public event EventHandler<EventArgs> OnAdLoaded;
        public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
        public event EventHandler<EventArgs> OnAdOpening;
        public event EventHandler<EventArgs> OnAdClosed;
        public event EventHandler<EventArgs> OnAdLeavingApplication;

        public InterstitialAd(string adUnitId)
        {
        }

        /// <summary>Loads the ad at once and raises OnAdLoaded.</summary>
        public void LoadAd(AdRequest request)
        {
            if (m_destroyed)
            {
                return;
            }
            m_loaded = true;
            OnAdLoaded?.Invoke(this, EventArgs.Empty);
        }

        public bool IsLoaded()
        {
            return m_loaded && !m_destroyed;
        }

        /// <summary>Shows a loaded ad: raises OnAdOpening, then OnAdClosed; the ad is used up.</summary>
        public void Show()
        {
            if (!IsLoaded())
            {
                return;
            }
            m_loaded = false;
            OnAdOpening?.Invoke(this, EventArgs.Empty);
            OnAdClosed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>Releases the ad; it raises no more events.</summary>
        public void Destroy()
        {
            m_destroyed = true;
            m_loaded = false;
            OnAdLoaded = null;
            OnAdFailedToLoad = null;
            OnAdOpening = null;
            OnAdClosed = null;
            OnAdLeavingApplication = null;
        }
    }
}
