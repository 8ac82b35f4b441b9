namespace GooglePlayGames.BasicApi.Nearby
{
    /// <summary>
    /// Interface used to receive notifications when a new message is received or
    /// a remote endpoint disconnects.
    /// </summary>
    public interface IMessageListener
    {
        /// <summary>
        /// Called when a reliable or unreliable message is received.
        /// Only one OnMessageReceived is ever called at a given time on a given
        /// device.
        /// </summary>
        /// <param name="remoteEndpointId">
        /// The endpoint that sent the message.
        /// </param>
        /// <param name="data">The payload.</param>
        /// <param name="isReliableMessage">
        /// Whether the message was sent on the reliable mesasging channel.
        /// </param>
        void OnMessageReceived(string remoteEndpointId, byte[] data,
                bool isReliableMessage);

        /// <summary>
        /// Called when a remote endpoint is disconnected, unexpectedly, or as
        /// the result of a call to stopAllEndpoints.
        /// </summary>
        /// <param name="remoteEndpointId"> Remote endpoint identifier. </param>
        void OnRemoteEndpointDisconnected(string remoteEndpointId);
    }
}
