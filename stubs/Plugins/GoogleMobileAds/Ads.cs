// Stand-in for the Google Mobile Ads SDK's ad objects (BannerView, InterstitialAd,
// RewardBasedVideoAd): every load raises OnAdFailedToLoad ("No fill"); nothing is shown.
using System;

namespace GoogleMobileAds.Api
{
	public class BannerView
	{
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;

		public string AdUnitId { get; private set; }
		public bool Visible { get; private set; }

		public BannerView(string adUnitId, AdSize adSize, AdPosition position)
		{
			AdUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request)
		{
			// OnAdFailedToLoad is raised synchronously within LoadAd, so a handler added after the
			// call never hears it. The real SDK answers later, and OnAdLoaded is never raised
			// here.
			NoFill.Report(this, OnAdFailedToLoad);
		}

		public void Show()
		{
			Visible = true;
		}

		public void Hide()
		{
			Visible = false;
		}
	}

	public class InterstitialAd
	{
		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdClosed;

		public string AdUnitId { get; private set; }

		public InterstitialAd(string adUnitId)
		{
			AdUnitId = adUnitId;
		}

		public void LoadAd(AdRequest request)
		{
			NoFill.Report(this, OnAdFailedToLoad);
		}

		public void Show()
		{
		}

		public void Destroy()
		{
		}
	}

	public class RewardBasedVideoAd
	{
		private static readonly RewardBasedVideoAd s_Instance = new RewardBasedVideoAd();

		public static RewardBasedVideoAd Instance
		{
			get { return s_Instance; }
		}

		public event EventHandler<EventArgs> OnAdLoaded;
		public event EventHandler<AdFailedToLoadEventArgs> OnAdFailedToLoad;
		public event EventHandler<EventArgs> OnAdClosed;
		public event EventHandler<Reward> OnAdRewarded;

		private RewardBasedVideoAd()
		{
		}

		public void LoadAd(AdRequest request, string adUnitId)
		{
			NoFill.Report(this, OnAdFailedToLoad);
		}

		public void Show()
		{
		}
	}
}
