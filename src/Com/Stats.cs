/*
 * Declares stats interfaces in the nested Games.Stats namespace: loadPlayerStats takes a client
 * and a bool and returns a pending result, and the load result extends Result to expose player
 * stats.
 */
namespace Com 
{
	namespace Google 
	{
		namespace Android 
		{
			namespace Gms 
			{
				namespace Games 
				{
					namespace Stats 
					{
						public interface Stats
						{
							global::Com.Google.Android.Gms.Common.Api.PendingResult<Stats_LoadPlayerStatsResultObject> loadPlayerStats(global::Com.Google.Android.Gms.Common.Api.GoogleApiClient arg_GoogleApiClient_1, bool arg_bool_2);
						}

						public interface Stats_LoadPlayerStatsResult : global::Com.Google.Android.Gms.Common.Api.Result
						{
							PlayerStats getPlayerStats();
						}
					}
				}
			}
		}
	}
}
