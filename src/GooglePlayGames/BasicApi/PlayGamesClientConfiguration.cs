namespace GooglePlayGames.BasicApi
{
    using GooglePlayGames.BasicApi.Multiplayer;

    /// <summary>
    /// Leaderboard collections.
    /// Used when requesting scores or summaries of a leaderboard.
    /// </summary>
    public enum LeaderboardCollection
    {
        /// <summary>
        /// Public leaderboard collection.  This includes all available
        /// scores.
        /// </summary>
        Public = 1,

        /// <summary>
        /// Social leaderboard collection.  This includes the scores of the
        /// local player as well as those of the player's social circle.
        /// </summary>
        Social = 2
    }

    /// <summary>
    /// Leaderboard start parameters.
    /// Used when requesting scores of a leaderboard.
    /// </summary>
    public enum LeaderboardStart
    {
        /// <summary>
        /// Top leaderboard scores.
        /// </summary>
        TopScores = 1,

        /// <summary>
        /// Leaderboard scores results will be centered on the local player's
        /// score.
        /// </summary>
        PlayerCentered = 2
    }

    /// <summary>
    /// Leaderboard time spans.
    /// </summary>
    public enum LeaderboardTimeSpan
    {
        /// <summary>
        /// Daily scores.
        /// </summary>
        Daily = 1,

        /// <summary>
        /// Weekly scores.
        /// </summary>
        Weekly = 2,

        /// <summary>
        /// All time scores.
        /// </summary>
        AllTime = 3
    }

    /// <summary>
    /// Video quality level preference
    /// </summary>
    public enum VideoQualityLevel
    {
        /// <summary>
        /// Unknown video quality.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// Standard definition
        /// </summary>
        SD = 0,

        /// <summary>
        /// High definition
        /// </summary>
        HD = 1,

        /// <summary>
        /// Extra high definition
        /// </summary>
        XHD = 2,

        /// <summary>
        /// Full HD - 1080p
        /// </summary>
        FullHD = 3,
    }

    /// <summary>
    /// Video capture mode.
    /// </summary>
    public enum VideoCaptureMode
    {
        /// <summary>
        /// Unknown mode.
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// File capture mode
        /// </summary>
        File = 0,

        /// <summary>
        /// Stream capture mode
        /// </summary>
        Stream = 1
    }

    /// <summary>
    /// Video capture overlay state.
    /// </summary>
    public enum VideoCaptureOverlayState
    {
        /// <summary>
        /// Unknown state
        /// </summary>
        Unknown = -1,

        /// <summary>
        /// The overlay is shown, but capturing has not begun.
        /// </summary>
        Shown = 1,

        /// <summary>
        /// Capturing has begun.
        /// </summary>
        Started = 2,

        /// <summary>
        /// Capturing has stopped.
        /// </summary>
        Stopped = 3,

        /// <summary>
        /// The overlay closed.  This can occur from a system-close, but is
        /// guaranteed to be sent before a call to StopCapture run to
        /// completion.
        /// </summary>
        Dismissed = 4
    }

    /// <summary>
    /// Defines a delegate for receiving invitations. shouldAutoAccept
    /// indicates whether the incoming Android invite was already accepted (and
    /// doesn't need another confirmation from the user). This is true
    /// only on Android.
    /// </summary>
    public delegate void InvitationReceivedDelegate(
        Invitation invitation, bool shouldAutoAccept);

    /// <summary>
    /// Android gravity constants.
    ///
    /// @hide
    /// </summary>
    public enum Gravity
    {
        /// <summary>
        /// Values equal the Android gravity constants and combine with bitwise OR, for example TOP
        /// | CENTER_HORIZONTAL = 48 | 1 = 49. The enum has no [Flags], so such a combination prints
        /// as its number. default(Gravity) is 0, which names no member.
        /// </summary>
        TOP = 48,

        /// <summary>
        /// BOTTOM (80) shares bit 16 with TOP (48): 80 &amp; 48 = 16. A mask test against TOP alone
        /// also matches BOTTOM, so compare full values instead.
        /// </summary>
        BOTTOM = 80,

        /// <summary>
        /// LEFT (3) and RIGHT (5) both contain bit 1, the CENTER_HORIZONTAL bit: 3 &amp; 1 = 1 and
        /// 5 &amp; 1 = 1. HasFlag(CENTER_HORIZONTAL) is therefore true for either.
        /// </summary>
        LEFT = 3,

        RIGHT = 5,

        /// <summary>
        /// Members are declared out of numeric order. Only the values carry meaning, so they must
        /// not be renumbered.
        /// </summary>
        CENTER_HORIZONTAL = 1
    }
}
