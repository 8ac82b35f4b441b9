// Stand-in for the Google Mobile Ads SDK (GoogleMobileAds.Api): MobileAds, AdRequest, AdSize,
// AdPosition, Reward, CustomNativeTemplateAd. No ad network here: initialising does nothing.
using System;
using GoogleMobileAds.Common;

namespace GoogleMobileAds.Api
{
	public enum AdPosition
	{
		Top,
		Bottom,
	}

	public class AdSize
	{
		public static readonly AdSize Banner = new AdSize(320, 50);

		public int Width { get; private set; }
		public int Height { get; private set; }

		public AdSize(int width, int height)
		{
			Width = width;
			Height = height;
		}
	}

	public class AdRequest
	{
		private AdRequest()
		{
		}

		public class Builder
		{
			public AdRequest Build()
			{
				return new AdRequest();
			}
		}
	}

	public class Reward : EventArgs
	{
		public string Type { get; set; }
		public double Amount { get; set; }
	}

	public class CustomNativeTemplateAd
	{
		private ICustomNativeTemplateClient m_Client;

		internal CustomNativeTemplateAd(ICustomNativeTemplateClient client)
		{
			m_Client = client;
		}
	}

	public static class MobileAds
	{
		public static void Initialize(string appId)
		{
		}
	}

	/// What every load answers: no ad to show.
	internal static class NoFill
	{
		public static void Report(object sender, EventHandler<AdFailedToLoadEventArgs> handler)
		{
			if (handler != null)
				handler(sender, new AdFailedToLoadEventArgs { Message = "No fill" });
		}
	}
}
