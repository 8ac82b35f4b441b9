namespace AudienceNetwork
{
	/// A delegate to execute when a rewarded video ad bridge action succeeds.
	public delegate void FBRewardedVideoAdBridgeCallback();

	/// A delegate to execute when a rewarded video ad bridge action results in an error.
	public delegate void FBRewardedVideoAdBridgeErrorCallback(string error);

	/// A delegate to execute when a rewarded video ad bridge action succeeds.
	internal delegate void FBRewardedVideoAdBridgeExternalCallback(int uniqueId);

	/// A delegate to execute when a rewarded video ad bridge action results in an error.
	internal delegate void FBRewardedVideoAdBridgeErrorExternalCallback(int uniqueId, string error);
}
