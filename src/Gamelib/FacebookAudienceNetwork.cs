/*
 * Shows Audience Network ads: one banner AdView and one interstitial, both created with the
 * Android placement ID fields. The banner is built and loaded by InitAdview. It appears on load
 * only if it is flagged visible, and it is reloaded 10 seconds after a failure. HideBannerAds
 * disposes a loaded banner. ShowInterstitialAdCoroutine creates an interstitial on demand, waits
 * until it has loaded, shows it, then drops the reference so the next call builds a fresh one.
 * Failed interstitial loads retry after 2 seconds.
 */
using UnityEngine;
using System.Collections;
using AudienceNetwork;

namespace Gamelib
{
	/// <summary>
	/// Facebookオーディエンスネットワーク広告
	/// </summary>
	public
	class FacebookAudienceNetwork : MonoBehaviour {
	
		/// <summary>
		/// These are inspector-set placement IDs. Of the four, only the Android fields are read by
		/// the init methods here.
		/// </summary>
		public string m_ANDBannerID 					= "YOUR_ANDROID_BANNER_PLACEMENT_ID";
		public string m_IOSBannerID 					= "YOUR_IOS_BANNER_PLACEMENT_ID";
		public string m_ANDInterstitialAdID 			= "YOUR_ANDROID_INTERSTITIAL_PLACEMENT_ID";
		public string m_IOSInterstitialAdID 			= "YOUR_IOS_INTERSTITIAL_PLACEMENT_ID";
		
		private AdView m_AdView							= null;
		private bool m_AdViewLoaded						= false;
		private bool m_AdViewVisible					= false;

		private InterstitialAd m_InterstitialAd			= null;
		private bool m_InterstitialAdLoaded				= false;

		public
		void ShowBannerAds()
		{
		}

		public
		void HideBannerAds()
		{
			// Clearing the visible flag also stops AdViewDidLoad from showing a banner that
			// finishes loading later. Only a loaded view is disposed.
			if (!m_AdViewVisible)
				return;
			
			m_AdViewVisible = false;
			
			if (m_AdViewLoaded)
			{
				m_AdView.Dispose();
				m_AdView = null;
				m_AdViewLoaded = false;
			}
		}

		private
		void InitAdview()
		{
			string ID = m_ANDBannerID;

			// Requests a 50-pixel-high banner and ties its callbacks to this GameObject.
			m_AdView = new AdView(ID, AdSize.BANNER_HEIGHT_50);
			m_AdView.Register(gameObject);

			// Set delegates to get notified on results.
			m_AdView.AdViewDidLoad = AdViewDidLoad;
			// After a failed load, the same AdView reloads 10 seconds later through a coroutine on
			// this component.
			m_AdView.AdViewDidFailWithError = delegate(string error) {
				StartCoroutine(AdViewReload(10.0f));
			};
			m_AdView.AdViewWillLogImpression = delegate() {
			};
			m_AdView.AdViewDidClick = delegate() {
			};

			// Initiate a request to load an ad.
			m_AdView.LoadAd();
		}

		private
		IEnumerator AdViewReload(float delay)
		{
			yield return new WaitForSeconds(delay);
			m_AdView.LoadAd();
		}

		private
		void AdViewDidLoad()
		{
			m_AdViewLoaded = true;

			// The visible flag decides whether a banner that has just loaded appears at once.
			if(m_AdViewVisible == true)
			{
				m_AdView.Show();
			}
		}

		public delegate void OnResult();
		/// <summary>
		/// The timeout is in real seconds. On timeout the coroutine ends without calling back but
		/// leaves the ad loading, so a later call reuses it. For example, with timeout 5 and a load
		/// at 3 seconds, the ad shows at about 3 seconds and then callback runs.
		/// </summary>
		public
		 IEnumerator ShowInterstitialAdCoroutine(float timeout=5.0f,OnResult callback = null)
		{
			if (m_InterstitialAd == null)
			{
				InitInterstitialAd();
			}

			float t = Time.realtimeSinceStartup;
			while(!m_InterstitialAdLoaded)
			{
				if(Time.realtimeSinceStartup - t >= timeout)
				{
					yield break;
				}

				// Checks the loaded flag once per frame.
				yield return null;
			}
			m_InterstitialAd.Show();
			// Clearing the reference makes the next call create and load a new interstitial.
			m_InterstitialAd = null;
			m_InterstitialAdLoaded = false;

			if(callback != null)
				callback();
		}
		private
		void InitInterstitialAd()
		{
			string ID = m_ANDInterstitialAdID;
			
			m_InterstitialAd = new InterstitialAd(ID);
			m_InterstitialAd.Register(gameObject);
			
			// Set delegates to get notified on results.
			m_InterstitialAdLoaded = false;
			m_InterstitialAd.InterstitialAdDidLoad = delegate() {
				m_InterstitialAdLoaded = true;
			};
			m_InterstitialAd.InterstitialAdDidFailWithError = delegate(string error) {
				// A failed load retries on the same instance after 2 seconds.
				StartCoroutine(InterstitialAdReload(2.0f));
			};
			m_InterstitialAd.InterstitialAdWillLogImpression = delegate() {
			};
			m_InterstitialAd.InterstitialAdDidClick = delegate() {
			};
			
			// Initiate a request to load an ad.
			m_InterstitialAd.LoadAd();
		
	
		}
		
		private
		IEnumerator InterstitialAdReload(float delay)
		{
			yield return new WaitForSeconds(delay);
			m_InterstitialAd.LoadAd();
		}
	}
}
