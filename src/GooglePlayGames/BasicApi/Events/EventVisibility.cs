/*
 * Visibility of a game event, numbered from 1: Hidden or Revealed.
 */
namespace GooglePlayGames.BasicApi.Events
{
    public enum EventVisibility
    {
        Hidden = 1,
        Revealed = 2,
    }
}
