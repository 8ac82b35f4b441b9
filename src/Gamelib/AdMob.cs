using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using GoogleMobileAds.Api;

namespace Gamelib
{
    public class AdMob : MonoBehaviour
    {
        public string m_ANDAppID = "YOUR_ANDROID_ADMOB_APP_ID";
        public string m_IOSAppID = "YOUR_IOS_ADMOB_APP_ID";

        public string m_ANDBannerID = "YOUR_ANDROID_BANNER_AD_UNIT_ID";
        public string m_IOSBannerID = "YOUR_IOS_BANNER_AD_UNIT_ID";

        BannerView m_BannerView;
        bool m_BannerLoaded = false;
        bool m_BannerVisible = false;

        int m_BannerNoFillCountDown = 4;

        public delegate void OnResult();

        public string m_ANDInterstitialAdID = "ca-app-pub-3940256099942544/1033173712";
        public string m_IOSInterstitialAdID = "YOUR_IOS_INTERSTITIAL_AD_UNIT_ID";

        InterstitialAd m_InterstitialAd = null;
        int m_InterstitialState = 0;

        public string m_ANDRewardAdID = "YOUR_ANDROID_REWARDED_AD_UNIT_ID";
        public string m_IOSRewardAdID = "YOUR_IOS_REWARDED_AD_UNIT_ID";

        RewardBasedVideoAd m_RewardBasedVideo = null;
        int m_RewardBasedVideoState = 0;

        public delegate void OnRewardResult(int state);

        void Start()
        {
            string appId = string.Empty;
            #if UNITY_ANDROID
            appId = m_ANDAppID;
            #elif UNITY_IPHONE
			    appId = m_IOSAppID;
            #else
			    appId = "unexpected_platform";
            #endif
            MobileAds.Initialize (appId); 
        }

        public bool IsBannerAvaliable (){
            return (m_BannerNoFillCountDown>0)?true:false;
        }

        public void ShowBannerAds ()
        {
        }

        public void HideBannerAds()
        {
            if (!m_BannerVisible)
                return;
            
            m_BannerVisible = false;
            if (m_BannerLoaded){
                m_BannerView.Hide();
            }
        }

        void InitBanner()
        {
#if UNITY_ANDROID
        string adUnitId = m_ANDBannerID;
		#elif UNITY_IPHONE
        string adUnitId = m_IOSBannerID;
        #else
        string adUnitId = "unexpected_platform";
        #endif

            // Create a 320x50 banner at the top of the screen.
            m_BannerView = new BannerView(adUnitId, AdSize.Banner, AdPosition.Top);

            // Called when an ad request has successfully loaded.
            m_BannerView.OnAdLoaded += (object sender, EventArgs args) => {
                m_BannerLoaded = true;
                if ( m_BannerVisible )
                    m_BannerView.Show();
            };

            m_BannerView.OnAdFailedToLoad += (object sender, AdFailedToLoadEventArgs args) => {
                m_BannerNoFillCountDown--;
                if (m_BannerNoFillCountDown>0)
                    StartCoroutine(AdViewReload(5.0f));
            };

            AdRequest request = new AdRequest.Builder().Build();
            m_BannerView.LoadAd(request);
        }

        IEnumerator AdViewReload(float delay)
        {
            yield return new WaitForSeconds(delay);
            AdRequest request = new AdRequest.Builder().Build();
            m_BannerView.LoadAd(request);
        }

        public IEnumerator ShowInterstitialAdCoroutine (float timeout = 5f,OnResult callback = null)
        {
            if ( m_InterstitialAd == null || m_InterstitialState == 2 ){
                if ( m_InterstitialAd != null )
                    m_InterstitialAd.Destroy();
                m_InterstitialState = 0;
                InitInterstitialAd();
            }

            float t = Time.realtimeSinceStartup;
            while (m_InterstitialState == 0) {
                if ((Time.realtimeSinceStartup - t)>= timeout)
                    yield break;
                yield return null;
            }

            m_InterstitialState = 1;

            m_InterstitialAd.Show ();
            if (callback != null)
                callback();
        }

        private void InitInterstitialAd() {
#if UNITY_ANDROID
        string adUnitId = m_ANDInterstitialAdID;
#elif UNITY_IPHONE
        string adUnitId = m_IOSInterstitialAdID;
#else
        string adUnitId = "unexpected_platform";
#endif

            m_InterstitialAd = new InterstitialAd (adUnitId);
            // Load an interstitial ad
            AdRequest request = new AdRequest.Builder().Build();

            // Called when the user returns from the app after an ad click.
            m_InterstitialAd.OnAdClosed += (object sender, EventArgs args) =>
            {
                m_InterstitialState = 2;
            };

            // Called when an ad request has successfully loaded.
            m_InterstitialAd.OnAdLoaded += (object sender, EventArgs args) => {
                m_InterstitialState = 1;
            };

            m_InterstitialAd.OnAdFailedToLoad += (object sender, AdFailedToLoadEventArgs args) => {
                StartCoroutine(InterstitialAdReload(5.0f));
            };

            m_InterstitialAd.LoadAd(request);
        }

        IEnumerator InterstitialAdReload(float delay)
        {
            yield return new WaitForSeconds(delay);
            AdRequest request = new AdRequest.Builder().Build();
            m_InterstitialAd.LoadAd(request);

        }

        public IEnumerator RequestRewardedVideo(float timeout,OnRewardResult callback)
        {
            if ( m_RewardBasedVideo == null )
                InitRewardedVideo();
            else if ( m_RewardBasedVideoState != 0 && m_RewardBasedVideoState != 1 ){
                m_RewardBasedVideoState = 0;
                StartCoroutine(RewardReload(0f));
            }
            float t = Time.realtimeSinceStartup;
            while (m_RewardBasedVideoState == 0) {
                if ((Time.realtimeSinceStartup - t)>= timeout){
                    if (callback != null)
                        callback(-1);
                    yield break;
                }
                yield return null;
            }

            if (m_RewardBasedVideoState == -2){
                if (callback != null)
                    callback(-2);
                yield break;
            }

            m_RewardBasedVideoState = 1;


            m_RewardBasedVideo.Show ();

            while ( m_RewardBasedVideoState == 1){
                yield return null;
            }

            if (callback != null)
                callback(m_RewardBasedVideoState);
        }


        private void InitRewardedVideo()
        {
            m_RewardBasedVideo = RewardBasedVideoAd.Instance;

                m_RewardBasedVideo.OnAdClosed += (object sender, EventArgs args) =>
                {
                    m_RewardBasedVideoState = -1;
                };

                m_RewardBasedVideo.OnAdRewarded += (object sender, Reward args) => 
                {
                    m_RewardBasedVideoState = 2;
                };
                
                m_RewardBasedVideo.OnAdLoaded += (object sender, EventArgs args) =>
                {
                    m_RewardBasedVideoState = 1;
                };

                m_RewardBasedVideo.OnAdFailedToLoad += (object sender, AdFailedToLoadEventArgs args) => {
                    m_RewardBasedVideoState = -2;
                };

            StartCoroutine(RewardReload(0f));
        }

        IEnumerator RewardReload(float delay)
        {
            yield return new WaitForSeconds(delay);

        #if UNITY_ANDROID
        string adUnitId = m_ANDRewardAdID;
#elif UNITY_IPHONE
        string adUnitId = m_IOSRewardAdID;
#else
        string adUnitId = "unexpected_platform";
 #endif
            AdRequest request = new AdRequest.Builder().Build();
            m_RewardBasedVideo.LoadAd(request, adUnitId);
        }
    }
}
