// Stand-in for the game's server: accounts and the lobby's requests (login, nickname, robots, helper
// bots, roulette, ads, ranking, flags, purchases, single-play results, social ids).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace GameServer
{
	public partial class Server
	{
		void CreateAccount(Session s, Protocol.ReadStream r)
		{
			Account a = new Account
			{
				UserCode	= ++m_NextUser,
				AuthId		= Guid.NewGuid().ToString("N"),
				AuthKey		= m_Random.Next(1, int.MaxValue),
				Uuid		= r.GetString("uuid"),
				Gold		= StartGold,
			};
			// The robots that cost nothing and need no other robot first are there from the start.
			for (int id = 10; id <= 15; id++)
			{
				GameData.Robot robot = Robot(id);
				if (robot != null && robot.unlockcost == 0 && robot.preunlockid == 0)
					a.Unlocked.Add(id);
			}
			m_Accounts.Add(a);
			Log?.Invoke("#" + s.Id + " new account " + a.UserCode);
			Send(s, "create_account_result", "authid", a.AuthId, "authkey", a.AuthKey);
		}

		void LoginAccount(Session s, Protocol.ReadStream r)
		{
			string authid = r.GetString("authid");
			int authkey = r.GetInt("authkey");
			Account a = m_Accounts.Find(x => x.AuthId == authid && x.AuthKey == authkey);
			if (a == null)
			{
				Send(s, "login_account_fail");
				return;
			}
			LeaveMatch(s, false);
			s.Account = a;
			a.Platform = s.Platform;
			a.BuildCode = s.BuildCode;
			a.Daily(DateTime.Now);
			Log?.Invoke("#" + s.Id + " login " + a.UserCode);

			int now = (int)(DateTime.Now - m_Pivot).TotalSeconds;
			GameData.Country country = m_Table.GetCountry(a.CountryCode);
			List<object> f = new List<object>
			{
				"point", a.Gold, "expire_10m", 0, "roulette_time", Seconds(a.RouletteTime), "noads", a.NoAds,
				"countrycode", a.CountryCode, "backup", false,
				"survival_time", now, "survival_activetime", SurvivalActivetime, "survival_opencycle", SurvivalOpencycle,
				"lastmanstanding_time", now, "lastmanstanding_activetime", LastmanActivetime, "lastmanstanding_opencycle", LastmanOpencycle,
				"goldboost", a.GoldBoost, "free_roulette_ticket", a.FreeTickets, "inapp_roulette_ticket", a.InappTickets,
				"usercode", a.UserCode, "nickname", a.Nickname, "facebooklogin", (a.FacebookId != null) ? 1 : 0,
				"country", (country != null) ? country.code : string.Empty, "language", a.Language,
			};
			for (int id = 10; id <= 15; id++)
			{
				f.Add("unlock" + id);
				f.Add(a.Unlocked.Contains(id) ? 1 : 0);
				f.Add("gather" + id);
				f.Add(a.GatherTime.TryGetValue(id, out DateTime t) ? Seconds(t) : 0);
			}
			Send(s, "login_account_result", f.ToArray());

			// The lobby's state, as GameManager and GameMain read it after login.
			Send(s, "set_environment_value", "value", Environment);
			for (int type = 0; type < 3; type++)
				Send(s, "ads_state", "type", type, "count", a.AdsCount[type], "resettime", Seconds(DateTime.Now.Date.AddDays(1)));
			for (int mode = 0; mode < 4; mode++)
				Send(s, "mode_enable", "mode", mode, "enable", m_Table.GetMode(mode) != null);
			for (int mode = 0; mode < 3; mode++)
			{
				int[] kill = new int[6], death = new int[6], maxkill = new int[6];
				for (int i = 0; i < 6; i++)
				{
					kill[i] = a.Kill[mode, i];
					death[i] = a.Death[mode, i];
					maxkill[i] = a.MaxKill[mode, i];
				}
				Send(s, "enum_botkillcount", "mode", mode, "kill", kill, "death", death, "maxkill", maxkill);
			}
			Send(s, "rankseason_lefttime", "remainsec", SeasonLeft());
			Send(s, "user_count", "count", m_Sessions.Count(x => x.Account != null));
		}

		int SeasonLeft()
		{
			return RankSeasonSeconds - (int)((DateTime.Now - m_Pivot).TotalSeconds % RankSeasonSeconds);
		}

		bool HandleLobby(Session s, string id, Protocol.ReadStream r)
		{
			Account a = s.Account;
			a.Daily(DateTime.Now);
			switch (id)
			{
			case "update_nickname":			UpdateNickname(s, r.GetString("nickname"));	break;
			case "update_language":
				if (Enum.TryParse(r.GetString("language"), out Language language))
					a.Language = language.ToString();
				break;
			case "update_country":
				if (m_Table.GetCountry(r.GetInt("countrycode")) != null)
					a.CountryCode = r.GetInt("countrycode");
				break;
			case "update_device_id":
				a.DeviceType	= r.GetInt("device_type");
				a.DeviceId		= r.GetString("device_id");
				a.OneSignalId	= r.GetString("onesignal_id");
				a.PreDeviceId	= r.GetString("pre_device_id");
				break;
			case "ready_to_play":			a.ReadyCount++;	break;
			case "robot_unlock_request":	RobotUnlock(s, r.GetInt("robotid"));	break;
			case "gather_request":			Gather(s, r.GetInt("robotid"));	break;
			case "roulette_request":		Roulette(s, r.GetBool("ads_roulette"), r.GetBool("inapp"));	break;
			case "ads_reward":				GoldAds(s);	break;
			case "hidden_count_reward":		HiddenAds(s);	break;
			case "lobby_rank_request":		LobbyRank(s, r.GetInt("mode"), r.GetInt("botid"), Math.Max(1, r.GetInt("page")));	break;
			case "flag_count_request":
				{
					List<object> f = new List<object>();
					for (int i = 1; i <= 4; i++)
					{
						string flag = r.GetString("keyword" + i);
						f.Add("count" + i);
						f.Add(flag.Length == 0 ? 0 : m_Accounts.Count(x => x.Flag == flag));
					}
					Send(s, "flag_count_result", f.ToArray());
				}
				break;
			case "purchase_request":		PurchaseRequest(s, r.GetInt("itemid"));	break;
			case "purchase_complete_googleplay":
			case "purchase_complete_ios":
			case "purchase_complete_xsolla":
				// A store receipt can't be verified here, so no purchase is ever granted.
				Send(s, "purchase_fail");
				Send(s, "purchase_finish");
				break;
			case "update_singleplay_result":	SinglePlayResult(s, r);	break;
			case "facebook_login":			SocialLogin(s, r.GetString("facebookid"), true);	break;
			case "googleplay_login":		SocialLogin(s, r.GetString("googleplayid"), false);	break;
			default:
				return false;
			}
			return true;
		}

		/// <summary>result 0 set, 1 taken by another account, 3 wrong length (as PopupNickNameChange).</summary>
		void UpdateNickname(Session s, string nickname)
		{
			int bytes = Encoding.UTF8.GetByteCount(nickname);
			int result = 0;
			if (bytes < 3 || bytes > (int)Const("NicknameLength"))
				result = 3;
			else if (m_Accounts.Exists(x => x != s.Account && string.Equals(x.Nickname, nickname, StringComparison.OrdinalIgnoreCase)))
				result = 1;
			if (result == 0)
				s.Account.Nickname = nickname;
			Send(s, "update_nickname_result", "result", result, "nickname", s.Account.Nickname);
		}

		void RobotUnlock(Session s, int robotid)
		{
			Account a = s.Account;
			GameData.Robot robot = (robotid >= 10 && robotid <= 15) ? Robot(robotid) : null;
			bool ok = robot != null && a.Unlocked.Contains(robotid) == false && a.Gold >= robot.unlockcost
				&& (robot.preunlockid == 0 || a.Unlocked.Contains(robot.preunlockid));
			if (ok == false)
			{
				Send(s, "robot_unlock_result", "result", 0);
				return;
			}
			a.Gold -= robot.unlockcost;
			a.Unlocked.Add(robotid);
			a.GatherTime[robotid] = DateTime.Now.AddSeconds(GatherCooltime);
			Send(s, "robot_unlock_result", "result", 1, "point", a.Gold, "robotid", robotid, "gather", GatherCooltime);
		}

		void Gather(Session s, int robotid)
		{
			Account a = s.Account;
			bool ready = a.GatherTime.TryGetValue(robotid, out DateTime t) == false || t <= DateTime.Now;
			if (a.Unlocked.Contains(robotid) == false || ready == false)
			{
				Send(s, "gather_result", "result", 0);
				return;
			}
			a.Gold += GatherGold;
			a.GatherTime[robotid] = DateTime.Now.AddSeconds(GatherCooltime);
			Send(s, "gather_result", "result", 1, "point", a.Gold, "robotid", robotid, "cooltime", GatherCooltime);
		}

		/// <summary>
		/// type 0 the free spin (timer or free ticket), 1 the ad spin a free spin earned, 4 a paid
		/// ticket (the paid wheel, arrayindex 100 on). A spin it can't give closes the wait with
		/// create_popup 6.
		/// </summary>
		void Roulette(Session s, bool ads, bool inapp)
		{
			Account a = s.Account;
			int type;
			if (inapp && a.InappTickets > 0)
			{
				a.InappTickets--;
				type = 4;
			}
			else if (ads && inapp == false && a.AdsRoulette)
			{
				a.AdsRoulette = false;
				type = 1;
			}
			else if (ads == false && inapp == false && (a.RouletteTime <= DateTime.Now || a.FreeTickets > 0))
			{
				if (a.RouletteTime <= DateTime.Now)
					a.RouletteTime = DateTime.Now.AddSeconds(RouletteCooltime);
				else
					a.FreeTickets--;
				a.AdsRoulette = true;
				type = 0;
			}
			else
			{
				Send(s, "create_popup", "type", 6);
				return;
			}
			int wheel = (type == 4) ? 100 : 0;
			List<GameData.Roulette> slots = m_Table.m_Roulette.Values.Where(x => x.arrayindex >= wheel && x.arrayindex < wheel + 100).ToList();
			GameData.Roulette slot = slots[m_Random.Next(slots.Count)];
			a.Gold += slot.reward;
			Send(s, "roulette_result", "rewardindex", slot.arrayindex - wheel, "chargevalue", slot.reward, "type", type,
				"roulette_time", Seconds(a.RouletteTime), "free_roulette_ticket", a.FreeTickets, "inapp_roulette_ticket", a.InappTickets);
		}

		/// <summary>ads_result type 2: the gold ad's reward by today's count, after AdGoldCoolTime.</summary>
		void GoldAds(Session s)
		{
			Account a = s.Account;
			int count = a.AdsCount[2];
			GameData.AdRewardCoin coin = m_Table.GetRewardCoin(count);
			if (coin == null || DateTime.Now < a.GoldAdsTime.AddSeconds(Const("AdGoldCoolTime")))
			{
				Send(s, "ads_result", "result", 0, "gold", a.Gold, "type", 2, "count", count, "reward", 0);
				return;
			}
			a.Gold += coin.rewardcoin;
			a.AdsCount[2]++;
			a.GoldAdsTime = DateTime.Now;
			Send(s, "ads_result", "result", 1, "gold", a.Gold, "type", 2, "count", a.AdsCount[2], "reward", coin.rewardcoin);
		}

		/// <summary>ads_result type 1: HiddenPlayReward, HiddenPlayMax times a day.</summary>
		void HiddenAds(Session s)
		{
			Account a = s.Account;
			if (a.AdsCount[1] >= (int)Const("HiddenPlayMax"))
			{
				Send(s, "ads_result", "result", 0, "gold", a.Gold, "type", 1, "count", a.AdsCount[1], "reward", 0);
				return;
			}
			int reward = (int)Const("HiddenPlayReward");
			a.Gold += reward;
			a.AdsCount[1]++;
			Send(s, "ads_result", "result", 1, "gold", a.Gold, "type", 1, "count", a.AdsCount[1], "reward", reward);
		}

		/// <summary>
		/// Ranks every account by kills in the mode (with the robot, or all robots for botid 0), ten
		/// rows a page as SceneRanking shows them.
		/// </summary>
		void LobbyRank(Session s, int mode, int botid, int page)
		{
			List<Account> rows = m_Accounts.OrderByDescending(x => x.Record(x.Kill, mode, botid)).ThenBy(x => x.UserCode).ToList();
			for (int i = (page - 1) * 10; i < Math.Min(rows.Count, page * 10); i++)
			{
				Account a = rows[i];
				int kill = a.Record(a.Kill, mode, botid);
				Send(s, "enum_lobby_rank", "mode", mode, "rank", i + 1, "name", a.Nickname, "score", kill,
					"ratio100", kill * 100 / Math.Max(1, a.Record(a.Death, mode, botid)), "totalkill", kill,
					"mostkill", a.Record(a.MaxKill, mode, botid, true), "botid", botid, "mainbot", a.MainBot(mode), "country", a.CountryCode);
			}
			Account me = s.Account;
			int rank = rows.IndexOf(me) + 1;
			int mykill = me.Record(me.Kill, mode, botid);
			Send(s, "lobby_rank_result", "mode", mode, "botid", botid, "page", page, "rank", rank, "score", mykill,
				"ratio100", mykill * 100 / Math.Max(1, me.Record(me.Death, mode, botid)), "totalkill", mykill,
				"mostkill", me.Record(me.MaxKill, mode, botid, true), "top100", Math.Max(0, m_Table.GetTop100(rank)) * 100,
				"remainsec", RankRefreshSeconds);
			int total = m_Accounts.Count(x => x.Record(x.Kill, mode, 0) > me.Record(me.Kill, mode, 0)
				|| (x.Record(x.Kill, mode, 0) == me.Record(me.Kill, mode, 0) && x.UserCode < me.UserCode)) + 1;
			Send(s, "lobby_totalrank_result", "mode", mode, "rank", total, "top100", Math.Max(0, m_Table.GetTop100(total)) * 100);
			Send(s, "rankseason_lefttime", "remainsec", SeasonLeft());
		}

		/// <summary>An active product gets an order payload naming its sku; the store does the rest.</summary>
		void PurchaseRequest(Session s, int itemid)
		{
			GameData.Inapp item = m_Table.GetInapp(itemid);
			if (item == null || item.active == 0)
			{
				Send(s, "purchase_fail");
				Send(s, "purchase_finish");
				return;
			}
			string payload = item.sku + ":" + s.Account.UserCode + ":" + (++m_Orders);
			s.Account.Orders.Add(payload);
			Send(s, "purchase_result", "payload", payload, "itemid", item.id);
		}

		/// <summary>
		/// The reported gold is added if the result carries SinglePlay.SendResult's check value:
		/// hash = (playtime * 3 + point + kill * 7 + 9 + aa) % 31 + aa * 32, aa in 1..5.
		/// </summary>
		void SinglePlayResult(Session s, Protocol.ReadStream r)
		{
			int kill = r.GetInt("kill"), playtime = r.GetInt("playtime"), point = r.GetInt("point"), hash = r.GetInt("hash");
			int aa = hash / 32;
			if (kill < 0 || playtime < 0 || point < 0 || aa < 1 || aa > 5 || (playtime * 3 + point + kill * 7 + 9 + aa) % 31 != hash % 32)
			{
				Log?.Invoke("#" + s.Id + " update_singleplay_result fails its check, dropped");
				return;
			}
			s.Account.Gold += point;
			Send(s, "update_gold", "point", s.Account.Gold);
		}

		/// <summary>
		/// An unknown id is tied to this account. Facebook answers 1 (now tied) or 2 (tied before); an
		/// id of another account answers with that account (Facebook result 0 asks first, Google Play
		/// switches), so the client logs in to it.
		/// </summary>
		void SocialLogin(Session s, string socialid, bool facebook)
		{
			if (string.IsNullOrEmpty(socialid))
				return;
			Account owner = m_Accounts.Find(x => (facebook ? x.FacebookId : x.GooglePlayId) == socialid);
			int result;
			if (owner == null)
			{
				owner = s.Account;
				if (facebook)
					owner.FacebookId = socialid;
				else
					owner.GooglePlayId = socialid;
				result = 1;
			}
			else
			{
				result = (owner == s.Account) ? 2 : (facebook ? 0 : 1);
			}
			if (facebook || owner != s.Account)
				Send(s, "social_login_result", "result", result, "type", facebook ? 3 : 0, "authid", owner.AuthId, "authkey", owner.AuthKey);
		}
	}
}
