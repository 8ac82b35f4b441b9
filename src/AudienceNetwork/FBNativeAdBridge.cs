namespace AudienceNetwork
{
	/// A delegate to execute when a native ad bridge action succeeds.
	public delegate void FBNativeAdBridgeCallback();

	/// A delegate to execute when a native ad bridge action results in an error.
	public delegate void FBNativeAdBridgeErrorCallback(string error);

	/// A delegate to execute when a native ad bridge action succeeds.
	internal delegate void FBNativeAdBridgeExternalCallback(int uniqueId);

	/// A delegate to execute when a native ad bridge action results in an error.
	internal delegate void FBNativeAdBridgeErrorExternalCallback(int uniqueId, string error);

	/// A delegate to execute when a native ad handler's validation routine completes.
	public delegate void FBNativeAdHandlerValidationCallback(bool success);
}
