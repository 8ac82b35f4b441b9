// Stand-in for Facebook Audience Network's AdView and InterstitialAd (namespace AudienceNetwork),
// beside the bridge delegates of src/AudienceNetwork: every load answers through the
// ...DidFailWithError delegate that no ad was loaded; nothing is shown.
using System;
using UnityEngine;

namespace AudienceNetwork
{
	public class AdView : IDisposable
	{
		public FBAdViewBridgeCallback AdViewDidLoad { get; set; }
		public FBAdViewBridgeCallback AdViewWillLogImpression { get; set; }
		public FBAdViewBridgeErrorCallback AdViewDidFailWithError { get; set; }
		public FBAdViewBridgeCallback AdViewDidClick { get; set; }

		public string PlacementId { get; private set; }
		public AdSize Size { get; private set; }
		private GameObject m_Owner;

		public AdView(string placementId, AdSize size)
		{
			PlacementId = placementId;
			Size = size;
		}

		public void Register(GameObject gameObject)
		{
			m_Owner = gameObject;
		}

		public void LoadAd()
		{
			// The failure callback runs synchronously inside LoadAd, before it returns, and
			// AdViewDidLoad is never called; the real SDK reports load results later from native
			// code. InterstitialAd.LoadAd does the same.
			if (AdViewDidFailWithError != null)
				AdViewDidFailWithError("No fill");
		}

		public bool Show()
		{
			return false;
		}

		public void Dispose()
		{
			m_Owner = null;
		}
	}

	public class InterstitialAd : IDisposable
	{
		public FBInterstitialAdBridgeCallback InterstitialAdDidLoad { get; set; }
		public FBInterstitialAdBridgeCallback InterstitialAdWillLogImpression { get; set; }
		public FBInterstitialAdBridgeErrorCallback InterstitialAdDidFailWithError { get; set; }
		public FBInterstitialAdBridgeCallback InterstitialAdDidClick { get; set; }

		public string PlacementId { get; private set; }
		private GameObject m_Owner;

		public InterstitialAd(string placementId)
		{
			PlacementId = placementId;
		}

		public void Register(GameObject gameObject)
		{
			m_Owner = gameObject;
		}

		public void LoadAd()
		{
			if (InterstitialAdDidFailWithError != null)
				InterstitialAdDidFailWithError("No fill");
		}

		public bool Show()
		{
			return false;
		}

		public void Dispose()
		{
			m_Owner = null;
		}
	}
}
