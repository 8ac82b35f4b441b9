// Stand-in for the Google Play Games for Unity types that the declarations of src/GooglePlayGames
// name (ResponseStatus, CommonStatusCodes, PlayerStats, IEvent, Invitation, TurnBasedMatch,
// EndpointDetails, TokenClient, Native.PInvoke.PlatformConfiguration): plain data, no service.
namespace GooglePlayGames.BasicApi
{
	public enum ResponseStatus
	{
		Success = 1,
		SuccessWithStale = 2,
		InternalError = -2,
		NotAuthorized = -3,
		Timeout = -5,
	}

	public enum CommonStatusCodes
	{
		Success = 0,
		SignInRequired = 4,
		NetworkError = 7,
		InternalError = 8,
	}

	public class PlayerStats
	{
	}
}

namespace GooglePlayGames.BasicApi.Events
{
	public interface IEvent
	{
	}
}

namespace GooglePlayGames.BasicApi.Multiplayer
{
	public class Invitation
	{
	}

	public class TurnBasedMatch
	{
	}
}

namespace GooglePlayGames.BasicApi.Nearby
{
	public struct EndpointDetails
	{
	}
}

namespace GooglePlayGames
{
	public interface TokenClient
	{
	}
}

namespace GooglePlayGames.Native.PInvoke
{
	public class PlatformConfiguration
	{
	}
}
