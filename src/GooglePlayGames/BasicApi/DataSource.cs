namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// The data source from which Play Games data is retrieved.
    ///
    /// <para> A value is not provided in the Play Games APIs if it could
    /// not be retrieved from that source.</para>
    /// </summary>
    public enum DataSource
    {
        /// <summary>
        /// Specifies the data should be fetched from the cache.  If there is
        /// a network connection available, and the data is not cached, it
        /// will be fetched from the network.
        /// </summary>
        ReadCacheOrNetwork,

        /// <summary>
        /// Specifies the data should be fetched only from the network.  If
        /// there is no network connection available, the request will fail.
        /// </summary>
        ReadNetworkOnly,
    }
}
