namespace AudienceNetwork {
  /// <summary>
  /// A collection of possible values for the ad size helper method of the banner view.
  /// </summary>
  public enum AdSize {
    /// <summary>
    /// Members are implicitly 0, 1 and 2. The numbers in the names are not the values;
    /// BANNER_HEIGHT_50 is 0.
    /// </summary>
    BANNER_HEIGHT_50,
    BANNER_HEIGHT_90,
    RECTANGLE_HEIGHT_250,
  }
}
