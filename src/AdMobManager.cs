using GoogleMobileAds.Api;
using System;
using UnityEngine;

public class AdMobManager : MonoBehaviour
{
    BannerView bannerView;

    InterstitialAd interstitial;

    public static AdMobManager Instance { get; internal set; }

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        MobileAds.Initialize((InitializationStatus status) =>
        {
        });
    }

    public void RequestBanner()
    {
        #if UNITY_ANDROID
        string adUnitId = "unexpected_platform";
        #elif UNITY_IPHONE
        string adUnitId = "unexpected_platform";
        #else
        string adUnitId = "unexpected_platform";
        #endif

        if (bannerView != null)
        {
            bannerView.Destroy();
        }
        bannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Top);

        AdRequest request = new AdRequest.Builder().Build();

        bannerView.LoadAd(request);
    }

    public void RequestInterstitial()
    {
        if(interstitial != null)
        {
            return;
        }

        #if UNITY_ANDROID
        string adUnitId = "unexpected_platform";
        #elif UNITY_IPHONE
        string adUnitId = "unexpected_platform";
        #else
        string adUnitId = "unexpected_platform";
        #endif

        // Initialize an InterstitialAd.
        this.interstitial = new InterstitialAd(adUnitId);

        // Called when an ad request has successfully loaded.
        this.interstitial.OnAdLoaded += HandleOnAdLoaded;
        // Called when an ad request failed to load.
        this.interstitial.OnAdFailedToLoad += HandleOnAdFailedToLoad;
        // Called when an ad is shown.
        this.interstitial.OnAdOpening += HandleOnAdOpened;
        // Called when the ad is closed.
        this.interstitial.OnAdClosed += HandleOnAdClosed;
        // Called when the ad click caused the user to leave the application.
        this.interstitial.OnAdLeavingApplication += HandleOnAdLeavingApplication;

        // Create an empty ad request.
        AdRequest request = new AdRequest.Builder().Build();
        // Load the interstitial with the request.
        this.interstitial.LoadAd(request);
    }

    public void HandleOnAdLoaded(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdLoaded event received");
    }

    public void HandleOnAdFailedToLoad(object sender, AdFailedToLoadEventArgs args)
    {
        MonoBehaviour.print("HandleFailedToReceiveAd event received with message: " + args.Message);
        DisposeInterstitial();
    }

    public void HandleOnAdOpened(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdOpened event received");
    }

    public void HandleOnAdClosed(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdClosed event received");
        DisposeInterstitial();
    }

    public void HandleOnAdLeavingApplication(object sender, EventArgs args)
    {
        MonoBehaviour.print("HandleAdLeavingApplication event received");
    }

    private bool m_interstitialShown;
    void Update()
    {
        if(interstitial != null && interstitial.IsLoaded() && !m_interstitialShown)
        {
            m_interstitialShown = true;
            interstitial.Show();
        }
    }

    private void DisposeInterstitial()
    {
        if(interstitial != null)
        {
            interstitial.Destroy();
            interstitial = null;
        }

        m_interstitialShown = false;
    }
}
