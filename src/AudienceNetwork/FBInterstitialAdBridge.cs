namespace AudienceNetwork
{
	/// A delegate to execute when an interstitial ad bridge action succeeds.
	public delegate void FBInterstitialAdBridgeCallback();

	/// A delegate to execute when an interstitial ad bridge action results in an error.
	public delegate void FBInterstitialAdBridgeErrorCallback(string error);

	/// A delegate to execute when an interstitial ad bridge action succeeds.
	internal delegate void FBInterstitialAdBridgeExternalCallback(int uniqueId);

	/// A delegate to execute when an interstitial ad bridge action results in an error.
	internal delegate void FBInterstitialAdBridgeErrorExternalCallback(int uniqueId, string error);
}
