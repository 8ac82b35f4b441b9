using AudienceNetwork;

namespace AudienceNetwork
{
  /// <summary>
  /// A delegate to execute when a AdView bridge action succeeds.
  /// </summary>
  public delegate void FBAdViewBridgeCallback();

  /// <summary>
  /// A delegate to execute when a AdView bridge action results in an error.
  /// </summary>
  public delegate void FBAdViewBridgeErrorCallback(string error);

  /// <summary>
  /// A delegate to execute when a AdView bridge action succeeds.
  /// </summary>
  internal delegate void FBAdViewBridgeExternalCallback(int uniqueId);

  /// <summary>
  /// A delegate to execute when a AdView bridge action results in an error.
  /// </summary>
  internal delegate void FBAdViewBridgeErrorExternalCallback(int uniqueId, string error);

}
