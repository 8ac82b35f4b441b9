/// <summary>
/// Holds the kill-score leaderboard's string id as a compile-time constant.
/// </summary>
public static class GPGSIds
{
    public const string leaderboard_killscore = "LEADERBOARD_ID_PLACEHOLDER";
}
