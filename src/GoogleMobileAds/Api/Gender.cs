namespace GoogleMobileAds.Api
{
    /// <summary>
    /// A collection of possible gender values for the gender helper method of <see cref="AdRequest.Builder"/>.
    /// </summary>
    public enum Gender
    {
        /// <summary>
        /// Use this value when gender is unkown.
        /// </summary>
        Unknown,
        /// <summary>
        /// Use this value to indicate male gender.
        /// </summary>
        Male,
        /// <summary>
        /// Use this value to indicate female gender.
        /// </summary>
        Female,
    }
}
