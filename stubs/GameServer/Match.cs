// Stand-in for the game's server: matchmaking and the match itself, as far as the client's jobs need
// it: rooms of the players that waited, actors, movement relay, shots with damage from GameData,
// revives, leaving and the result. It plays no match rules beyond that (no items, bots or zones).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace GameServer
{
	public partial class Server
	{
		/// <summary>Robots spawn with SinglePlay.CreatePlayer's hit points.</summary>
		const int MaxHp = 200;

		bool HandleMatch(Session s, string id, Protocol.ReadStream r)
		{
			if (id == "enter_request")
			{
				EnterRequest(s, r);
				return true;
			}
			if (id == "leave_request")
			{
				LeaveMatch(s, true);
				return true;
			}
			Room room = s.Room;
			if (room == null || room.Started == false)
			{
				if (id == "lastmanstanding_select_spawn_position" && room != null)
				{
					s.X = Math.Clamp(r.GetFloat("per_x"), -1f, 1f) * MapSize() * 0.8f;
					s.Y = Math.Clamp(r.GetFloat("per_y"), -1f, 1f) * MapSize() * 0.8f;
					s.SpawnChosen = true;
					return true;
				}
				return false;
			}
			switch (id)
			{
			case "updatestate":
				// Each robot's movement goes to the other players; the sender moves its own.
				foreach (Session m in room.Members.Where(m => m != s))
					Send(m, "updatestate_result", "id", s.ActorId, "walkstate", r.GetInt("walkstate"), "xx", r.GetFloat("xx"), "yy", r.GetFloat("yy"),
						"dirx", r.GetFloat("dirx"), "posx", r.GetFloat("posx"), "posz", r.GetFloat("posz"));
				break;
			case "shoottest":
				{
					int type = r.GetInt("targettype"), weapon = r.GetInt("weapontype");
					Session target = Hit(s, type, r.GetInt("targetid"), r.GetInt("hitcount"), weapon, out int damage);
					foreach (Session m in room.Members)
						Send(m, "shoottest_result", "id", s.ActorId, "targetpos_x", r.GetFloat("targetpos_x"), "targetpos_y", r.GetFloat("targetpos_y"),
							"targetpos_z", r.GetFloat("targetpos_z"), "weapontype", weapon, "bulletid", r.GetInt("bulletid"), "fall", r.GetInt("cannonfall"),
							"targetid", (target != null) ? target.ActorId : 0, "targethp", (target != null) ? target.Hp : 0, "damage", damage, "targettype", type);
					Killed(target, s);
				}
				break;
			case "shoottest_multitarget":
				{
					int[] ids = r.GetIntArray("targetid"), types = r.GetIntArray("targettype"), counts = r.GetIntArray("targethitcount");
					int weapon = r.GetInt("weapontype");
					List<Session> hits = new List<Session>();
					List<int> hp = new List<int>(), dmg = new List<int>();
					for (int i = 0; i < ids.Length && i < types.Length; i++)
					{
						Session target = Hit(s, types[i], ids[i], (i < counts.Length) ? counts[i] : 1, weapon, out int damage);
						if (target == null)
							continue;
						hits.Add(target);
						hp.Add(target.Hp);
						dmg.Add(damage);
					}
					foreach (Session m in room.Members)
						Send(m, "shoottest_result_multitarget", "id", s.ActorId, "targetpos_x", r.GetFloat("targetpos_x"), "targetpos_y", r.GetFloat("targetpos_y"),
							"targetpos_z", r.GetFloat("targetpos_z"), "weapontype", weapon, "critical", false, "targetid", hits.Select(x => x.ActorId).ToArray(),
							"targethp", hp.ToArray(), "targettype", new int[hits.Count], "damage", dmg.ToArray(), "target_shield", new int[hits.Count], "bulletid", r.GetInt("bulletid"));
					foreach (Session target in hits.Distinct())
						Killed(target, s);
				}
				break;
			case "touch_spawnitem":
				// This server spawns no items; the touched one is gone for everyone.
				foreach (Session m in room.Members)
					Send(m, "destroy_spawnitem", "id", r.GetInt("spawnitem_id"));
				break;
			case "game_revive":			Revive(s, r.GetBool("ads"));	break;
			case "hole_dead":
				foreach (Session m in room.Members)
					Send(m, "hole_dead_result", "id", s.ActorId);
				if (s.Hp > 0)
				{
					s.Hp = 0;
					s.Deaths++;
					GameResult(s, 0);
				}
				break;
			case "shoot_ready":
				foreach (Session m in room.Members)
					Send(m, "shoot_ready_result", "id", s.ActorId);
				break;
			case "emoticon_request":
				foreach (Session m in room.Members)
					Send(m, "emoticon_result", "id", s.ActorId, "type", r.GetInt("type"));
				break;
			default:
				return false;
			}
			return true;
		}

		float MapSize()
		{
			return Const("mapsize");
		}

		bool ModeOpen(int gametype)
		{
			int cycle = (gametype == 1) ? LastmanOpencycle : SurvivalOpencycle;
			int active = (gametype == 1) ? LastmanActivetime : SurvivalActivetime;
			return cycle > 0 && (int)(DateTime.Now - m_Pivot).TotalSeconds % cycle < active;
		}

		/// <summary>
		/// matching_wait, then match_user_count to everyone waiting for the mode; once MinimumPlayers
		/// wait, matching_complete and after MatchCountdown the room starts. A request it can't take
		/// answers create_popup: 3 mode closed, 5 no such match, 6 robot locked or too little gold.
		/// </summary>
		void EnterRequest(Session s, Protocol.ReadStream r)
		{
			if (s.Room != null || s.Waiting >= 0)
				return;
			int gametype = r.GetInt("gametype"), robot = r.GetInt("characterid");
			GameData.Mode mode = m_Table.GetMode(gametype);
			int fail = 0;
			if (mode == null || gametype < 0 || gametype > 2)
				fail = 5;
			else if (s.Account.Unlocked.Contains(robot) == false || s.Account.Gold < mode.paycost)
				fail = 6;
			else if (gametype != 0 && ModeOpen(gametype) == false)
				fail = 3;
			if (fail != 0)
			{
				Send(s, "create_popup", "type", fail);
				return;
			}
			s.Robot = robot;
			s.Nickname = r.GetString("nickname");
			s.Account.Flag = r.GetString("flag");
			if (s.Account.Nickname.Length == 0)
				s.Account.Nickname = s.Nickname;
			s.Waiting = gametype;
			Send(s, "matching_wait", "type", gametype);

			List<Session> waiting = m_Sessions.Where(x => x.Waiting == gametype).ToList();
			foreach (Session w in waiting)
				Send(w, "match_user_count", "current", waiting.Count, "minimumplayer", MinimumPlayers);
			if (waiting.Count < MinimumPlayers)
				return;

			Room room = new Room { GameType = gametype };
			foreach (Session w in waiting)
			{
				w.Waiting = -1;
				w.Room = room;
				w.SpawnChosen = false;
				room.Members.Add(w);
				Send(w, "matching_complete");
			}
			if (MatchCountdown <= 0f)
				StartRoom(room);
			else
				room.Timer = new Timer(_ => { lock (m_Lock) StartRoom(room); }, null, (int)(MatchCountdown * 1000f), Timeout.Infinite);
		}

		/// <summary>
		/// The entry cost is taken (as info_room makes the client take it), then each player gets
		/// info_room, create_actor for every robot (player set on its own) and load_complete.
		/// </summary>
		void StartRoom(Room room)
		{
			if (room.Started || room.Members.Count == 0)
				return;
			room.Started = true;
			int paycost = m_Table.GetMode(room.GameType).paycost;
			foreach (Session m in room.Members.ToList())
			{
				if (m.Account.Gold < paycost)
				{
					room.Members.Remove(m);
					m.Room = null;
					Send(m, "create_popup", "type", 6);
					continue;
				}
				m.Account.Gold -= paycost;
				Spawn(m);
			}
			if (room.Members.Count == 0)
				return;
			foreach (Session m in room.Members)
			{
				Send(m, "info_room", "map_sizex", (int)MapSize(), "map_sizey", (int)MapSize(), "gametype", room.GameType);
				foreach (Session actor in room.Members)
					CreateActor(m, actor);
				Send(m, "load_complete");
				// The upgrades it has in this match: none yet (InitGameInfo clears them at load_complete).
				Send(m, "robot_info", "skill_list", new int[0]);
			}
			// The ranking board, every RankingInterval; it also keeps the client's 20 s watchdog fed.
			int interval = (int)(RankingInterval * 1000f);
			room.Timer?.Dispose();
			room.Timer = new Timer(_ => { lock (m_Lock) Ranking(room); }, null, interval, interval);
		}

		void Ranking(Room room)
		{
			List<Session> order = room.Members.OrderByDescending(m => m.Kills).ThenBy(m => m.ActorId).ToList();
			foreach (Session m in room.Members)
			{
				for (int i = 0; i < order.Count; i++)
					Send(m, "update_ranking", "ranking", i + 1, "id", order[i].ActorId, "killcount", order[i].Kills,
						"endranking", i == order.Count - 1, "nickname", order[i].Nickname);
				Send(m, "update_my_ranking", "ranking", order.IndexOf(m) + 1);
			}
		}

		void Spawn(Session m)
		{
			Room room = m.Room;
			m.ActorId = ++room.NextId;
			m.Hp = MaxHp;
			m.Start = DateTime.Now;
			if (m.SpawnChosen == false)
			{
				// As SinglePlay.GetStartPos.
				m.X = (float)(m_Random.NextDouble() * 2.0 - 1.0) * MapSize() * 0.8f;
				m.Y = (float)(m_Random.NextDouble() * 2.0 - 1.0) * MapSize() * 0.8f;
			}
			m.SpawnChosen = false;
		}

		void CreateActor(Session to, Session actor)
		{
			GameData.Robot robot = Robot(actor.Robot);
			Send(to, "create_actor", "id", actor.ActorId, "player", to == actor, "nickname", actor.Nickname, "character_id", actor.Robot,
				"pos_x", actor.X, "pos_y", actor.Y, "weapontype", robot.weapontype, "speed", robot.speed, "maxhp", (float)MaxHp,
				"max_shield", 0f, "grade", m_Table.GetGrade(actor.Kills), "hp", actor.Hp, "powertime", (int)Const("PowerCoolTime"));
		}

		/// <summary>
		/// A robot of the room takes the shooter's weaponhitpoint (per pellet for the shotgun); the
		/// damage field is tenfold, as SinglePlay.Shoot sends it. Other targets are none of its own.
		/// </summary>
		Session Hit(Session s, int targettype, int targetid, int hitcount, int weapon, out int damage)
		{
			damage = 0;
			if (targettype != (int)_CHARACTERTYPE.Robot || s.Hp <= 0)
				return null;
			Session target = s.Room.Members.Find(m => m != s && m.ActorId == targetid && m.Hp > 0);
			if (target == null)
				return null;
			float hit = Robot(s.Robot).weaponhitpoint * ((weapon == (int)WeaponType.shotgun) ? Math.Max(1, hitcount) : 1);
			target.Hp = Math.Max(0, target.Hp - (int)hit);
			damage = (int)(hit * 10f);
			return target;
		}

		void Killed(Session target, Session killer)
		{
			if (target == null || target.Hp > 0)
				return;
			target.Deaths++;
			killer.Kills++;
			Send(killer, "kill_count", "killcount", killer.Kills, "show", false);
			GameResult(target, 0);
		}

		/// <summary>
		/// The match result: KillGold a kill (doubled by a gold boost in free-for-all), the last man
		/// standing reward by rank; gold, records and the daily revive count go to the account. The
		/// kills and deaths so far are then counted and start again.
		/// </summary>
		void GameResult(Session s, int leave)
		{
			Account a = s.Account;
			int mode = s.Room.GameType;
			int rank = s.Room.Members.Count(m => m != s && m.Hp > 0) + 1;
			int reward = s.Kills * KillGold;
			bool boost = mode == 0 && reward > 0 && a.GoldBoost > 0;
			if (boost)
				a.GoldBoost--;
			GameData.LastmanStandingReward lms = (mode == 1) ? m_Table.GetLastmanStandingReward(rank) : null;
			int lmsreward = (lms != null) ? lms.goldreward : 0;
			a.Gold += reward * (boost ? 2 : 1) + lmsreward;
			int slot = s.Robot % 10;
			a.Kill[mode, slot] += s.Kills;
			a.Death[mode, slot] += s.Deaths;
			a.MaxKill[mode, slot] = Math.Max(a.MaxKill[mode, slot], s.Kills);
			a.Daily(DateTime.Now);
			Send(s, "game_result", "point", a.Gold, "lastmanstanding_rank", (mode == 1) ? rank : 0, "use_goldboost", boost,
				"ads_revive", a.AdsCount[0] < (int)Const("DailyLimitCount"), "lastmanstanding_reward", lmsreward, "reward", reward, "leave", leave,
				"playtime", (int)(DateTime.Now - s.Start).TotalSeconds, "goldboost_count", a.GoldBoost, "kill_count", s.Kills,
				"death_count", s.Deaths, "revive_state", s.Revives, "mission_success_type", 0);
			s.Kills = 0;
			s.Deaths = 0;
			s.Start = DateTime.Now;
		}

		/// <summary>
		/// Within GameLimitCount a match and DailyLimitCount a day; a paid revive costs
		/// GetContinueCost (no parts: this server hands out none). The robot comes back as a new actor.
		/// </summary>
		void Revive(Session s, bool ads)
		{
			Account a = s.Account;
			a.Daily(DateTime.Now);
			int cost = ads ? 0 : m_Table.GetContinueCost(0);
			if (s.Revives >= (int)Const("GameLimitCount") || a.AdsCount[0] >= (int)Const("DailyLimitCount") || a.Gold < cost)
			{
				Send(s, "game_revive_fail");
				return;
			}
			a.Gold -= cost;
			a.AdsCount[0]++;
			s.Revives++;
			int before = s.ActorId;
			Send(s, "game_revive_result", "id", before, "ads", ads);
			Send(s, "update_gold", "point", a.Gold);
			Spawn(s);
			foreach (Session m in s.Room.Members)
			{
				if (m != s)
					Send(m, "destroy_actor", "id", before, "decay", false);
				CreateActor(m, s);
			}
		}

		/// <summary>
		/// leave_request, a new login or a lost connection: a wait is cancelled (matching_wait_cancel),
		/// a running match ends with game_result unless the robot is dead and already had it.
		/// </summary>
		void LeaveMatch(Session s, bool reply)
		{
			if (s.Waiting >= 0)
			{
				int gametype = s.Waiting;
				s.Waiting = -1;
				if (reply)
					Send(s, "matching_wait_cancel");
				List<Session> waiting = m_Sessions.Where(x => x.Waiting == gametype).ToList();
				foreach (Session w in waiting)
					Send(w, "match_user_count", "current", waiting.Count, "minimumplayer", MinimumPlayers);
				return;
			}
			Room room = s.Room;
			if (room == null)
				return;
			if (room.Started)
			{
				if (s.Hp > 0)
					GameResult(s, 1);
				foreach (Session m in room.Members.Where(m => m != s))
					Send(m, "leave_actor", "id", s.ActorId);
			}
			else if (reply)
			{
				Send(s, "matching_wait_cancel");
			}
			room.Members.Remove(s);
			s.Room = null;
			if (room.Members.Count == 0)
				room.Timer?.Dispose();
		}
	}
}
