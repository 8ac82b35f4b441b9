/*
 * Loader client contract: LoadAd takes an AdRequest, and results are reported through the custom
 * native template loaded event or the failure event.
 */
using System;
using UnityEngine;
using GoogleMobileAds.Api;

namespace GoogleMobileAds.Common
{
    public interface IAdLoaderClient
    {
        // Native Custom Template
        event EventHandler<GoogleMobileAds.Api.CustomNativeEventArgs> OnCustomNativeTemplateAdLoaded;
        event EventHandler<GoogleMobileAds.Api.AdFailedToLoadEventArgs> OnAdFailedToLoad;
        void LoadAd(AdRequest request);
    }
}
