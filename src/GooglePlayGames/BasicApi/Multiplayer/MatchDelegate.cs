namespace GooglePlayGames.BasicApi.Multiplayer
{
    /// <summary>
    /// A delegate for receiving notifications when a match is ready to take a
    /// turn.
    /// </summary>
    public delegate void MatchDelegate(TurnBasedMatch match,
            bool shouldAutoLaunch);
}
