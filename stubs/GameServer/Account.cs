// Stand-in for the game's server: what it holds, in memory only: accounts, connections, match rooms
// and the messages it received.
using System;
using System.Collections.Generic;
using System.Threading;

namespace GameServer
{
	public class Account
	{
		public int UserCode;
		public string AuthId;
		public int AuthKey;
		public string Uuid;
		public string Nickname = string.Empty;
		public int Gold;
		public int GoldBoost;
		public int NoAds;
		public int FreeTickets;
		public int InappTickets;
		public HashSet<int> Unlocked = new HashSet<int>();
		/// <summary>When each robot's helper bot has gold again (gather_request).</summary>
		public Dictionary<int, DateTime> GatherTime = new Dictionary<int, DateTime>();
		/// <summary>When the free roulette spin is back.</summary>
		public DateTime RouletteTime = DateTime.MinValue;
		/// <summary>A free spin earns one spin for a watched ad.</summary>
		public bool AdsRoulette;
		/// <summary>Today's counts, by ads_state type: 0 revives, 1 hidden ads, 2 gold ads.</summary>
		public int[] AdsCount = new int[3];
		public DateTime AdsDay;
		public DateTime GoldAdsTime = DateTime.MinValue;
		public int CountryCode;
		public string Language = string.Empty;
		public int Platform;
		public int BuildCode;
		public int DeviceType;
		public string DeviceId = string.Empty;
		public string PreDeviceId = string.Empty;
		public string OneSignalId = string.Empty;
		public int ReadyCount;
		/// <summary>The flag of its last enter_request.</summary>
		public string Flag = string.Empty;
		public string FacebookId;
		public string GooglePlayId;
		/// <summary>Match records by mode (0..2) and robot slot (robot id % 10).</summary>
		public int[,] Kill = new int[3, 6];
		public int[,] Death = new int[3, 6];
		public int[,] MaxKill = new int[3, 6];
		/// <summary>The purchase payloads handed out; no receipt is ever verified, so none is paid.</summary>
		public List<string> Orders = new List<string>();

		public void Daily(DateTime now)
		{
			if (AdsDay != now.Date)
			{
				AdsDay = now.Date;
				Array.Clear(AdsCount, 0, AdsCount.Length);
			}
		}

		/// <summary>Kills, deaths and best match of a mode, for one robot or (botid 0) all.</summary>
		public int Record(int[,] table, int mode, int botid, bool max = false)
		{
			if (mode < 0 || mode > 2)
				return 0;
			int value = 0;
			for (int i = 0; i < 6; i++)
			{
				if (botid != 0 && i != botid % 10)
					continue;
				value = max ? Math.Max(value, table[mode, i]) : value + table[mode, i];
			}
			return value;
		}

		/// <summary>The robot with the most kills in a mode.</summary>
		public int MainBot(int mode)
		{
			int best = 0;
			for (int i = 1; i < 6; i++)
				if (Record(Kill, mode, 10 + i) > Record(Kill, mode, 10 + best))
					best = i;
			return 10 + best;
		}
	}

	/// <summary>
	/// One message as the server got it (Stream) or sent it (Stream null), on connection Session.
	/// </summary>
	public class Message
	{
		public int Session;
		public Account Account;
		public string Id;
		public Protocol.ReadStream Stream;
	}

	class Session
	{
		public int Id;
		public Link Link;
		public Account Account;
		public int Platform;
		public int BuildCode;
		/// <summary>The game type it waits a match for, or -1.</summary>
		public int Waiting = -1;
		public Room Room;
		public int ActorId;
		public int Robot;
		public string Nickname;
		public int Hp;
		public int Kills;
		public int Deaths;
		public int Revives;
		public float X;
		public float Y;
		public bool SpawnChosen;
		public DateTime Start;
	}

	class Room
	{
		public int GameType;
		public List<Session> Members = new List<Session>();
		public bool Started;
		public int NextId;
		public Timer Timer;
	}
}
