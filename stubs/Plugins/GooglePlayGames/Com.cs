// Stand-in for the Google Play services Java bindings that src/Com names
// (Com.Google.Android.Gms.Common.Api, Com.Google.Android.Gms.Games.Stats): plain types, no service.
namespace Com.Google.Android.Gms.Common.Api
{
	public class Status
	{
		public int StatusCode { get; private set; }

		public Status(int statusCode)
		{
			StatusCode = statusCode;
		}
	}

	public class GoogleApiClient
	{
	}

	public abstract class PendingResult<R> where R : Result
	{
	}
}

namespace Com.Google.Android.Gms.Games.Stats
{
	using Com.Google.Android.Gms.Common.Api;

	public interface PlayerStats
	{
	}

	public class Stats_LoadPlayerStatsResultObject : Stats_LoadPlayerStatsResult
	{
		private readonly Status m_Status;
		private readonly PlayerStats m_PlayerStats;

		/// <summary>
		/// Holds the two values it is given. The real binding wraps a Java object and reads them
		/// through JNI.
		/// </summary>
		public Stats_LoadPlayerStatsResultObject(Status status, PlayerStats playerStats)
		{
			m_Status = status;
			m_PlayerStats = playerStats;
		}

		public Status getStatus()
		{
			return m_Status;
		}

		public PlayerStats getPlayerStats()
		{
			return m_PlayerStats;
		}
	}
}
