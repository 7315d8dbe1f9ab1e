namespace GoogleMobileAds.Common
{
    using System;
    using GoogleMobileAds.Api;

    // Defines the client side interface for AdLoader class.
    public interface IAdLoaderClient
    {
        // Event fired when Ad loader fails to load an ad.
        event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

        // Event fired when a native custom template Ad is loaded.
        event EventHandler<CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;

        // Loads a native ad.
        void LoadAd(AdRequest request);
    }
}
