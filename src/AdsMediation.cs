/*
 * Chooses an ad network and runs its coroutine for interstitial and rewarded video ads. When the
 * UnityAd_Proportion environment value is nonzero, Unity Ads is always chosen; otherwise the
 * network is random. Callbacks from the network coroutines write into m_InterStitialType and
 * m_RewardedVideoAdsFinish, which the coroutines then test. Callers read the reward outcome
 * through RewardedVideoAdsFinish after the rewarded coroutine ends.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Gamelib;

public class AdsMediation : MonoBehaviour
{
    /// <summary>
    /// The numeric values matter: ADMOB 0, UNITY 1 and FACEBOOK 2 are compared with ints and picked
    /// by Random.Range(0, 3).
    /// </summary>
    enum AdsNetworkType
    {
        ADMOB,
        UNITY,
        FACEBOOK,
    }

    /// <summary>
    /// UNITY 0 and ADMOB 1, picked by Random.Range(0, 2).
    /// </summary>
    enum RewardAdsNetworkType
    {
        UNITY,
        ADMOB,
    }

    FacebookAudienceNetwork m_FaceboookAudienceNetwork;
    AdMob m_AdMob;
    UnityAds m_UnityADS;

    int m_BannerType;
    int m_InterStitialType;
    int m_RewardAdsType;
    float m_RewardedVideoAdsTime;

    /// <summary>
    /// 0 while a rewarded video is pending; otherwise the state reported by the network callback,
    /// adjusted below.
    /// </summary>
    int m_RewardedVideoAdsFinish;

    void Awake()
    {
        m_FaceboookAudienceNetwork = GetComponent<FacebookAudienceNetwork>();
        m_UnityADS = GetComponent<UnityAds>();
        m_AdMob = GetComponent<AdMob>();
    }

    public bool m_UnityAdsFirst
    {
        get {
            return GameMain.Instance.GetEnvironmentValue((int)EnvironmentValue.UnityAd_Proportion) != 0 ? true : false;
        }
    }

    public void ShowBannerAds()
    {
    }

    public void HideBannerAds()
    {
        if (m_BannerType == (int)AdsNetworkType.FACEBOOK)
        {
            m_FaceboookAudienceNetwork.HideBannerAds();
        }
        else if (m_BannerType == (int)AdsNetworkType.ADMOB)
        {
            m_AdMob.HideBannerAds();        
        }
    }

    public void DestroyBannerAds()
    {
        HideBannerAds();
    }

    /// <summary>
    /// m_InterStitialType stays -1 unless the chosen network's callback runs. That callback also
    /// resets the front_ads_playtime preference and stores the enum value of its network.
    /// </summary>
    public IEnumerator ShowInterstitialAdCoroutine()
    {
        int InterStitialType = m_UnityAdsFirst ? (int)AdsNetworkType.UNITY : UnityEngine.Random.Range(0, 3);
        m_InterStitialType = -1;

        if (InterStitialType == (int)AdsNetworkType.UNITY)
        {
            yield return StartCoroutine (m_UnityADS.RequestRewardedVideo("video", 5.0f, (state) => {
                LocalPrefs.SetInt("front_ads_playtime", 0);
                m_InterStitialType = 1;
            }));
        }

        if (InterStitialType == (int)AdsNetworkType.ADMOB)
        {
            yield return StartCoroutine (m_AdMob.ShowInterstitialAdCoroutine(5.0f, () => {
                LocalPrefs.SetInt("front_ads_playtime", 0);
                m_InterStitialType = 0;
            }));
        }

        if (InterStitialType == (int)AdsNetworkType.FACEBOOK)
        {
            yield return StartCoroutine (m_FaceboookAudienceNetwork.ShowInterstitialAdCoroutine(5.0f, () => {
                LocalPrefs.SetInt("front_ads_playtime", 0);
                m_InterStitialType = 2;
            }));
        }
    }

    public int RewardedVideoAdsFinish {
        get {
            return m_RewardedVideoAdsFinish;
        }
    }

    public IEnumerator ShowRewardedVideoAdsCoroutine(bool fromgame)
    {
        // From a game, an interstitial is tried first. If its callback ran, no rewarded video is
        // shown; otherwise Unity Ads is used.
        if (fromgame)
        {
            yield return StartCoroutine(ShowInterstitialAdCoroutine());
            if (m_InterStitialType != -1)
            {
                yield break;
            }
            m_RewardAdsType = (int)RewardAdsNetworkType.UNITY;
        }
        else
        {
            m_RewardAdsType = m_UnityAdsFirst ? (int)RewardAdsNetworkType.UNITY : UnityEngine.Random.Range(0, 2);
        }

        if (m_RewardAdsType == (int)RewardAdsNetworkType.ADMOB)
        {
            m_RewardedVideoAdsFinish = 0;
            m_RewardedVideoAdsTime = Time.realtimeSinceStartup;
            yield return StartCoroutine (m_AdMob.RequestRewardedVideo(10.0f, (state) => {
                m_RewardedVideoAdsFinish = state;
            }));

            // Polled once per frame until a callback stores a nonzero state. An AdMob state of -2
            // becomes -1 and the flow falls through to the Unity block below. Any other outcome
            // reached 15 s or more after the request counts as 1.
            while (m_RewardedVideoAdsFinish == 0)
            {
                yield return null;
            }
            if (m_RewardedVideoAdsFinish == -2) 
            {
                m_RewardedVideoAdsFinish = -1;
                m_RewardAdsType = (int)RewardAdsNetworkType.UNITY;
            } 
            else if (Time.realtimeSinceStartup - m_RewardedVideoAdsTime >= 15.0f) 
            {
                m_RewardedVideoAdsFinish = 1;
            }
        }

        if (m_RewardAdsType == (int)RewardAdsNetworkType.UNITY)
        {
            m_RewardedVideoAdsFinish = 0;
            m_RewardedVideoAdsTime = Time.realtimeSinceStartup;
            yield return StartCoroutine (m_UnityADS.RequestRewardedVideo(fromgame ? "video" : "rewardedVideo", 10.0f, (state) => {
                m_RewardedVideoAdsFinish = state;
            }));
            while (m_RewardedVideoAdsFinish == 0)
            {
                yield return null;
            }
            // The same 15 s rule applies to Unity Ads, with no further fallback.
            if (Time.realtimeSinceStartup - m_RewardedVideoAdsTime >= 15.0f)
            {
                m_RewardedVideoAdsFinish = 1;
            }
        }
        yield break;
    }
}
