/*
 * Keeps the client's session with the game server and applies what the server sends to the rest of
 * the game. A lazily created singleton that survives scene loads owns one Networks connection:
 * Update pumps it, and LateUpdate flushes queued writes once per frame. Incoming packets reach
 * OnPacket, which does one of three things: buffers them until the gameplay scene is ready, holds
 * spawn items until their creator is gone, or passes them to ParsePacket. ParsePacket switches on
 * the PACKET id and updates shared state (m_State, the player's MyAssetData, the m_DailyTimes
 * timers, the minimap bitmap) and calls into PlayManager, GameMain and SPManager. The Send methods
 * work the other way: they write named fields into a stream for the server, or in single play call
 * SinglePlay directly.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using JsonFx.Json;

/// <summary>
/// Every access goes through Instance, which creates the component on demand. Unity invokes the
/// Update and LateUpdate callbacks below every frame for that one object.
/// </summary>
public class GameManager : MonoBehaviour
{
	/// <summary>
	/// Set once by the Instance getter and never cleared by this class.
	/// </summary>
	private static GameManager	s_GameManager;

	/// <summary>
	/// The main server connection; LatencyTest builds its own short-lived Networks objects and
	/// never touches this one.
	/// </summary>
	private	Networks			m_Network;
	
	/// <summary>
	/// Session phase. Update, the Send methods and several packet handlers check it before acting,
	/// so changing when it is assigned changes which traffic is sent.
	/// </summary>
	private	State				m_State = State.Offline;
	private	bool				m_Connected = false;
	/// <summary>
	/// Stays at -1 until a server_version packet arrives; until then Send uses the Networks
	/// object's own Version.
	/// </summary>
	private	int					m_Version = -1;

	private	Protocol			m_Protocol;
	
	/// <summary>
	/// 0 means not matching. 1 or 2 is the type from a matching_wait packet, with PopupMatchWait
	/// open. 3 is set by matching_complete, with MatchingWait open. OnDisconnected and info_room
	/// pick which UI to close by this value.
	/// </summary>
	private	int					m_MatchingWaitType = 0;
	public	bool				m_RouletteScene = false;
	public	bool				m_HelpScene = false;

	/// <summary>
	/// Time.realtimeSinceStartup of the last Send. It stays 0 until something is sent, and Update
	/// sends no keepalive while it is 0.
	/// </summary>
	private	float				m_SendTimer;
	/// <summary>
	/// Stamped by ParsePacket for every handled packet. Connect resets it to 0, so the 20 s receive
	/// timeout can fire quickly if no packet follows.
	/// </summary>
	private	float				m_RecvTimer;

	/// <summary>
	/// While true, OnPacket stores most packets in m_ScenePacket instead of parsing them.
	/// FlushScenePacket replays them in arrival order and clears the flag.
	/// </summary>
	private	bool				m_WaitGamePlay;
	/// <summary>
	/// Read streams kept across frames until the gameplay scene is ready. The list is cleared on
	/// Connect, WaitGamePlay and a matching cancel.
	/// </summary>
	private	List<Protocol.ReadStream> m_ScenePacket = new List<Protocol.ReadStream>();

	private	float				m_DirectionX;
	
	/// <summary>
	/// Counts enum_lobby_rank entries received since the last lobby_rank_result, which reads the
	/// count and resets it to 0.
	/// </summary>
	private	int					m_RecvEnumRank = 0;

	/// <summary>
	/// Handles of the running parts-gauge coroutines. get_parts stops the old one before starting a
	/// new one, so at most one gauge animation per kind runs.
	/// </summary>
	public	Coroutine			m_AtkRoutineHandle = null;
	public	Coroutine			m_DefRoutineHandle = null;

	/// <summary>
	/// Filled by social_login_result and used by SocialReconnect to switch the auth id before
	/// reconnecting.
	/// </summary>
	private	string				m_SocialAccountId;
	private	int					m_SocialSessionkey;
	
	/// <summary>
	/// Each server_connect_request starts its latency test 5 s later than the one before: 0 s, 5 s,
	/// 10 s and so on.
	/// </summary>
	private	int					m_LatencyTestCount = 0;

	/// <summary>
	/// Flat bit index into m_Minimap whose cell is not drawn on the radar. -1 skips nothing,
	/// because no bit index is negative.
	/// </summary>
	public	int					m_MinimapMyPos = -1;
	/// <summary>
	/// Minimap bitmap of 100 rows of 13 bytes. Each bit is one cell, so a row holds 104 columns.
	/// DecodeRLE and DecodeRLEMask write into it.
	/// </summary>
	private	byte[]				m_Minimap = new byte[100*13];
	/// <summary>
	/// Pool of radar markers. UpdateMinimap reuses them in order, adds new ones when it runs out,
	/// and hides the rest.
	/// </summary>
	private	List<RectTransform>	m_EnemyRadar = new List<RectTransform>();
	
	/// <summary>
	/// Deadlines indexed by SchaduleType or by fixed numbers. Slots 6 to 11 are per-robot gather
	/// cooldowns for robot ids 10 to 15. Slot 14 is the last gold-ad time, slot 20 the rank page
	/// refresh, and slot 21 the end of the rank season.
	/// </summary>
	public	DateTime[]			m_DailyTimes = new DateTime[22];

	/// <summary>
	/// Actor id of the local player. create_actor sets it when the player flag is set, and it is
	/// used to find the previous own actor on a respawn.
	/// </summary>
	private int					m_Id = 0;
	private int					m_EnterPoint = 100;
	private int					m_Sound = 0;
	private bool				m_SelfDead = false;
	public int					m_SelectMode = 10;
	public int					m_CountryCode = 0;
	public int					m_RecentCharacterID = 10;
	public int					m_RecentWeaponType = 1;
	public int					m_RecentGameType = 0;
	public Quality				m_Quality = Quality.Medium;
	public bool					m_SelfLeaveGame = false;
	public bool					m_LoadScene = false;
	public string				m_RecentFlag = string.Empty;
	public string				m_KillerText = string.Empty;
	/// <summary>
	/// Robot ids run from 10 upward. Code that needs a small index (lobby robot, gather slot) uses
	/// SelectBot % 10.
	/// </summary>
	private	int					m_SelectBot = 10;
	private	int					m_MinimapToggle = 0;
	
	public	MyAssetData			m_MyAssetData = new MyAssetData();
	/// <summary>
	/// The four recent flag keywords. The elements stay null until SaveLoadFlag(false) creates them
	/// during LoadData.
	/// </summary>
	public	Flag[]				m_Flag = new Flag[4];
	private bool				m_BackupGame = false;
	/// <summary>
	/// m_PingTime is stamped by SendPing. m_Latency is the round trip in milliseconds, set when the
	/// pong arrives.
	/// </summary>
	private	float				m_PingTime;
	private	int					m_Latency;

	public	GameType			m_GameType = GameType._FREEFORALL;
	
	public	int					m_SurvivalActivetime = 0;
	public	int					m_SurvivalOpencycle = 0;
	public	int					m_FacebookLogin = 0;
	public	int					m_LastmanStandingActivetime = 0;
	public	int					m_LastmanStandingOpencycle = 0;
	/// <summary>
	/// Start points of the repeating mode windows. SurvivalEnterPossible and ModeTime take the
	/// seconds since the pivot modulo the open cycle.
	/// </summary>
	public	DateTime			m_SurvivalPivot = new DateTime();
	public	DateTime			m_LastmanStandingPivot = new DateTime();
	public	DateTime			m_MatchingCountdown = new DateTime();
	
	public	bool				m_FlagMode = false;
	private	int					m_UserCode = 0;
	private	int					m_MatchingCancelType = 0;
	
	/// <summary>
	/// create_spawnitem packets held back until their delay has run out and their creator is gone
	/// or dead; FlushPacketQueue drains it each frame.
	/// </summary>
	private	List<QueuePacket>	m_QueuePacket = new List<QueuePacket>();
	
	/// <summary>
	/// One radar marker per megabot. UpdateMegabotMinimap adds and removes entries, and
	/// UpdateMegabotPosition positions their markers.
	/// </summary>
	private	List<MegabotMinimap>	m_MegabotMinimap = new List<MegabotMinimap>();
	
	/// <summary>
	/// A deferred create_spawnitem stream together with its remaining delay in seconds and the
	/// creator to look up with FindTarget.
	/// </summary>
	private class QueuePacket
	{
		public	float				delay;
		public	int					creator_id;
		public	int					creator_type;
		public	Protocol.ReadStream	stream;
		
		public QueuePacket(float _delay, int _creator_id, int _creator_type, Protocol.ReadStream _stream)
		{
			delay		= _delay;
			creator_id	= _creator_id;
			creator_type	= _creator_type;
			stream		= _stream;
		}
	}
	
	
	/// <summary>
	/// Last reported map position of one megabot, plus the radar GameObject that
	/// UpdateMegabotPosition moves and that is destroyed on removal.
	/// </summary>
	private class MegabotMinimap
	{
		public	int 			id;
		public	float 			posx;
		public	float 			posz;
		public	GameObject		radar;
		
		public MegabotMinimap(int _id, float _posx, float _posz, GameObject _radar)
		{
			id			= _id;
			posx		= _posx;
			posz		= _posz;
			radar		= _radar;
		}
	}
	
	/// <summary>
	/// Incoming packet ids as returned by stream.GetID(). The numbers must match the server's. An
	/// id not listed here matches no case in ParsePacket and is ignored.
	/// </summary>
	private enum PACKET
	{
		server_version = 2,
		create_actor = 3,
		destroy_actor = 5,
		leave_actor = 6,
		updatestate_result = 32,
		shoottest_result_multitarget = 33,
		shoottest_result = 36,
		respawn_result = 37,
		info_room = 39,
		update_ranking = 40,
		refresh_kill_count = 41,
		load_complete = 46,
		purchase_result = 48,
		update_bomb_damage = 54,
		roulette_result = 57,
		bot_enable = 58,
		updateminimap = 59,
		updateminimapmask = 60,
		update_hp = 68,
		info_level = 69,
		ping = 70,
		pong = 71,
		create_jaco = 72,
		destroy_jaco = 73,
		create_explosion_item = 74,
		destroy_explosion_item = 75,
		update_explosion_item_damge = 76,
		get_skill_result = 77,
		purchase_success = 79,
		purchase_fail = 80,
		user_count = 81,
		update_my_ranking = 82,
		server_disconnect = 87,
		create_drone = 88,
		update_drone_state_result = 90,
		create_account_result = 92,
		login_account_result = 94,
		shoot_drone_result = 98,
		game_revive_result = 103,
		create_spawnitem = 104,
		destroy_spawnitem = 105,
		get_parts = 107,
		server_redirection = 108,
		upgrade_skin = 109,
		upgrade_parts = 110,
		game_result = 111,
		game_retry_result = 113,
		robot_unlock_result = 118,
		create_popup = 119,
		charging_robot_result = 121,
		hole_dead_result = 124,
		server_connect_request = 125,
		latencytest_complete = 127,
		shoot_ready_result = 130,
		get_special_item_result = 131,
		update_barrier_state = 132,
		clear_special_item = 133,
		start_teleport = 134,
		bombball_target = 135,
		bombball_bomb_result = 137,
		set_reduction = 138,
		charging_object_result = 140,
		create_actor_lite = 142,
		shoottest_result_lite = 143,
		continue_game_result = 144,
		update_survival_zone = 145,
		duration_damage = 147,
		survival_user = 148,
		self_dead = 149,
		update_drone_bomb_damage = 150,
		drone_change_type = 151,
		matching_wait = 152,
		matching_wait_cancel = 153,
		survival_info = 154,
		update_coin = 155,
		matching_complete = 156,
		create_spawnitem_lite = 158,
		gather_result = 160,
		ads_state = 161,
		ads_result = 163,
		flag_count_result = 165,
		reconnect_result = 166,
		social_login_result = 169,
		purchase_finish = 174,
		robot_info = 175,
		spawngenerator_poweroff = 176,
		kill_count = 177,
		enum_botkillcount = 179,
		equal_flagcount = 180,
		debug_drawray = 181,
		cannon_crash_result = 183,
		drop_drone = 186,
		update_nickname_result = 187,
		dead_state = 188,
		match_user_count = 189,
		bot_dead = 193,
		update_grade = 194,
		emoticon_result = 196,
		mode_enable = 197,
		game_revive_fail = 199,
		lobby_rank_result = 201,
		enum_lobby_rank = 202,
		laserburn_damage = 205,
		rankseason_lefttime = 206,
		lobby_rank_result_lite = 207,
		get_megabotparts = 210,
		update_gold = 212,
		lobby_totalrank_result = 213,
		megabot_timeout = 215,
		megabot_minimap = 216,
		megabot_remaintime = 218,
	}
	
	/// <summary>
	/// Session phases. Connect sets Online, login_account_result sets Lobby, server_redirection
	/// sets ReConnect, LaunchGame sets Loading and then GamePlay or SinglePlay, PopupGameResult
	/// sets the result states, EndGame returns to Lobby, and SocialReconnect sets Offline.
	/// </summary>
	private enum State
	{
		Offline = 0,
		Online = 1,
		Matching = 2,
		Loading = 3,
		GamePlay = 4,
		GameResult = 5,
		Lobby = 6,
		LoginWait = 7,
		LobbyMove = 8,
		ReConnect = 9,
		SinglePlay = 10,
		SinglePlayResult = 11,
	}
	
	/// <summary>
	/// Creates the manager on first use on a new GameObject that survives scene loads, so later
	/// scenes reuse the same connection and state.
	/// </summary>
	public static GameManager Instance
	{
		get
		{
			if (GameManager.s_GameManager == null)
			{
				GameObject	obj	= new GameObject();
				obj.name		= "[GameManager]";
				GameManager.s_GameManager	= obj.AddComponent<GameManager>();
				// Init must run before LoadData. The field is already assigned at this point, so
				// the Instance reads inside LoadData return this object instead of creating
				// another.
				GameManager.s_GameManager.Init();
				DontDestroyOnLoad(obj);
				GameManager.s_GameManager.LoadData();
			}
			
			return GameManager.s_GameManager;
		}
	}
	
	/// <summary>
	/// Loads the protocol asset, builds the network with it and subscribes the packet and
	/// disconnect callbacks. Without the protocol resource the next line throws.
	/// </summary>
	private void Init()
	{
		Protocol	protocol	= Resources.Load("protocol") as Protocol;
		protocol.Init();
		m_Protocol		= protocol;
		m_Network		= new Networks();
		m_Network.SetProtocol(protocol);
		m_Network.onPacket	+= OnPacket;
		m_Network.onDisconnected	+= OnDisconnected;
		// The ad reset slots start at DateTime.MaxValue so LeftTime stays hugely positive and
		// UpdateAdsState resets nothing until a real deadline is written.
		for (int i = (int)SchaduleType.ReviveAdsReset; i <= (int)SchaduleType.GoldAdsReset; ++i)
			m_DailyTimes[i] = DateTime.MaxValue;
		m_SelectBot = 10;
	}
	
	/// <summary>
	/// Connects and waits in 0.1 s steps until login moves the state to Lobby or the connection
	/// drops. Each redirection (ReConnect state) disconnects, waits 5 s and connects again.
	/// </summary>
	public IEnumerator LoginServer()
	{
		int	directioncount = 0;
		
		yield return StartCoroutine(GameMain.Instance.ConnectServer(0));
		if (IsOnline())
		{
			while (m_State != State.Lobby && IsOnline())
			{
				if (m_State == State.ReConnect)
				{
					++directioncount;
					Disconnect();
					// The count rises on every redirect. The first and second reconnect, and the
					// third redirect ends the coroutine, so there are at most two reconnections.
					if (directioncount > 2)
						yield break;
					
					yield return new WaitForSeconds(5.0f);
					// LoginWait takes the state out of ReConnect, so the same redirect is not
					// handled twice while the new connection is made.
					m_State	= State.LoginWait;
					yield return StartCoroutine(GameMain.Instance.ConnectServer(0));
					if (IsOnline() == false)
						yield break;
				}
				
				yield return new WaitForSeconds(0.1f);
			}
		}
	}
	
	void Awake()
	{
	}
	
	/// <summary>
	/// Only the packet callback is removed here.
	/// </summary>
	public void OnDestroy()
	{
		if (m_Network != null)
			m_Network.onPacket	-= OnPacket;
	}
	
	/// <summary>
	/// Called by the network when the link drops. During gameplay a recovery coroutine starts, and
	/// any open matching UI is closed according to m_MatchingWaitType.
	/// </summary>
	public void OnDisconnected()
	{
		m_Connected	= false;

		if (m_State == State.GamePlay)
			StartCoroutine(DisconnectInGame());
		
		if (m_MatchingWaitType == 1 || m_MatchingWaitType == 2)
			SPManager.Instance.Close("PopupMatchWait", "fadeout");
		if (m_MatchingWaitType == 3)
		{
			SPManager.Instance.Open("Main");
			SPManager.Instance.Close("MatchingWait");
		}
	}
	
	/// <summary>
	/// Shows the wait overlay, tries a full login again, and resumes the match by sending
	/// continue_game if the server reported a backup game at login. Otherwise it closes the overlay
	/// and ends the game with result state 2.
	/// </summary>
	private IEnumerator DisconnectInGame()
	{
		NetworkWait.Open(true);
		yield return new WaitForSeconds(1f);

		yield return StartCoroutine(Instance.LoginServer());
		if (Instance.IsOnline() && Instance.BackupGame)
		{
			// Actors are released before asking to continue, so the server's create packets
			// rebuild the scene from nothing.
			PlayManager.Instance.ReleaseAll();
			
			Protocol.WriteStream	stream	= Instance.CreateStream("continue_game");
			Instance.Send(stream);
		}
		else
		{
			NetworkWait.Close();
			yield return StartCoroutine(EndGame(false, 2, false));
		}
	}
	
	public Networks Networks
	{
		get
		{
			return m_Network;
		}
	}
	
	/// <summary>
	/// Resolves the address and tries each IP in turn with a 2 s timeout, stopping at the first
	/// success. If none succeed, m_State and m_Connected are left unchanged.
	/// </summary>
	public IEnumerator Connect(string addr, ushort port, bool secure)
	{
		// Clearing the scene buffer and the wait flag here keeps packets from an earlier session
		// from being replayed into a new one.
		m_WaitGamePlay = false;
		m_RecvTimer = 0;
		
		m_ScenePacket.Clear();
		IPAddress[] host = m_Network.GetHost(addr);
		for (int i = 0; i < host.Length; i++)
		{
			yield return m_Network.ConnectTCP(host[i], port, 2.0f);
			if (m_Network.IsConnected())
			{
				m_State = State.Online;
				// The version is reset so the new server's server_version packet decides the
				// protocol version again.
				m_Version = -1;
				m_Connected = true;
				break;
			}
		}
	}
	
	public bool IsOnline()
	{
		if (m_Connected == false)
			return false;
		
		return true;
	}
	
	/// <summary>
	/// True only while connected and a server_redirection packet has asked for a reconnect.
	/// </summary>
	public bool HasRedirectionRequest()
	{
		if (m_Connected == false || m_State != State.ReConnect)
			return false;

		return true;
	}

	public bool IsLobby()
	{
		return (m_State == State.Lobby) ? true : false;
	}
	
	public bool IsGameplay()
	{
		// The result screens count as gameplay too, so callers treat the time after death the same
		// as play.
		return (m_State == State.GamePlay || m_State == State.GameResult || m_State == State.SinglePlay || m_State == State.SinglePlayResult) ? true : false;
	}
	
	public bool IsSingleplay()
	{
		// Needs both the single game type and a single-play state. Many Send methods instead test
		// m_State == SinglePlay alone, which does not include the SinglePlayResult state.
		return (m_GameType == GameType._SINGLE && (m_State == State.SinglePlay || m_State == State.SinglePlayResult)) ? true : false;
	}

	public	Protocol.WriteStream CreateStream(string id)
	{
		return m_Network.CreateStream(id);
	}
	
	public void LateUpdate()
	{
		//!<!! 중요 : 네트워크는 프레임 마지막에 Flush를 해줘야 한다. 그래야 쿼리 포장이 효율적.
		//	즉, 스트림 쓰기 호출 후 Flush 호출을 하면 한개의 패킷이 만들어지고
		//	다른 스트림을 써 주고 Flush를 호출하면 두개의 패킷을 만들어서 자잘한 처리가 발생해서 효율이 나빠진다.
		//	그러므로 Flush는 꼭 프레임 마지막에 가능한 한번만 호출해 주기를 바란다.
		if (m_Network != null)
			m_Network.Flush();
	}
	
	public void Update()
	{
		if (m_Network != null)
			m_Network.Update();

		// Keepalives are only needed during a match or while matching.
		if (m_State == State.GamePlay || m_State == State.GameResult || m_MatchingWaitType != 0)
		{
			// Send restamps m_SendTimer, so this sends one keepalive per 5 s of outgoing silence.
			if (m_SendTimer != 0.0f && Time.realtimeSinceStartup - m_SendTimer > 5.0f && Instance.IsOnline())
			{
				Protocol.WriteStream	stream	= CreateStream("keepalive");
				Send(stream);
			}
		}
		
		if (IsOnline() && m_State == State.GamePlay)
		{
			// In GamePlay, 20 s with no parsed packet while the own player is alive counts as a
			// lost server. Packets still sitting in the scene buffer or the spawn queue do not
			// refresh the timer.
			if ((Time.realtimeSinceStartup - m_RecvTimer) > 20f && PlayManager.Instance.PlayerIsDead() == false)
				ServerDisconnect();
		}
		
		UpdateAdsState();
		FlushPacketQueue(Time.deltaTime);
	}
	
	/// <summary>
	/// Resets each ad counter when its deadline in m_DailyTimes has passed, then moves that
	/// deadline to one day later, so each counter resets at most once per day on this path.
	/// </summary>
	private void UpdateAdsState()
	{
		for (int i = (int)SchaduleType.ReviveAdsReset; i <= (int)SchaduleType.GoldAdsReset; ++i)
		{
			if (LeftTime((SchaduleType)i).TotalSeconds <= 0.0)
			{
				if (i == (int)SchaduleType.ReviveAdsReset)
				{
					m_MyAssetData.m_DailyReviveCount = 0;
					m_MyAssetData.m_ReviveCount = 0;
				}
				else if (i == (int)SchaduleType.HiddenAdsReset)
				{
					m_MyAssetData.m_HiddenAdsCount = 0;
				}
				else if (i == (int)SchaduleType.GoldAdsReset)
				{
					m_MyAssetData.SetInt(AssetType.gold_ads_count, 0);
				}
				
				// Without moving the deadline forward, the counter would be reset again on every
				// frame.
				m_DailyTimes[i] = DateTime.Now.AddDays(1.0f);
			}
		}
	}
	
	/// <summary>
	/// Stamps the keepalive timer and sends with the server's version once known, else with the
	/// network default. The data is only written out at the next Flush.
	/// </summary>
	public void Send(Protocol.WriteStream stream)
	{
		m_SendTimer	= Time.realtimeSinceStartup;
		m_Network.Send(stream, 	m_Version != -1 ? m_Version : m_Network.Version);
	}
	
	public void Disconnect()
	{
		m_Connected	= false;	
		m_Network.DisConnect();
	}
	
	/// <summary>
	/// Replays buffered packets through ParsePacket directly. Buffered create_spawnitem packets
	/// therefore skip the creator delay queue.
	/// </summary>
	public void FlushScenePacket()
	{
		for (int i = 0; i < m_ScenePacket.Count; i++)
			ParsePacket(m_ScenePacket[i]);

		m_WaitGamePlay	= false;
		m_ScenePacket.Clear();
	}
	
	/// <summary>
	/// Starts buffering gameplay packets until load_complete arrives. Anything already buffered is
	/// dropped.
	/// </summary>
	public void WaitGamePlay()
	{
		m_WaitGamePlay	= true;
		m_ScenePacket.Clear();
	}

	/// <summary>
	/// Fades the lobby out for 0.3 s and then replays the buffered packets. If the link dropped
	/// while buffering, the in-game recovery starts afterwards, because OnDisconnected only starts
	/// it during GamePlay.
	/// </summary>
	IEnumerator StartGamePlay()
	{
		GameMain.Instance.m_SceneMain.SetAlbabotCameraEnable(false);
		GameMain.Instance.m_SceneMain.FadeOut();
		yield return new WaitForSeconds(0.3f);
		FlushScenePacket();
		
		if (m_Connected == false)
			StartCoroutine(DisconnectInGame());
	}
	
	/// <summary>
	/// While waiting for gameplay, all packets except the five matching and popup ids are buffered,
	/// and the buffered load_complete starts StartGamePlay. Outside buffering, a create_spawnitem
	/// with a nonzero creator is queued and everything else is parsed at once.
	/// </summary>
	public void OnPacket(Protocol.ReadStream stream)
	{
		if (m_WaitGamePlay && stream.GetID() != (int)PACKET.matching_wait &&
			stream.GetID() != (int)PACKET.matching_wait_cancel && stream.GetID() != (int)PACKET.create_popup &&
			stream.GetID() != (int)PACKET.match_user_count && stream.GetID() != (int)PACKET.matching_complete)
		{
			m_ScenePacket.Add(stream);
			// load_complete goes into the buffer like the others, so LaunchGame runs when the
			// buffer is replayed, after the packets that came before it.
			if (stream.GetID() == (int)PACKET.load_complete)
				StartCoroutine(StartGamePlay());
			return;
		}

		if (m_WaitGamePlay)
		{
			// A cancel or a popup ends the wait and drops the buffer, because the match will not
			// start. The packet itself then falls through and is parsed.
			if (stream.GetID() == (int)PACKET.matching_wait_cancel || stream.GetID() == (int)PACKET.create_popup)
			{
				m_WaitGamePlay	= false;
				m_ScenePacket.Clear();
			}
		}
		
		if (stream.GetID() == (int)PACKET.create_spawnitem)
		{
			float	delay		= stream.GetFloat("delay");
			int		creator_id	= stream.GetInt("creator_id");
			int		creator_type= stream.GetInt("creator_type");
			
			// Creator id 0 means there is no creator to wait for, so the item is created at once.
			if (creator_id != 0)
			{
				AddQueuePacket(delay, creator_id, creator_type, stream);
				return;
			}
		}
		
		ParsePacket(stream);
	}
	
	/// <summary>
	/// Counts every queued packet's delay down by dt. A packet is parsed and removed only once its
	/// delay is at or below 0 and its creator cannot be found or is dead. A live creator keeps the
	/// packet queued past its delay.
	/// </summary>
	private	void FlushPacketQueue(float dt)
	{
		int		i = 0;
		while (i < m_QueuePacket.Count)
		{
			m_QueuePacket[i].delay	-= dt;
			Target		creator	= PlayManager.Instance.FindTarget(m_QueuePacket[i].creator_type, m_QueuePacket[i].creator_id);
			
			if (m_QueuePacket[i].delay <= 0)
			{
				if (creator == null || (creator != null && creator.IsDead()) )
				{
					ParsePacket(m_QueuePacket[i].stream);
					m_QueuePacket.RemoveAt(i);
					// RemoveAt moves the next entry into index i, so i is not increased on this
					// path.
					continue;
				}
			}
			++i;
		}
	}
	
	private	void AddQueuePacket(float delay, int creator_id, int creator_type, Protocol.ReadStream stream)
	{
		m_QueuePacket.Add(new QueuePacket(delay, creator_id, creator_type, stream));
	}
	
	public float DirectionX
	{
		get
		{
			return m_DirectionX;
		}
	}
	
	/// <summary>
	/// Applies one packet to game state. The receive timer is stamped first, so even ids with no
	/// case, or with an empty case, count as server activity.
	/// </summary>
	private	void ParsePacket(Protocol.ReadStream stream)
	{
		m_RecvTimer	= Time.realtimeSinceStartup;
		
		switch ((PACKET)stream.GetID())
		{
		case PACKET.server_version:
			{
				m_Version	= stream.GetInt("ver");
				m_Network.ServerVerion	= m_Version;
				// From server version 16 on, the network's LZ mode is switched on.
				if (m_Version >= 16)
					m_Network.LZEnable(true);
			}
			break;
			
		case PACKET.update_gold:
			m_MyAssetData.SetInt(AssetType.point, stream.GetInt("point"));
			break;
			
		case PACKET.login_account_result:
			{
				// Entering Lobby ends LoginServer's wait loop.
				m_State	= State.Lobby;
				m_MyAssetData.SetInt(AssetType.point, stream.GetInt("point"));
				int		expire_10m		= stream.GetInt("expire_10m");
				int		roulette_time	= stream.GetInt("roulette_time");
				// Slot 1 and the roulette slot become absolute deadlines from relative seconds,
				// and slot 3 is set to the current time.
				m_DailyTimes[1]	= DateTime.Now.AddSeconds(expire_10m);
				m_DailyTimes[(int)SchaduleType.Roulette]	= DateTime.Now.AddSeconds(roulette_time);
				m_DailyTimes[3]	= DateTime.Now;
				m_MyAssetData.SetInt(AssetType.noads, stream.GetInt("noads"));
				m_CountryCode	= stream.GetInt("countrycode");
				for (int i = 0; i < 6; ++i)
					m_MyAssetData.SetRobotUnlock(10 + i, stream.GetInt(string.Format("unlock{0}", 10 + i)));
				m_BackupGame	= stream.GetBool("backup");
				int		survival_time	= stream.GetInt("survival_time");
				// The server sends how many seconds ago the cycle started, so the pivot is now
				// minus that. For example, survival_time 90 puts the pivot 90 s in the past.
				m_SurvivalPivot			= DateTime.Now.AddSeconds(-survival_time);
				m_SurvivalActivetime	= stream.GetInt("survival_activetime");
				m_SurvivalOpencycle		= stream.GetInt("survival_opencycle");
				int		lastmanstanding_time	= stream.GetInt("lastmanstanding_time");
				m_LastmanStandingPivot			= DateTime.Now.AddSeconds(-lastmanstanding_time);
				m_LastmanStandingActivetime		= stream.GetInt("lastmanstanding_activetime");
				m_LastmanStandingOpencycle		= stream.GetInt("lastmanstanding_opencycle");
				for (int i = 0; i < 6; ++i)
					m_DailyTimes[6 + i]	= DateTime.Now.AddSeconds(stream.GetInt(string.Format("gather{0}", 10 + i)));
				int		goldboost				= stream.GetInt("goldboost");
				int		free_roulette_ticket	= stream.GetInt("free_roulette_ticket");
				int		inapp_roulette_ticket	= stream.GetInt("inapp_roulette_ticket");
				m_UserCode	= stream.GetInt("usercode");
				string	nickname	= stream.GetString("nickname");
				// An empty or missing nickname keeps the local one, which LoadData set.
				if (nickname != null && nickname.Length > 0)
					m_MyAssetData.SetString(AssetType.nickname, nickname);
				m_MyAssetData.SetInt(AssetType.goldboost, goldboost);
				m_MyAssetData.SetInt(AssetType.free_roulette_ticket, free_roulette_ticket);
				m_MyAssetData.SetInt(AssetType.inapp_roulette_ticket, inapp_roulette_ticket);
				// Clears the mode 0 record to six zero entries until enum_botkillcount supplies
				// real data.
				m_MyAssetData.SetRecord(0, new int[6], new int[6], new int[6]);
			}
			break;
			
		// The lite variant carries only the base fields. The rest keep the defaults below: full hp
		// equal to maxhp, no buffs, no shield and skin 0.
		case PACKET.create_actor:
		case PACKET.create_actor_lite:
			{
				int		id			= stream.GetInt("id");
				bool	player		= stream.GetBool("player");
				string	nickname	= stream.GetString("nickname");
				int		characterid	= stream.GetInt("character_id");
				float	posx		= stream.GetFloat("pos_x");
				float	posy		= stream.GetFloat("pos_y");
				int		weapontype	= stream.GetInt("weapontype");
				float	speed		= stream.GetFloat("speed");
				float	maxhp		= stream.GetFloat("maxhp");
				float	maxshield	= stream.GetFloat("max_shield");
				int		grade		= stream.GetInt("grade");
				int		hp					= (int)maxhp;
				int		powertime			= 0;
				float	buff_rangeup		= 0f;
				int		buff_speed			= 0;
				int		buff_spread_attack	= 0;
				float	buff_magnetic_timer	= 0f;
				float	shield				= 0f;
				float	shield_recover_delay= 0f;
				float	buff_reload_speed	= 0f;
				int		buff_dash_up		= 0;
				float	buff_shield_speedup	= 0f;
				int		skin				= 0;
				if (stream.GetID() != (int)PACKET.create_actor_lite)
				{
					hp					= stream.GetInt("hp");
					powertime			= stream.GetInt("powertime");
					buff_rangeup		= stream.GetFloat("buff_rangeup");
					buff_speed			= stream.GetInt("buff_speed");
					buff_spread_attack	= stream.GetInt("buff_spread_attack");
					buff_magnetic_timer	= stream.GetFloat("buff_magnetic_timer");
					shield				= stream.GetFloat("shield");
					shield_recover_delay= stream.GetFloat("shield_recover_delay");
					buff_reload_speed	= stream.GetFloat("buff_reload_speed");
					buff_dash_up		= stream.GetInt("buff_dash_up");
					buff_shield_speedup	= stream.GetFloat("buff_shield_speedup");
					skin				= stream.GetInt("skin");
				}
				
				// A player actor is the local robot. If an old own actor exists, this is a
				// respawn: its facing is kept, it is destroyed and the camera switches. Otherwise
				// it is a first spawn, and the chosen character and weapon are recorded.
				if (player)
				{
					Player	before	= PlayManager.Instance.FindPlayer(m_Id);
					if (before != null)
					{
						m_DirectionX	= before.DirectionX;
						PlayManager.Instance.PopupCount	= 0;
						PlayManager.Instance.DestroyActor(m_Id, false, false);
						PlayManager.Instance.m_PlayerControl.CameraChange();
					}
					else
					{
						m_DirectionX		= 0f;
						m_RecentCharacterID	= characterid;
						m_RecentWeaponType	= weapontype;
					}
					GameMain.Instance.m_SceneIngame.SetMegaMode(0, 0f);
					// Updated after the old actor has been found and destroyed by the previous
					// m_Id.
					m_Id	= id;
				}
				
				// The server's 2D y becomes world z with height 0, as in the other position
				// packets. A negative powertime is replaced by 5.
				PlayManager.Instance.CreatePlayer(id, characterid, player, new Vector3(posx, 0f, posy), Quaternion.identity, nickname, hp, (powertime < 0) ? 5 : powertime, (WeaponType)weapontype, speed, maxhp, buff_rangeup, buff_speed, buff_spread_attack, buff_magnetic_timer, shield, maxshield, shield_recover_delay, buff_reload_speed, buff_dash_up, buff_shield_speedup, skin, grade);
			}
			break;
			
		case PACKET.destroy_actor:
			PlayManager.Instance.DestroyActor(stream.GetInt("id"), stream.GetBool("decay"), false);
			break;
			
		case PACKET.leave_actor:
			PlayManager.Instance.LeaveActor(stream.GetInt("id"));
			break;
			
		case PACKET.updatestate_result:
			{
				int		id			= stream.GetInt("id");
				int		walkstate	= stream.GetInt("walkstate");
				float	xx			= stream.GetFloat("xx");
				float	yy			= stream.GetFloat("yy");
				float	dirx		= stream.GetFloat("dirx");
				float	posx		= stream.GetFloat("posx");
				float	posz		= stream.GetFloat("posz");
				// Height components are passed as 0, so sync only moves actors on the ground
				// plane.
				PlayManager.Instance.UpdateSync(id, walkstate, xx, yy, dirx, 0f, posx, 0f, posz);
			}
			break;
			
		case PACKET.shoottest_result:
		case PACKET.shoottest_result_lite:
			{
				int		id			= stream.GetInt("id");
				float	targetpos_x	= stream.GetFloat("targetpos_x");
				float	targetpos_y	= stream.GetFloat("targetpos_y");
				float	targetpos_z	= stream.GetFloat("targetpos_z");
				int		weapontype	= stream.GetInt("weapontype");
				int		bulletid	= stream.GetInt("bulletid");
				int		fall		= stream.GetInt("fall");
				int		targetid		= 0;
				int		targethp		= 0;
				int		damage			= 0;
				int		targettype		= 0;
				float	explosion_time	= 0f;
				int		target_shield	= 0;
				bool	critical		= false;
				// Lite shots carry no hit data, so target id, hp and damage stay 0 and critical
				// stays false.
				if (stream.GetID() != (int)PACKET.shoottest_result_lite)
				{
					targetid		= stream.GetInt("targetid");
					targethp		= stream.GetInt("targethp");
					damage			= stream.GetInt("damage");
					targettype		= stream.GetInt("targettype");
					explosion_time	= stream.GetFloat("explosion_time");
					target_shield	= stream.GetInt("target_shield");
					critical		= stream.GetBool("critical");
				}
				Vector3	targetpos	= new Vector3(targetpos_x, targetpos_y, targetpos_z);
				PlayManager.Instance.ShootTestResult(id, targetpos, targetid, targethp, (WeaponType)weapontype, damage, (_CHARACTERTYPE)targettype, explosion_time, target_shield, bulletid, critical, fall);
			}
			break;
			
		case PACKET.respawn_result:
			{
				int		id		= stream.GetInt("id");
				float	posx	= stream.GetFloat("pos_x");
				float	posy	= stream.GetFloat("pos_y");
				int		hp		= stream.GetInt("hp");
				PlayManager.Instance.PlayContinue(id, new Vector3(posx, 0f, posy), hp);
			}
			break;
			
		// Map setup for a new room: the game type is taken from the packet, the minimap bitmap is
		// zeroed, the matching UI is closed, and the mode's entry cost is taken from the local
		// point balance.
		case PACKET.info_room:
			{
				int		sizex		= stream.GetInt("map_sizex");
				int		sizey		= stream.GetInt("map_sizey");
				int		gametype	= stream.GetInt("gametype");
				PlayManager.Instance.UpdateMapSize(sizex, sizey);
				m_GameType	= (GameType)gametype;
				for (int i = 0; i < m_Minimap.Length; ++i)
					m_Minimap[i]	= 0;
				if (m_MatchingWaitType == 1 || m_MatchingWaitType == 2)
					SPManager.Instance.Close("PopupMatchWait", "fadeout");
				if (m_MatchingWaitType == 3)
					SPManager.Instance.Close("MatchingWait");
				int		paycost	= TableManager.Instance.GetMode(gametype).paycost;
				// The cost is subtracted locally so the display matches without waiting for a gold
				// update.
				Instance.m_MyAssetData.AddInt(AssetType.point, paycost * -1);
			}
			break;
			
		case PACKET.update_ranking:
			{
				int		ranking		= stream.GetInt("ranking");
				int		id			= stream.GetInt("id");
				int		killcount	= stream.GetInt("killcount");
				bool	endranking	= stream.GetBool("endranking");
				string	nickname	= stream.GetString("nickname");
				GameMain.Instance.m_SceneIngame.UpdateRanking(ranking, id, killcount, endranking, nickname);
			}
			break;
			
		case PACKET.update_my_ranking:
			{
				int		ranking	= stream.GetInt("ranking");
				GameMain.Instance.m_SceneIngame.ResetRankingItems();
				GameMain.Instance.m_SceneIngame.UpdateMyRanking(ranking);
				m_MyAssetData.SetInt(AssetType.ranking, ranking);
			}
			break;
			
		case PACKET.refresh_kill_count:
			GameMain.Instance.m_SceneIngame.RefreshRankingValue(stream.GetInt("id"), stream.GetInt("killcount"));
			break;
			
		case PACKET.load_complete:
			LaunchGame(false);
			InitGameInfo();
			break;
			
		case PACKET.purchase_result:
			{
				string	payload	= stream.GetString("payload");
				int		itemid	= stream.GetInt("itemid");
				GameData.Inapp	inapp	= TableManager.Instance.GetInapp(itemid);
				GameMain.Instance.BuyProductId((inapp == null) ? string.Empty : inapp.sku, payload, StringUtil.GetIngameText("item_name_" + itemid));
			}
			break;
			
		case PACKET.update_bomb_damage:
			{
				int		id				= stream.GetInt("id");
				int		targetid		= stream.GetInt("targetid");
				int		targethp		= stream.GetInt("targethp");
				int		damage			= stream.GetInt("damage");
				int		targettype		= stream.GetInt("targettype");
				float	explosion_time	= stream.GetFloat("explosion_time");
				int		bulletid		= stream.GetInt("bulletid");
				int		targetshield	= stream.GetInt("targetshield");
				bool	critical		= stream.GetBool("critical");
				int		bombtype		= stream.GetInt("bombtype");
				PlayManager.Instance.UpdateBombDamage(id, targetid, targethp, damage, (WeaponType)bombtype, (_CHARACTERTYPE)targettype, explosion_time, bulletid, targetshield, critical);
			}
			break;
			
		case PACKET.update_drone_bomb_damage:
			{
				int		id				= stream.GetInt("id");
				int		ownerid			= stream.GetInt("ownerid");
				int		targettype		= stream.GetInt("targettype");
				int		targetid		= stream.GetInt("targetid");
				int		targethp		= stream.GetInt("targethp");
				int		damage			= stream.GetInt("damage");
				int		bulletid		= stream.GetInt("bulletid");
				int		targetshield	= stream.GetInt("targetshield");
				PlayManager.Instance.UpdateDroneBombDamage(id, ownerid, (_CHARACTERTYPE)targettype, targetid, targethp, damage, bulletid, targetshield);
			}
			break;
			
		case PACKET.drone_change_type:
			PlayManager.Instance.DroneChangeType(stream.GetInt("id"), stream.GetInt("type"), false);
			break;
			
		case PACKET.matching_wait:
			{
				int		type	= stream.GetInt("type");
				m_MatchingWaitType	= type;
				NetworkWait.Close();
				SPManager.Instance.Open("PopupMatchWait", new PopupMatchWaitData(type), "fadein");
			}
			break;
			
		case PACKET.matching_wait_cancel:
			SPManager.Instance.Close("PopupMatchWait", "fadeout");
			if (m_MatchingCancelType == 2)
				SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "lobby_mode_matching_fail"), "fadein");
			m_MatchingWaitType	= 0;
			break;
			
		case PACKET.survival_info:
			{
				int		remaintime	= stream.GetInt("remaintime");
				int		coin		= stream.GetInt("coin");
				m_DailyTimes[5]	= DateTime.Now.AddSeconds(remaintime);
				m_MyAssetData.SetInt(AssetType.gamecoin, coin);
			}
			break;
			
		case PACKET.update_coin:
			{
				int		value	= stream.GetInt("value");
				int		before	= m_MyAssetData.GetInt(AssetType.gamecoin);
				m_MyAssetData.SetInt(AssetType.gamecoin, value);
				// The in-game total is server points plus the round's coins. For example, 500
				// points and 150 coins give 650.
				Instance.m_MyAssetData.SetInt(AssetType.ingame_total_gold, Instance.m_MyAssetData.GetInt(AssetType.point) + value);
				if (m_GameType != GameType._SURVIVAL)
					GameMain.Instance.m_SceneIngame.UpdateDisplayGold();
				// For example, 120 coins before and 150 now give a gain of 30 to display. A loss
				// or no change displays nothing.
				int		gain	= value - before;
				if (gain > 0)
					PlayManager.Instance.DisplayGold(gain);
			}
			break;
			
		case PACKET.roulette_result:
			{
				NetworkWait.Close();
				int		rewardindex	= stream.GetInt("rewardindex");
				int		chargevalue	= stream.GetInt("chargevalue");
				int		type		= stream.GetInt("type");
				// Type 3 carries no timer or ticket fields, so those values are left alone.
				if (type != 3)
				{
					int		roulette_time			= stream.GetInt("roulette_time");
					int		free_roulette_ticket	= stream.GetInt("free_roulette_ticket");
					int		inapp_roulette_ticket	= stream.GetInt("inapp_roulette_ticket");
					m_DailyTimes[(int)SchaduleType.Roulette]	= DateTime.Now.AddSeconds(roulette_time);
					m_MyAssetData.SetInt(AssetType.free_roulette_ticket, free_roulette_ticket);
					m_MyAssetData.SetInt(AssetType.inapp_roulette_ticket, inapp_roulette_ticket);
				}
				bool	free	= (type == 0) ? true : false;
				// free is true only for type 0. The fourth argument is true when the roulette
				// scene flag is not set, and the last is true for types 3 and 4.
				GameMain.Instance.RouletteResult(rewardindex, chargevalue, free, m_RouletteScene ? false : true, (type == 3 || type == 4) ? true : false);
			}
			break;
			
		case PACKET.bot_enable:
			PlayManager.Instance.SetBotEnable(stream.GetInt("id"), stream.GetBool("enable"));
			break;
			
		case PACKET.updateminimap:
			{
				byte[]	bitmap	= stream.GetBytes("bitmap");
				// A full minimap update overwrites the whole bitmap, and passing -1 as the
				// position clears any skipped own cell.
				DecodeRLE(bitmap, bitmap.Length, ref m_Minimap);
				UpdateMinimap(-1, m_MinimapToggle);
			}
			break;
			
		case PACKET.updateminimapmask:
			{
				byte[]	bitmap	= stream.GetBytes("bitmap");
				int		hole	= stream.GetInt("hole");
				// A mask update only overwrites the literal bytes, and hole becomes the cell that
				// is not drawn.
				DecodeRLEMask(bitmap, bitmap.Length, ref m_Minimap);
				UpdateMinimap(hole, m_MinimapToggle);
			}
			break;
			
		case PACKET.update_hp:
			PlayManager.Instance.UpdateHpRecovery(stream.GetInt("id"), stream.GetInt("hp"));
			break;
			
		case PACKET.ping:
			{
				Protocol.WriteStream	pong	= CreateStream("pong");
				Send(pong);
				// The pong is flushed at once instead of at LateUpdate, so the measured time does
				// not include the rest of the frame.
				m_Network.Flush();
			}
			break;
			
		case PACKET.pong:
			// Round trip in milliseconds since SendPing. For example, a ping stamped at 10.000 s
			// and answered at 10.085 s gives 85.
			m_Latency	= (int)(1000f * (Time.realtimeSinceStartup - m_PingTime));
			break;
			
		case PACKET.create_jaco:
			{
				int		id			= stream.GetInt("id");
				long	seed		= stream.GetInt64("seed");
				int		state		= stream.GetInt("state");
				float	state_timer	= stream.GetFloat("state_timer");
				float	pivot_x		= stream.GetFloat("pivot_pos_x");
				float	pivot_y		= stream.GetFloat("pivot_pos_y");
				float	start_x		= stream.GetFloat("start_pos_x");
				float	start_y		= stream.GetFloat("start_pos_y");
				float	hp			= stream.GetFloat("hp");
				float	speed		= stream.GetFloat("speed");
				bool	creation	= stream.GetBool("creation");
				PlayManager.Instance.CreateJaco(id, seed, state, state_timer, new Vector3(pivot_x, 0f, pivot_y), new Vector3(start_x, 0f, start_y), hp, speed, creation, -1);
			}
			break;
			
		case PACKET.destroy_jaco:
			PlayManager.Instance.DestroyJaco(stream.GetInt("id"), stream.GetBool("decay"));
			break;
			
		case PACKET.create_explosion_item:
			{
				int		id			= stream.GetInt("id");
				int		state		= stream.GetInt("state");
				float	posx		= stream.GetFloat("pos_x");
				float	posy		= stream.GetFloat("pos_y");
				float	hp			= stream.GetFloat("hp");
				bool	creation	= stream.GetBool("creation");
				// The item is placed at the position PlayManager reports as safe. Only an x shift
				// larger than 1 unit is sent back to the server; a z change alone is not reported.
				Vector3	safepos		= PlayManager.Instance.GetSafePosition(new Vector3(posx, 0f, posy));
				if (Mathf.Abs(safepos.x - posx) > 1f)
					SendAdjustExplosionPosition(id, safepos.x, safepos.z);
				PlayManager.Instance.CreateExplosionItem(id, state, safepos, hp, creation, -1);
			}
			break;
			
		case PACKET.destroy_explosion_item:
			PlayManager.Instance.DestroyExplosionItem(stream.GetInt("id"), false);
			break;
			
		case PACKET.update_explosion_item_damge:
			{
				int		id					= stream.GetInt("id");
				int		targetid			= stream.GetInt("targetid");
				int		targethp			= stream.GetInt("targethp");
				int		damage				= stream.GetInt("damage");
				int		targettype			= stream.GetInt("targettype");
				bool	direct_explosion	= stream.GetBool("direct_explosion");
				float	posx				= stream.GetFloat("pos_x");
				float	posy				= stream.GetFloat("pos_y");
				int		attackerid			= stream.GetInt("attackerid");
				bool	myself				= stream.GetBool("myself");
				int		targetshield		= stream.GetInt("targetshield");
				PlayManager.Instance.UpdateExplosionItemDamage(id, targetid, targethp, damage, (_CHARACTERTYPE)targettype, direct_explosion, new Vector3(posx, 0f, posy), attackerid, myself, targetshield);
			}
			break;
			
		case PACKET.get_skill_result:
			{
				int		id		= stream.GetInt("id");
				int		skillid	= stream.GetInt("skillid");
				int		type	= stream.GetInt("type");
				float	value	= stream.GetFloat("value");
				float	time	= stream.GetInt("time");
				PlayManager.Instance.GetSkillResult(id, skillid, type, value, time);
			}
			break;
			
		case PACKET.purchase_success:
			{
				int		result			= stream.GetInt("result");
				string	productid		= stream.GetString("productid");
				string	purchasetoken	= stream.GetString("purchasetoken");
				GameData.Inapp	inapp	= TableManager.Instance.GetInapp(productid);
				// Result 1 applies the purchase. The store purchase is confirmed whenever the
				// product is consumable, whatever the result.
				if (result == 1)
				{
					int		gold					= stream.GetInt("gold");
					int		goldboost				= stream.GetInt("goldboost");
					int		free_roulette_ticket	= stream.GetInt("free_roulette_ticket");
					int		noads					= stream.GetInt("noads");
					int		inapp_roulette_ticket	= stream.GetInt("inapp_roulette_ticket");
					// Both roulette product ids skip the asset update, the popup and the sound.
					if (productid != "inapp_roulette" && productid != "warbot.inapp_roulette")
					{
						m_MyAssetData.SetInt(AssetType.point, gold);
						m_MyAssetData.SetInt(AssetType.free_roulette_ticket, free_roulette_ticket);
						m_MyAssetData.SetInt(AssetType.goldboost, goldboost);
						m_MyAssetData.SetInt(AssetType.inapp_roulette_ticket, inapp_roulette_ticket);
						// Banner ads are hidden and the shop refreshed only on the change from no
						// flag to noads 1.
						if (noads == 1 && m_MyAssetData.GetInt(AssetType.noads) == 0)
						{
							m_MyAssetData.SetInt(AssetType.noads, noads);
							GameMain.Instance.HideBannerAds();
							GameMain.Instance.m_PopupShop.Refresh();
						}
						SPManager.Instance.Open("PopupBuyResult", new PopupBuyResultData(inapp), "fadein");
						string	sound	= string.Empty;
						// Shop items 0, 1 to 2, and 3 or 6 each get their own gold sound. Any
						// other id leaves the sound name empty.
						if (inapp.id == 0)
							sound	= "snd_shop_gold_1";
						if (inapp.id == 1 || inapp.id == 2)
							sound	= "snd_shop_gold_2";
						if (inapp.id == 3 || inapp.id == 6)
							sound	= "snd_shop_gold_3";
						SoundManager.Instance.Play(sound, 1f, false, true, false);
					}
					if (inapp != null)
						GameMain.Instance.PurchaseLog(productid, (float)Convert.ToDouble(inapp.costusd), "USD");
				}
				if (inapp.nonconsume == 0)
					GameMain.Instance.ConfirmPendingPurchase(productid, purchasetoken);
				NetworkWait.Close();
			}
			break;
			
		case PACKET.purchase_fail:
			SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "shop_payment_fail_msg"), "fadein");
			break;
			
		case PACKET.user_count:
			Instance.m_MyAssetData.SetInt(AssetType.usercount, stream.GetInt("count"));
			break;
			
		case PACKET.server_disconnect:
			ServerDisconnect();
			break;
			
		case PACKET.create_drone:
			{
				int		id			= stream.GetInt("id");
				int		state		= stream.GetInt("state");
				int		createtime	= stream.GetInt("createtime");
				int		owner		= stream.GetInt("owner");
				int		lifetime	= stream.GetInt("lifetime");
				int		type		= stream.GetInt("type");
				bool	special		= stream.GetBool("special");
				// Drone creation is a coroutine, so the drone may appear some frames after the
				// packet.
				StartCoroutine(PlayManager.Instance.CreateDrone(id, state, createtime, owner, lifetime, type, special));
			}
			break;
			
		case PACKET.update_drone_state_result:
			{
				int		id			= stream.GetInt("id");
				int		state		= stream.GetInt("state");
				int		target_type	= stream.GetInt("target_type");
				int		target_id	= stream.GetInt("target_id");
				PlayManager.Instance.UpdateDroneState(id, state, target_type, target_id);
			}
			break;
			
		case PACKET.create_account_result:
			GameMain.Instance.SetAuthID(stream.GetString("authid"), stream.GetInt("authkey"));
			break;
			
		case PACKET.shoot_drone_result:
			{
				int		id				= stream.GetInt("id");
				int		targettype		= stream.GetInt("targettype");
				int		targetid		= stream.GetInt("targetid");
				int		targethp		= stream.GetInt("targethp");
				int		damage			= stream.GetInt("damage");
				bool	myself			= stream.GetBool("myself");
				string	owner_nickname	= stream.GetString("owner_nickname");
				int		targetshield	= stream.GetInt("targetshield");
				PlayManager.Instance.ShootDroneResult(id, (_CHARACTERTYPE)targettype, targetid, targethp, damage, myself, owner_nickname, targetshield);
			}
			break;
			
		case PACKET.game_revive_result:
			{
				int		id	= stream.GetInt("id");
				bool	ads	= stream.GetBool("ads");
				// Reviving puts the state back to GamePlay and swaps the result popup for the
				// in-game scene. Both revive counters rise by one, and UpdateAdsState resets them
				// daily.
				m_MyAssetData.m_BeforeAdsRevive	= ads;
				PlayManager.Instance.GameContiue(id, true);
				m_State		= State.GamePlay;
				m_SelfDead	= false;
				if (ads)
					GameMain.Instance.OpenNotice(StringUtil.GetIngameText("ingame_play_ads_revive"), 1, false, 3f);
				Instance.m_MyAssetData.m_ReviveCount++;
				Instance.m_MyAssetData.m_DailyReviveCount++;
				SPManager.Instance.Close("PopupResult");
				SPManager.Instance.Open("SceneIngame");
			}
			break;
			
		case PACKET.game_revive_fail:
			StartCoroutine(EndGame(false, 2, false));
			break;
			
		case PACKET.create_spawnitem:
		case PACKET.create_spawnitem_lite:
			{
				int		id				= stream.GetInt("id");
				int		spawnitem_id	= stream.GetInt("spawnitem_id");
				float	posx			= stream.GetFloat("pos_x");
				float	posy			= stream.GetFloat("pos_y");
				int		lifetime		= -1;
				int		value			= 1;
				int		generatorid		= 0;
				// Lite items use lifetime -1, value 1 and no generator.
				if (stream.GetID() != (int)PACKET.create_spawnitem_lite)
				{
					lifetime	= stream.GetInt("lifetime");
					value		= stream.GetInt("value");
					generatorid	= stream.GetInt("spawngenerator_id");
				}
				PlayManager.Instance.CreateSpawnItem(id, spawnitem_id, new Vector3(posx, 0f, posy), lifetime, value, generatorid, -1);
				// The generator animation plays only for a real generator with a lifetime below
				// -1. The lite default of -1 never triggers it.
				if (generatorid != 0 && lifetime < -1)
					PlayManager.Instance.PlaySpawnGenerator(generatorid, 0, 0f);
			}
			break;
			
		case PACKET.destroy_spawnitem:
			{
				int		id	= stream.GetInt("id");
				// The id is also removed from PlayManager's waiting spawn items before the item
				// itself is destroyed.
				PlayManager.Instance.RemoveWaitSpawnItem(id);
				PlayManager.Instance.DestroySpawnItem(id);
			}
			break;
			
		case PACKET.get_parts:
			{
				int		parts_id	= stream.GetInt("parts_id");
				int		atk_count	= stream.GetInt("atk_count");
				int		def_count	= stream.GetInt("def_count");
				GameData.Parts	parts	= TableManager.Instance.GetParts(parts_id);
				// Ability type 0 is attack and any other value is defense. Both branches work the
				// same way with their own constants.
				if ((int)parts._ability_type == 0)
				{
					float	maxvalue	= TableManager.Instance.GetConst("max_parts_attack").value;
					int		before		= m_MyAssetData.GetInt(AssetType.parts_atk_count);
					float	ability		= TableManager.Instance.GetConst("AtkPartsAbility").value;
					float	beforevalue	= Mathf.Min(maxvalue, before * ability);
					float	aftervalue	= Mathf.Min(maxvalue, atk_count * ability);
					if (beforevalue < aftervalue)
					{
						// The gain is rounded to one decimal. For example, ability 0.5 per part
						// going from 4 to 6 parts gives 2.0 to 3.0 (both under the cap), so
						// (int)(1.0 * 10 + 0.5) = 10 and 1.0 is shown.
						int		gain	= (int)((aftervalue - beforevalue) * 10f + 0.5f);
						GameMain.Instance.OpenNotice(StringUtil.ToStringValueIngameText("string_getparts_atk", gain * 0.1f), 0);
					}
					if (beforevalue < aftervalue && aftervalue >= maxvalue)
						GameMain.Instance.OpenNotice(StringUtil.GetIngameText("text_parts_maxlevel"), 0);
					int		maxcount	= (int)TableManager.Instance.GetConst("AtkMaxPartCount").value;
					// The stored count is capped at AtkMaxPartCount. The gauge only animates when
					// the count grew or was reset to 0.
					int		count		= (atk_count > maxcount) ? maxcount : atk_count;
					m_MyAssetData.SetInt(AssetType.parts_atk_count, count);
					if (before < count || count == 0)
					{
						if (m_AtkRoutineHandle != null)
							StopCoroutine(m_AtkRoutineHandle);
						m_AtkRoutineHandle	= StartCoroutine(GameMain.Instance.m_SceneIngame.UpdatePartsGauge(before, count, 0));
					}
				}
				else
				{
					float	maxvalue	= TableManager.Instance.GetConst("max_parts_defense").value;
					int		before		= m_MyAssetData.GetInt(AssetType.parts_def_count);
					float	ability		= TableManager.Instance.GetConst("DefPartsAbility").value;
					float	beforevalue	= Mathf.Min(maxvalue, before * ability);
					float	aftervalue	= Mathf.Min(maxvalue, def_count * ability);
					if (beforevalue < aftervalue)
					{
						int		gain	= (int)((aftervalue - beforevalue) * 10f + 0.5f);
						GameMain.Instance.OpenNotice(StringUtil.ToStringValueIngameText("string_getparts_def", gain * 0.1f), 0);
					}
					if (beforevalue < aftervalue && aftervalue >= maxvalue)
						GameMain.Instance.OpenNotice(StringUtil.GetIngameText("text_parts_maxlevel"), 0);
					int		maxcount	= (int)TableManager.Instance.GetConst("DefMaxPartCount").value;
					int		count		= (def_count > maxcount) ? maxcount : def_count;
					m_MyAssetData.SetInt(AssetType.parts_def_count, count);
					if (before < count || count == 0)
					{
						if (m_DefRoutineHandle != null)
							StopCoroutine(m_DefRoutineHandle);
						m_DefRoutineHandle	= StartCoroutine(GameMain.Instance.m_SceneIngame.UpdatePartsGauge(before, count, 1));
					}
				}
			}
			break;
			
		case PACKET.upgrade_skin:
			PlayManager.Instance.UpgradeSkin(stream.GetInt("id"), stream.GetInt("skin_id"));
			break;
			
		case PACKET.upgrade_parts:
			{
				int		id		= stream.GetInt("id");
				int		type	= stream.GetInt("type");
				PlayManager.Instance.UpgradeParts(id, type);
				if (type == 0)
					m_MyAssetData.AddInt(AssetType.upgrade_atk, 1);
				else
					m_MyAssetData.AddInt(AssetType.upgrade_def, 1);
			}
			break;
			
		case PACKET.game_result:
			{
				// End-of-match results: stores rewards and counters, adds playtime to the saved
				// counters, starts the death result if the player did not leave, updates records,
				// and logs an analytics event.
				int		point					= stream.GetInt("point");
				int		lastmanstanding_rank	= stream.GetInt("lastmanstanding_rank");
				bool	use_goldboost			= stream.GetBool("use_goldboost");
				int		lastmanstanding_reward	= stream.GetInt("lastmanstanding_reward");
				bool	ads_revive				= stream.GetBool("ads_revive");
				int		reward					= stream.GetInt("reward");
				int		leave					= stream.GetInt("leave");
				int		playtime				= stream.GetInt("playtime");
				int		goldboost_count			= stream.GetInt("goldboost_count");
				int		kill_count				= stream.GetInt("kill_count");
				int		death_count				= stream.GetInt("death_count");
				int		revive_state			= stream.GetInt("revive_state");
				int		mission_success_type	= stream.GetInt("mission_success_type");
				// With gold boost the boost equals the base reward, so the total reward is
				// doubled.
				int		boostreward				= use_goldboost ? reward : 0;
				m_MyAssetData.SetInt(AssetType.resultpoint, reward);
				m_MyAssetData.SetInt(AssetType.resultpoint_boost, boostreward);
				m_MyAssetData.SetInt(AssetType.lastmanstanding_rank, lastmanstanding_rank);
				m_MyAssetData.m_UseGoldBoost	= use_goldboost;
				m_MyAssetData.m_MissionSuccess	= mission_success_type;
				m_MyAssetData.SetInt(AssetType.lastmanstanding_reward, lastmanstanding_reward);
				m_MyAssetData.SetInt(AssetType.goldboost, goldboost_count);
				m_MyAssetData.m_AdsRevive	= ads_revive;
				m_MyAssetData.m_PlayTime	= playtime;
				m_MyAssetData.SetInt(AssetType.point, point);
				
				// playtime is added to three saved counters (playtime, front_ads_playtime,
				// review_playtime). FrontAdsPossible reads the second, and a hidden-ad reward
				// resets the first.
				LocalPrefs.SetInt("playtime", LocalPrefs.GetInt("playtime", 0) + playtime);
				LocalPrefs.SetInt("front_ads_playtime", LocalPrefs.GetInt("front_ads_playtime", 0) + playtime);
				
				if (leave == 0)
					StartCoroutine(PlayManager.Instance.GameResultDead());
				
				Instance.m_MyAssetData.UpdateRecord((int)Instance.m_GameType, SelectBot, kill_count, death_count);
				GameMain.Instance.m_SceneMain.RobotInfo(SelectBot, (int)m_GameType);
				if (SelfDead)
					Instance.PopupGameResult(StringUtil.GetIngameText("play_selfdead"), Instance.SelectBot);
				
				int		review_playtime	= LocalPrefs.GetInt("review_playtime", 0);
				LocalPrefs.SetInt("review_playtime", playtime + review_playtime);
				LocalPrefs.SetInt("record_kill", kill_count);
				
				int		selectbot	= SelectBot;
				Dictionary<string, object> param = new Dictionary<string, object>();
				param.Add("GameMode", (int)m_GameType + 1);
				// Parts counts are grouped by fives with integer division. For example, 12 attack
				// and 7 defense parts give 2 + 1 = 3.
				int		partscount	= Instance.m_MyAssetData.GetInt(AssetType.parts_atk_count) / 5 + Instance.m_MyAssetData.GetInt(AssetType.parts_def_count) / 5;
				int		upgradegroup = 0;
				if (upgradegroup <= 5) { upgradegroup = 5; }
				else if (upgradegroup <= 10) { upgradegroup = 10; }
				else if (upgradegroup <= 15) { upgradegroup = 15; }
				else if (upgradegroup <= 20) { upgradegroup = 20; }
				else if (upgradegroup <= 25) { upgradegroup = 25; }
				else if (upgradegroup <= 30) { upgradegroup = 30; }
				else if (upgradegroup <= 35) { upgradegroup = 35; }
				else if (upgradegroup <= 40) { upgradegroup = 40; }
				param.Add("UpgradeGroup", upgradegroup);
				int pickwarbot = 0;
				// Robot ids are mapped to a fixed order for analytics: 10 to 1, 14 to 2, 13 to 3,
				// 11 to 4 and 12 to 5. Any other id is 0.
				if (selectbot == 10) { pickwarbot = 1; } else if (selectbot == 14) { pickwarbot = 2; }
				else if (selectbot == 13) { pickwarbot = 3; } else if (selectbot == 11) { pickwarbot = 4; }
				else if (selectbot == 12) { pickwarbot = 5; }
				param.Add("Warbot", pickwarbot);
				param.Add("PartsPerDeath", partscount);
				param.Add("RewardPreDeath", reward + boostreward + lastmanstanding_reward);
				// GoldContinue is 1 only when revive_state is 0.
				param.Add("GoldContinue", (revive_state == 0) ? 1 : 0);
				param.Add("KillPerDeath", kill_count);
				param.Add("LifetimePerDeath", playtime);
				Analytics.LogEvent("GameResult", param);
			}
			break;
			
		case PACKET.game_retry_result:
			PlayManager.Instance.GameContiue(stream.GetInt("id"), false);
			m_State	= State.GamePlay;
			break;
			
		case PACKET.robot_unlock_result:
			{
				int		result	= stream.GetInt("result");
				// The unlock popup closes whatever the result. A nonzero result unlocks and
				// selects the robot and starts its gather cooldown, for example robot 13 uses slot
				// 9.
				SPManager.Instance.Close("PopupUnlock", "fadeout", null, 0);
				if (result != 0)
				{
					m_MyAssetData.SetInt(AssetType.point, stream.GetInt("point"));
					int		robotid	= stream.GetInt("robotid");
					m_MyAssetData.SetRobotUnlock(robotid, 1);
					GameMain.Instance.m_SceneMain.ResetRobotList();
					GameMain.Instance.m_SceneMain.RobotInfo(robotid, m_SelectMode);
					Instance.SelectBot	= robotid;
					GameMain.Instance.SetActiveLobbyRobot(robotid % 10);
					SPManager.Instance.Open("PopupUnlockResult", new PopupUnlockResultData(robotid), "fadein");
					int		gather	= stream.GetInt("gather");
					m_DailyTimes[6 + robotid % 10]	= DateTime.Now.AddSeconds(gather);
					SoundManager.Instance.Play("snd_bot_unlock", 1f, false, true, false);
				}
				NetworkWait.Close();
			}
			break;
			
		case PACKET.server_redirection:
			// Only a reconnect request changes state. LoginServer polls for ReConnect and
			// reconnects.
			if (stream.GetBool("reconnect"))
				m_State	= State.ReConnect;
			break;
			
		// Handled with no action. ParsePacket has already refreshed the receive timer.
		case PACKET.reconnect_result:
			break;
			
		case PACKET.charging_robot_result:
			{
				int		id					= stream.GetInt("id");
				bool	fullcharge			= stream.GetBool("fullcharge");
				int		hp					= stream.GetInt("hp");
				int		damage				= stream.GetInt("damage");
				int		shield				= stream.GetInt("shield");
				int		target_id			= stream.GetInt("target_id");
				bool	target_dash			= stream.GetBool("target_dash");
				bool	target_fullcharge	= stream.GetBool("target_fullcharge");
				int		target_hp			= stream.GetInt("target_hp");
				int		target_damage		= stream.GetInt("target_damage");
				int		target_shield		= stream.GetInt("target_shield");
				bool	critical			= stream.GetBool("critical");
				bool	powertime			= stream.GetBool("powertime");
				PlayManager.Instance.ChargingRobotResult(id, fullcharge, damage, hp, shield, target_id, target_dash, target_fullcharge, target_hp, target_damage, target_shield, critical, powertime);
			}
			break;
			
		case PACKET.shoottest_result_multitarget:
			{
				int		id				= stream.GetInt("id");
				float	targetpos_x		= stream.GetFloat("targetpos_x");
				float	targetpos_y		= stream.GetFloat("targetpos_y");
				float	targetpos_z		= stream.GetFloat("targetpos_z");
				int		weapontype		= stream.GetInt("weapontype");
				bool	critical		= stream.GetBool("critical");
				int[]	targetid		= stream.GetIntArray("targetid");
				int[]	targethp		= stream.GetIntArray("targethp");
				int[]	targettype		= stream.GetIntArray("targettype");
				int[]	damage			= stream.GetIntArray("damage");
				int[]	target_shield	= stream.GetIntArray("target_shield");
				int		bulletid		= stream.GetInt("bulletid");
				Vector3	targetpos		= new Vector3(targetpos_x, targetpos_y, targetpos_z);
				PlayManager.Instance.ShootTestResult(id, targetpos, (WeaponType)weapontype, critical, targetid, targethp, targettype, damage, target_shield, bulletid);
			}
			break;
			
		case PACKET.hole_dead_result:
			PlayManager.Instance.SetHoleDead(stream.GetInt("id"));
			break;
			
		case PACKET.server_connect_request:
			{
				string	public_ip	= stream.GetString("public_ip");
				int		port		= stream.GetInt("port");
				int		securekey	= stream.GetInt("securekey");
				// Tests are staggered by 5 s per earlier request, and the count is never reset
				// here.
				StartCoroutine(LatencyTest(m_Protocol, m_LatencyTestCount * 5f, public_ip, (ushort)port, securekey));
				m_LatencyTestCount++;
			}
			break;
			
		case PACKET.shoot_ready_result:
			PlayManager.Instance.ShootReadyResult(stream.GetInt("id"));
			break;
			
		case PACKET.get_special_item_result:
			{
				int		id				= stream.GetInt("id");
				int		skill_id		= stream.GetInt("skill_id");
				int		func_id			= stream.GetInt("func_id");
				float	func_value		= stream.GetFloat("func_value");
				int		lifetime		= stream.GetInt("lifetime");
				int		barrier_state	= stream.GetInt("barrier_state");
				bool	continueitem	= stream.GetBool("continueitem");
				int		bombball_count	= stream.GetInt("bombball_count");
				PlayManager.Instance.GetSpecialItemResult(id, skill_id, func_id, func_value, lifetime, barrier_state, continueitem, bombball_count);
			}
			break;
			
		case PACKET.update_barrier_state:
			PlayManager.Instance.UpdateBarrierState(stream.GetInt("id"), stream.GetInt("state"));
			break;
			
		case PACKET.clear_special_item:
			PlayManager.Instance.ClearSpecialItem(stream.GetInt("id"));
			break;
			
		case PACKET.start_teleport:
			{
				int		id		= stream.GetInt("id");
				float	posx	= stream.GetFloat("pos_x");
				float	posy	= stream.GetFloat("pos_y");
				PlayManager.Instance.StartTeleport(id, posx, posy);
			}
			break;
			
		case PACKET.bombball_target:
			{
				int		id			= stream.GetInt("id");
				int		ball_index	= stream.GetInt("ball_index");
				float	posx		= stream.GetFloat("pos_x");
				float	posz		= stream.GetFloat("pos_z");
				int		target_id	= stream.GetInt("target_id");
				int		bulletid	= stream.GetInt("bulletid");
				PlayManager.Instance.BombBallTarget(id, ball_index, posx, posz, target_id, bulletid);
			}
			break;
			
		case PACKET.bombball_bomb_result:
			{
				int		id					= stream.GetInt("id");
				int		ball_index			= stream.GetInt("ball_index");
				int		hit_target			= stream.GetInt("hit_target");
				int		hit_targethp		= stream.GetInt("hit_targethp");
				int		hit_damage			= stream.GetInt("hit_damage");
				int		hit_targetshield	= stream.GetInt("hit_targetshield");
				PlayManager.Instance.BombBallBombResult(id, ball_index, hit_target, hit_targethp, hit_damage, hit_targetshield);
			}
			break;
			
		case PACKET.set_reduction:
			PlayManager.Instance.SetReduction(stream.GetInt("id"), stream.GetInt("time"), stream.GetBool("ani"));
			break;
			
		case PACKET.charging_object_result:
			{
				int		id		= stream.GetInt("id");
				float	posx	= stream.GetFloat("pos_x");
				float	posz	= stream.GetFloat("pos_z");
				PlayManager.Instance.ChargingObjectResult(id, posx, posz);
			}
			break;
			
		case PACKET.continue_game_result:
			{
				int		killcount		= stream.GetInt("killcount");
				int		revive_count	= stream.GetInt("revive_count");
				bool	ads_revive		= stream.GetBool("ads_revive");
				int		parts_atk_count	= stream.GetInt("parts_atk_count");
				int		parts_def_count	= stream.GetInt("parts_def_count");
				int		bonus_atk		= stream.GetInt("bonus_atk");
				int		bonus_def		= stream.GetInt("bonus_def");
				int		gold			= stream.GetInt("gold");
				// Restores the player's round counters from the server after continue_game, so the
				// parts gauges and coin count match the server's state.
				m_MyAssetData.m_BeforeAdsRevive	= ads_revive;
				m_MyAssetData.m_ReviveCount		= revive_count;
				m_MyAssetData.SetInt(AssetType.kill, killcount);
				m_MyAssetData.SetInt(AssetType.parts_atk_count, parts_atk_count);
				m_MyAssetData.SetInt(AssetType.parts_def_count, parts_def_count);
				m_MyAssetData.SetInt(AssetType.bonus_atk, bonus_atk);
				m_MyAssetData.SetInt(AssetType.bonus_def, bonus_def);
				m_MyAssetData.SetInt(AssetType.gamecoin, gold);
				m_MyAssetData.SetInt(AssetType.combo, 0);
				GameMain.Instance.m_SceneIngame.UpdatePartsGauge(parts_atk_count, 0);
				GameMain.Instance.m_SceneIngame.UpdatePartsGauge(parts_def_count, 1);
				if (ads_revive)
					GameMain.Instance.OpenNotice(StringUtil.GetIngameText("ingame_play_ads_revive"), 1);
			}
			break;
			
		case PACKET.update_survival_zone:
			{
				float	pre_pos_x	= stream.GetFloat("pre_pos_x");
				float	pre_pos_z	= stream.GetFloat("pre_pos_z");
				float	next_pos_x	= stream.GetFloat("next_pos_x");
				float	next_pos_z	= stream.GetFloat("next_pos_z");
				float	pre_size	= stream.GetFloat("pre_size");
				float	next_size	= stream.GetFloat("next_size");
				float	wait_time	= stream.GetFloat("wait_time");
				float	move_time	= stream.GetFloat("move_time");
				int		timer		= stream.GetInt("timer");
				PlayManager.Instance.m_SurvivalZone.UpdateState(new Vector3(pre_pos_x, 0f, pre_pos_z), new Vector3(next_pos_x, 0f, next_pos_z), pre_size, next_size, wait_time, move_time);
				GameMain.Instance.m_SceneIngame.SetLastmanStandingTime(wait_time, move_time, timer);
			}
			break;
			
		case PACKET.duration_damage:
			{
				int		id		= stream.GetInt("id");
				int		state	= stream.GetInt("state");
				// State 0 carries damage only, and any other state carries hp only. The missing
				// value is passed as 0.
				int		hp		= (state == 0) ? 0 : stream.GetInt("hp");
				int		damage	= (state == 0) ? stream.GetInt("damage") : 0;
				PlayManager.Instance.DurationDamage(id, state, hp, damage);
			}
			break;
			
		case PACKET.survival_user:
			m_MyAssetData.SetInt(AssetType.survival_user, stream.GetInt("count"));
			break;
			
		case PACKET.create_popup:
			{
				NetworkWait.Close();
				int		type	= stream.GetInt("type");
				// Types 0 to 2 only close the wait overlay. Type 3 and any unlisted type above 2
				// show the survival entry failure text.
				if (type > 2)
				{
					string	message	= "string_survival_enter_fail";
					if (type == 4)
						message	= "string_joinflag_full_count";
					else if (type == 5)
						message	= "lobby_mode_matching_fail";
					else if (type == 6)
						message	= "lobby_server_fail";
					SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", message), "fadein");
				}
			}
			break;
			
		case PACKET.self_dead:
			PlayManager.Instance.SelfDead(stream.GetInt("id"));
			break;
			
		case PACKET.matching_complete:
			SPManager.Instance.Close("Main");
			SPManager.Instance.Close("PopupMatchWait");
			SPManager.Instance.Open("MatchingWait", string.Empty, null);
			m_MatchingWaitType	= 3;
			// Starts a 5.5 s countdown, and the matching UI state becomes 3.
			m_MatchingCountdown	= DateTime.Now.AddSeconds(5.5);
			break;
			
		case PACKET.gather_result:
			{
				int		result	= stream.GetInt("result");
				if (result != 0)
				{
					int		point		= stream.GetInt("point");
					int		robotid		= stream.GetInt("robotid");
					int		cooltime	= stream.GetInt("cooltime");
					m_MyAssetData.SetInt(AssetType.point, point);
					// The gather cooldown slot is 6 + robotid % 10, the same slot
					// login_account_result filled.
					m_DailyTimes[6 + robotid % 10]	= DateTime.Now.AddSeconds(cooltime);
					GameMain.Instance.m_SceneMain.GetAlbaBot(robotid);
				}
				NetworkWait.Close();
			}
			break;
			
		case PACKET.ads_state:
			{
				int		type		= stream.GetInt("type");
				int		count		= stream.GetInt("count");
				int		resettime	= stream.GetInt("resettime");
				// Types 0, 1 and 2 update the revive, hidden and gold ad counters and their reset
				// deadlines. Other types are ignored.
				if (type == 0)
				{
					Instance.m_MyAssetData.m_DailyReviveCount	= count;
					m_DailyTimes[(int)SchaduleType.ReviveAdsReset]	= DateTime.Now.AddSeconds(resettime);
				}
				else if (type == 1)
				{
					Instance.m_MyAssetData.m_HiddenAdsCount	= count;
					m_DailyTimes[(int)SchaduleType.HiddenAdsReset]	= DateTime.Now.AddSeconds(resettime);
				}
				else if (type == 2)
				{
					Instance.m_MyAssetData.SetInt(AssetType.gold_ads_count, count);
					m_DailyTimes[(int)SchaduleType.GoldAdsReset]	= DateTime.Now.AddSeconds(resettime);
				}
			}
			break;
			
		case PACKET.ads_result:
			{
				int		result	= stream.GetInt("result");
				int		gold	= stream.GetInt("gold");
				int		type	= stream.GetInt("type");
				int		count	= stream.GetInt("count");
				int		reward	= stream.GetInt("reward");
				if (result != 0)
				{
					if (type == 1)
					{
						Instance.m_MyAssetData.SetInt(AssetType.point, gold);
						// A hidden-ad reward stores its time in slot 13 and resets the saved
						// playtime counter.
						Instance.m_DailyTimes[13]	= DateTime.Now;
						Instance.m_MyAssetData.m_HiddenAdsCount	= count;
						LocalPrefs.SetInt("playtime", 0);
						GameMain.Instance.HiddenAdsState(false);
						GameMain.Instance.m_DisplayReward.Open(reward);
					}
					if (type == 2)
					{
						Instance.m_MyAssetData.SetInt(AssetType.point, gold);
						Instance.m_DailyTimes[14]	= DateTime.Now;
						Instance.m_MyAssetData.SetInt(AssetType.gold_ads_count, count);
						// The gold-ad time is also saved so LoadData restores it into slot 14 for
						// GoldAdsRewardPossible.
						LocalPrefs.SetString("goldads_time", m_DailyTimes[14].ToString());
						GameMain.Instance.m_DisplayReward.Open(reward);
					}
				}
				NetworkWait.Close();
			}
			break;
			
		case PACKET.flag_count_result:
			// Fields count1 to count4 line up with flag slots 0 to 3.
			for (int i = 0; i < 4; ++i)
				m_Flag[i].count	= stream.GetInt("count" + (i + 1));
			GameMain.Instance.m_PopupFlag.FlagMode(1);
			NetworkWait.Close();
			break;
			
		case PACKET.social_login_result:
			{
				int		result	= stream.GetInt("result");
				int		type	= stream.GetInt("type");
				m_SocialAccountId	= stream.GetString("authid");
				m_SocialSessionkey	= stream.GetInt("authkey");
				// Types 0 and 1 reconnect with the new auth id unless m_FacebookLogin is already
				// set. Type 3 asks the user first when result is 0, and sets m_FacebookLogin for
				// result 1 or 2.
				if (type == 0 || type == 1)
				{
					if (m_FacebookLogin == 0)
						StartCoroutine(SocialReconnect());
				}
				else if (type == 3)
				{
					if (result == 0)
					{
						SPManager.Instance.Open("PopupQuestion", new PopupQuestionData("string_facebook_login", () =>
						{
							Instance.StartCoroutine(SocialReconnect());
						}, null), "fadein");
					}
					NetworkWait.Close();
					if (result == 1 || result == 2)
					{
						m_FacebookLogin	= 1;
						GameMain.Instance.UpdateProfileImage();
					}
				}
			}
			break;
			
		case PACKET.purchase_finish:
			NetworkWait.Close();
			break;
			
		case PACKET.robot_info:
			{
				int[]	skill_list	= stream.GetIntArray("skill_list");
				for (int i = 0; i < skill_list.Length; ++i)
					m_MyAssetData.AddUpgradeInfo(skill_list[i]);
			}
			break;
			
		case PACKET.spawngenerator_poweroff:
			{
				int		id		= stream.GetInt("id");
				bool	on		= stream.GetBool("on");
				int		timer	= stream.GetInt("timer");
				// Timer is in hundredths of a second, so 250 becomes 2.5. The mode is 2 when
				// powered on and 1 when off.
				PlayManager.Instance.PlaySpawnGenerator(id, on ? 2 : 1, timer / 100f);
			}
			break;
			
		case PACKET.kill_count:
			{
				int		killcount	= stream.GetInt("killcount");
				bool	show		= stream.GetBool("show");
				m_MyAssetData.SetInt(AssetType.server_killcount, killcount);
				// The server kill count is always stored, but it is shown only when requested.
				if (show)
					PlayManager.Instance.UpdateKill(killcount);
			}
			break;
			
		case PACKET.enum_botkillcount:
			{
				int		mode	= stream.GetInt("mode");
				int[]	kill	= stream.GetIntArray("kill");
				int[]	death	= stream.GetIntArray("death");
				int[]	maxkill	= stream.GetIntArray("maxkill");
				m_MyAssetData.SetRecord(mode, kill, death, maxkill);
			}
			break;
			
		case PACKET.equal_flagcount:
			m_MyAssetData.SetInt(AssetType.equal_flagcount, stream.GetInt("count"));
			break;
			
		case PACKET.debug_drawray:
			{
				float	posx	= stream.GetFloat("posx");
				float	posy	= stream.GetFloat("posy");
				float	posz	= stream.GetFloat("posz");
				float	radius1	= stream.GetFloat("radius1");
				float	radius2	= stream.GetFloat("radius2");
				int		type	= stream.GetInt("type");
				DebugDrawRay(new Vector3(posx, posy, posz), radius1, radius2, type, 3f);
			}
			break;
			
		case PACKET.cannon_crash_result:
			{
				int		attackerid			= stream.GetInt("attackerid");
				int		targetid			= stream.GetInt("targetid");
				int		hit_targethp		= stream.GetInt("hit_targethp");
				int		hit_damage			= stream.GetInt("hit_damage");
				int		hit_targetshield	= stream.GetInt("hit_targetshield");
				int		bulletid			= stream.GetInt("bulletid");
				bool	critical			= stream.GetBool("critical");
				int		weapontype			= stream.GetInt("weapontype");
				int		targettype			= stream.GetInt("targettype");
				PlayManager.Instance.CannonCrashResult(attackerid, targetid, hit_targethp, hit_damage, hit_targetshield, bulletid, critical, weapontype, targettype);
			}
			break;
			
		case PACKET.drop_drone:
			PlayManager.Instance.DropDrone(stream.GetInt("id"));
			break;
			
		case PACKET.update_nickname_result:
			{
				int		result	= stream.GetInt("result");
				if (result == 0)
					Instance.m_MyAssetData.SetString(AssetType.nickname, stream.GetString("nickname"));
				if (SPManager.Instance.IsActive("PopupNicknameChange"))
				{
					if (result != 0)
						SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "lobby_nickname_error_" + result), "fadein");
					else
						SPManager.Instance.Close("PopupNicknameChange", "fadeout");
					NetworkWait.Close();
				}
			}
			break;
			
		case PACKET.dead_state:
			EnterLobby(false, 2, false);
			break;
			
		case PACKET.match_user_count:
			GameMain.Instance.m_PopupMatchWait.UpdateBar(stream.GetInt("current"), stream.GetInt("minimumplayer"));
			break;
			
		case PACKET.bot_dead:
			PlayManager.Instance.BotDead(stream.GetInt("id"));
			break;
			
		case PACKET.update_grade:
			PlayManager.Instance.SetMedal(stream.GetInt("id"), stream.GetInt("grade"));
			break;
			
		case PACKET.emoticon_result:
			PlayManager.Instance.Emoticon(stream.GetInt("id"), stream.GetInt("type"));
			break;
			
		case PACKET.mode_enable:
			GameMain.Instance.m_SceneMain.SetModeEnable(stream.GetInt("mode"), stream.GetBool("enable"));
			break;
			
		case PACKET.rankseason_lefttime:
			m_DailyTimes[21]	= DateTime.Now.AddSeconds(stream.GetInt("remainsec"));
			break;
			
		case PACKET.lobby_rank_result:
		case PACKET.lobby_rank_result_lite:
			{
				int		mode		= stream.GetInt("mode");
				int		botid		= stream.GetInt("botid");
				int		page		= stream.GetInt("page");
				// Tells UpdateRankPage whether any enum_lobby_rank entries arrived since the last
				// result, then resets the counter for the next page.
				int		enumrank	= Instance.RecvEnumRank;
				m_MyAssetData.UpdateRankPage(mode, botid, (enumrank > 0) ? true : false);
				RecvEnumRank	= 0;
				if (stream.GetID() == (int)PACKET.lobby_rank_result)
				{
					int		rank	= stream.GetInt("rank");
					// The player's own entry is added only once per mode and bot, and only for a
					// real rank above 0. ratio100 4567 becomes 45.67, and top100 is divided by 100
					// with integer division.
					if (rank > 0 && m_MyAssetData.GetMyLobbyRank(mode, botid) == null)
					{
						string	nickname	= Instance.m_MyAssetData.GetString(AssetType.nickname);
						int		score		= stream.GetInt("score");
						int		ratio100	= stream.GetInt("ratio100");
						int		totalkill	= stream.GetInt("totalkill");
						int		mostkill	= stream.GetInt("mostkill");
						int		top100		= stream.GetInt("top100");
						m_MyAssetData.AddLobbyRank(mode, rank, nickname, score, ratio100 * 0.01f, totalkill, mostkill, botid, true, top100 / 100, 0, m_CountryCode);
					}
					if (m_MyAssetData.GetLobbyTotlaRank(mode) == null)
						m_MyAssetData.AddLobbyTotalRank(mode, rank, stream.GetInt("top100"));
					// Slot 20 is set only by the full variant.
					m_DailyTimes[20]	= DateTime.Now.AddSeconds(stream.GetInt("remainsec"));
				}
				GameMain.Instance.m_SceneRank.UpdateRank(mode, botid, page);
				NetworkWait.Close();
			}
			break;
			
		case PACKET.lobby_totalrank_result:
			{
				int		mode	= stream.GetInt("mode");
				if (m_MyAssetData.GetLobbyTotlaRank(mode) == null)
					m_MyAssetData.AddLobbyTotalRank(mode, stream.GetInt("rank"), stream.GetInt("top100"));
			}
			break;
			
		case PACKET.enum_lobby_rank:
			{
				int		mode		= stream.GetInt("mode");
				int		rank		= stream.GetInt("rank");
				string	name		= stream.GetString("name");
				int		score		= stream.GetInt("score");
				int		ratio100	= stream.GetInt("ratio100");
				int		totalkill	= stream.GetInt("totalkill");
				int		mostkill	= stream.GetInt("mostkill");
				int		botid		= stream.GetInt("botid");
				int		mainbot		= stream.GetInt("mainbot");
				int		country		= stream.GetInt("country");
				m_MyAssetData.AddLobbyRank(mode, rank, name, score, ratio100 * 0.01f, totalkill, mostkill, botid, false, 0, mainbot, country);
				// Counted so the following lobby_rank_result knows that entries arrived.
				m_RecvEnumRank++;
			}
			break;
			
		case PACKET.laserburn_damage:
			{
				int		id			= stream.GetInt("id");
				int		hp			= stream.GetInt("hp");
				int		damage		= stream.GetInt("damage");
				int		shield		= stream.GetInt("shield");
				int		attackerid	= stream.GetInt("attackerid");
				int		type		= stream.GetInt("type");
				PlayManager.Instance.LaserBurnDamage(id, hp, damage, shield, attackerid, (_CHARACTERTYPE)type);
			}
			break;
			
		case PACKET.get_megabotparts:
			GameMain.Instance.m_SceneIngame.SetMegaMode(stream.GetInt("count"), 0f);
			break;
			
		case PACKET.megabot_remaintime:
			GameMain.Instance.m_SceneIngame.SetMegaMode(0, stream.GetFloat("time"));
			break;
			
		case PACKET.megabot_timeout:
			PlayManager.Instance.SetMegabotTimeout(stream.GetInt("id"));
			break;
			
		case PACKET.megabot_minimap:
			{
				int		state	= stream.GetInt("state");
				int		id		= stream.GetInt("id");
				float	posx	= stream.GetFloat("posx");
				float	posz	= stream.GetFloat("posz");
				UpdateMegabotMinimap(state, id, posx, posz);
			}
			break;
		}
	}
	
	public int RecvEnumRank
	{
		get
		{
			return m_RecvEnumRank;
		}
		
		set
		{
			m_RecvEnumRank = value;
		}
	}
	
	public static void DebugDrawRay(Vector3 pos, float radius1, float radius2, int type, float duration = 3.0f)
	{
	}
	
	/// <summary>
	/// Switches to the social auth id, then after about 2 s (3 s if the roulette scene had to be
	/// closed) drops the connection, sets Offline and asks GameMain to reconnect.
	/// </summary>
	IEnumerator SocialReconnect()
	{
		GameMain.Instance.SetAuthID(m_SocialAccountId, m_SocialSessionkey);
		NetworkWait.Open(true);
		yield return new WaitForSeconds(1f);
		
		if (SPManager.Instance.IsActive("SceneRoulette"))
		{
			SPManager.Instance.Close("SceneRoulette");
			SPManager.Instance.Open("Main");
			yield return new WaitForSeconds(1f);
		}
		yield return new WaitForSeconds(1f);
		
		// Disconnect clears m_Connected before the state is set to Offline, so IsOnline is already
		// false when GameMain reconnects.
		Disconnect();
		m_State	= State.Offline;
		GameMain.Instance.Reconnect(true);
	}
	
	/// <summary>
	/// Measures a route to another server on a separate connection. It waits until the gameplay
	/// scene has loaded and then for the staggered delay. It connects, sends the secure key,
	/// answers pings, and disconnects when latencytest_complete arrives.
	/// </summary>
	public	IEnumerator LatencyTest(Protocol protocol, float delay, string public_ip, ushort port, int securekey)
	{
		while(m_LoadScene == false)
			yield return new WaitForEndOfFrame();
		yield return new WaitForSeconds(delay);
		
		Networks		network = new Networks();
		State			state = State.Offline;
		int				version = 0;
		bool			complete = false;
		
		network.SetProtocol(protocol);
		// The handler captures the local complete flag and network. It must answer pings itself,
		// because this connection is never pumped by Update or flushed by LateUpdate.
		network.onPacket = (Protocol.ReadStream stream) =>
		{
			if (stream.GetID() == (int)PACKET.latencytest_complete)
				complete = true;
			if (stream.GetID() == (int)PACKET.ping)
			{
				Protocol.WriteStream	stream2 = network.CreateStream("pong");
				network.Send(stream2, version);
				network.Flush();
			}

		};
		
		while (true)
		{
			yield return new WaitForSeconds(0.1f);
			network.Update();
			
			// While no address has connected, each 0.1 s step retries every resolved address with
			// a 2 s timeout, and the coroutine keeps looping until a connection succeeds.
			if (state == State.Offline)
			{
				IPAddress[] host = network.GetHost(public_ip);
				for (int i = 0; i < host.Length; i++)
				{
					yield return network.ConnectTCP(host[i], port, 2.0f);
					if (network.IsConnected())
					{
						state = State.Online;
						
						Protocol.WriteStream	stream = network.CreateStream("latencytest");
						stream.Write("securekey", securekey);
						// Version 0 is used here because this connection never receives
						// server_version handling.
						network.Send(stream, version);
						break;
					}
				}
			}
			
			if (state == State.Online && complete)
			{
				network.DisConnect();
				yield break;
			}
		}
	}
	
	/// <summary>
	/// Redraws with the stored own-cell index, for example after the minimap toggle changes.
	/// </summary>
	public void UpdateMinimap(int minimap_toggle)
	{
		UpdateMinimap(m_MinimapMyPos, minimap_toggle);
	}

	/// <summary>
	/// Places one radar marker for every set bit except the own cell. Markers from the pool are
	/// reused first, and leftover markers are hidden.
	/// </summary>
	private	void UpdateMinimap(int mypos, int minimap_toggle)
	{
		m_MinimapMyPos	= mypos;
		int		j = 0;
		int		e = m_EnemyRadar.Count;
		// The scale is 2.06 UI units per cell, halved to 1.03 when the toggle is 1.
		float	ratio = 2.06f / ((minimap_toggle == 1) ? 2.0f : 1.0f);
		
		int		k = 0;
		for (int i = 0; i < 100; ++i)
		{
			int		l = 0;
			while (l < 13)
			{
				if (m_Minimap[k] != 0)
				{
					byte	d = m_Minimap[k];
					int		p = 0;
					int		m = l * 8;
					while (p < 8)
					{
						// k * 8 + p equals the flat bit index i * 104 + column, the same numbering
						// used by m_MinimapMyPos and the hole value.
						if ((d & (1 << p)) != 0 && mypos != k * 8 + p)
						{
							// For example, bit 3 of byte 2 in row 10 is column 19, placed at
							// ((int)39.14, (int)20.6) = (39, 20) at full scale.
							int		n = (int)(m * ratio);
							int		o = (int)(i * ratio);
							
							// A new marker is created only when the pool is used up, and it is
							// added at index j, so j and the list stay in step.
							if (j >= e)
							{
								GameObject	prefab = GameObject.Instantiate(PlayManager.Instance.m_EnemyRadarPrefab) as GameObject;
								prefab.transform.SetParent(GameMain.Instance.m_RadarRoot);
								prefab.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
								m_EnemyRadar.Add(prefab.GetComponent<RectTransform>());
								m_EnemyRadar[j].anchoredPosition = new Vector2((float)n, (float)o);
							}
							else
							{
								m_EnemyRadar[j].gameObject.SetActive(true);
								m_EnemyRadar[j].anchoredPosition = new Vector2((float)n, (float)o);
							}
							++j;
						}
						
						++p;
						m += 1;
					}
				}
				++l;
				k += 1;
			}
		}
		
		// Markers beyond this redraw's count are hidden, not destroyed, so the pool only grows.
		for (; j < e; ++j)
		{
			m_EnemyRadar[j].gameObject.SetActive(false);
		}
	}
	
	public void HideRadar(bool hide)
	{
		// This only sets visibility. The next UpdateMinimap activates whichever markers it uses.
		for (int i = 0; i < m_EnemyRadar.Count; ++i)
		{
			m_EnemyRadar[i].gameObject.SetActive(!hide);
		}
	}
	
	/// <summary>
	/// Expands run-length data into output and returns the number of bytes written. Each token is a
	/// zero-run length and a literal count, followed by that many literal bytes. Zero runs write
	/// zeros, and decoding stops at the end of input or output without overrunning either.
	/// </summary>
	private static int DecodeRLE(byte[] data, int len, ref byte[] output)
	{
		int		ret = 0;
		
		int		limit = Math.Min(len, data.Length);
		int		index = 0;
		while (index < limit)
		{
			byte	d = data[index];
			int		zero;
			int		count;
			// If either low bit is set, this one byte is the whole header: a zero run of up to 63
			// and a count of 1 to 3. For example, 0x0D gives 3 zeros and then 1 literal.
			if ((d & 3) != 0)
			{
				zero	= (data[index] >> 2);
				count	= (data[index] & 3);
				index	+= 1;
			}
			else
			{
				// A two-byte header cut off at the end of input ends decoding.
				if (index + 1 >= limit)
					break;
				// The second byte adds three high bits to the run (up to 511) and gives a count of
				// up to 31. For example, 0x04 and 0x11 give 1 | (1 << 6) = 65 zeros and 2
				// literals.
				zero	= (data[index] >> 2) | ((data[index + 1] & 7) << 6);
				count	= (data[index + 1] >> 3);
				index	+= 2;
			}
			
			// 0 are realitve...
			int		i = 0;
			while (i < zero)
			{
				if (ret >= output.Length)
					return (ret);
				output[ret]	= 0;
				i += 1;
				ret += 1;
			}
			
			// Data absolute values.
			int		j = 0;
			while (j < count)
			{
				if (index >= limit || ret >= output.Length)
					return (ret);
				output[ret]	= data[index];
				j += 1;
				index += 1;
				ret += 1;
			}
		}
		
		return (ret);
	}
	
	// Decode that returns mask (ignoring absolute 0 values)
	private static int DecodeRLEMask(byte[] data, int len, ref byte[] output)
	{
		int		index = 0;
		
		int		limit = Math.Min(len, data.Length);
		int		ret = 0;
		while (index < limit)
		{
			byte	d = data[index];
			int		zero;
			int		count;
			if ((d & 3) != 0)
			{
				zero	= (data[index] >> 2);
				count	= (data[index] & 3);
				index	+= 1;
			}
			else
			{
				if (index + 1 >= limit)
					break;
				zero	= (data[index] >> 2) | ((data[index + 1] & 7) << 6);
				count	= (data[index + 1] >> 3);
				index	+= 2;
			}
			
			// Unlike DecodeRLE, the zero run only moves the write position and keeps the bytes
			// already there, so only the literal bytes change the bitmap.
			ret	+= zero;

			// Data absolute values.
			int		i = 0;
			while (i < count)
			{
				if (index >= limit || ret >= output.Length)
					return (ret);
				output[ret]	= data[index];
				i += 1;
				index += 1;
				ret += 1;
			}
		}
		
		return (ret);
	}
	
	public int Id
	{
		get
		{
			return m_Id;
		}
		
		set
		{
			m_Id	= value;
		}
	}
	
	public int EnterPoint
	{
		get
		{
			return m_EnterPoint;
		}
	}
	
	public int Sound
	{
		get
		{
			return m_Sound;
		}
	}
	
	public bool SelfDead
	{
		get
		{
			return m_SelfDead;
		}
		
		set
		{
			m_SelfDead = value;
		}
	}
	
	/// <summary>
	/// Sends the match entry request only from the lobby and returns false otherwise. It saves the
	/// chosen character, weapon, mode and flag as the recent choices and logs the pick for
	/// analytics.
	/// </summary>
	public bool EnterRequest(int characterid, int weapontype, int gametype, string flag = "")
	{
		if (m_State != State.Lobby)
			return false;
		
		Protocol.WriteStream	stream = CreateStream("enter_request");
		stream.Write("nickname", Instance.m_MyAssetData.GetString(AssetType.nickname));
		stream.Write("characterid", characterid);
		stream.Write("weapontype", weapontype);
		stream.Write("gametype", gametype);
		stream.Write("flag", flag);
		Send(stream);
		
		m_RecentCharacterID	= characterid;
		m_RecentWeaponType	= weapontype;
		m_RecentGameType	= gametype;
		m_RecentFlag		= flag;
		SaveData();
		
		Dictionary<string, object> param = new Dictionary<string, object>();
		param.Add("GameMode", gametype + 1);
		int unlocklevel = 0;
		// These checks run in sequence, so the last unlocked robot in the order 10, 14, 13, 11, 12
		// sets the level.
		if (Instance.m_MyAssetData.GetRobotUnlock(10) != 0) { unlocklevel = 1; }
		if (Instance.m_MyAssetData.GetRobotUnlock(14) != 0) { unlocklevel = 2; }
		if (Instance.m_MyAssetData.GetRobotUnlock(13) != 0) { unlocklevel = 3; }
		if (Instance.m_MyAssetData.GetRobotUnlock(11) != 0) { unlocklevel = 4; }
		if (Instance.m_MyAssetData.GetRobotUnlock(12) != 0) { unlocklevel = 5; }
		param.Add("UnlockLevel", unlocklevel);
		int pickwarbot = 0;
		if (characterid == 10) { pickwarbot = 1; } else if (characterid == 14) { pickwarbot = 2; }
		else if (characterid == 13) { pickwarbot = 3; } else if (characterid == 11) { pickwarbot = 4; }
		else if (characterid == 12) { pickwarbot = 5; }
		param.Add("Warbot", pickwarbot);
		Analytics.LogEvent("WarBotPickRate", param);

		return true;
	}
	
	/// <summary>
	/// The Gameplay scene is loaded only the first time. Later calls only reset and hide the
	/// in-game objects.
	/// </summary>
	public IEnumerator LoadScene()
	{
		if (m_LoadScene == false)
		{
			AsyncOperation	async	= Application.LoadLevelAsync("Gameplay");
			while (async.isDone == false)
				yield return new WaitForEndOfFrame();
		}
		PlayManager.Instance.ReleaseAll();
		GamePlay.Instance.SetActiveInGameObjects(false);
		GamePlay.Instance.SetActiveInGameCamera(false);
		yield return new WaitForEndOfFrame();
		yield return new WaitForSeconds (1f);
		// Set last: LatencyTest waits for this flag before starting its connection.
		m_LoadScene	= true;
	}
	
	/// <summary>
	/// Switches from lobby to match. Help and lobby objects are hidden, the in-game camera, objects
	/// and UI are shown, controls and the survival zone are reset, and the screen is kept awake.
	/// </summary>
	public void LaunchGame(bool singlemode)
	{
		m_State	= State.Loading;
		
		GamePlay.Instance.SetActiveHelpObjects(false);
		
		GameMain.Instance.SetActiveLobbyGameObjects(false);
		GamePlay.Instance.SetActiveInGameCamera(true);
		GamePlay.Instance.SetActiveInGameObjects(true);
		
		PlayManager.Instance.HideResult(false);
		PlayManager.Instance.ResetWaitSpawnItem();
		m_State	= (singlemode) ? State.SinglePlay : State.GamePlay;
		GameMain.Instance.SetGlobal(false);
		GamePlay.Instance.SetQuality(m_Quality);
		// High quality uses vSync 2 and the other levels use 1. EndGame sets it back to 2.
		QualitySettings.vSyncCount		= Instance.m_Quality == Quality.High ? 2 : 1;
		GameMain.Instance.StartGame();
		SPManager.Instance.Open("SceneIngame");
		GameMain.Instance.m_SceneIngame.DestroyMyRankingSlot();
		PlayManager.Instance.InitControl();
		PlayManager.Instance.m_SurvivalZone.Reset();

		GameMain.Instance.FpsQualityEnble(true);
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}
	
	public int MinimapToggle
	{
		get
		{
			return m_MinimapToggle;
		}
		
		set
		{
			m_MinimapToggle	= value;
			SaveData();
		}
	}
	
	/// <summary>
	/// Keeps the nickname, sound, quality, minimap toggle and slot 12 in LocalPrefs. LoadData reads
	/// the same keys back.
	/// </summary>
	public void SaveData()
	{
		LocalPrefs.SetString("nickname", Instance.m_MyAssetData.GetString(AssetType.nickname));
		LocalPrefs.SetInt("sound", m_Sound);
		LocalPrefs.SetInt("quality", (int)m_Quality);
		LocalPrefs.SetInt("minimaptoggle", m_MinimapToggle);
		LocalPrefs.SetString("ads_revive_time", m_DailyTimes[12].ToString());
	}
	
	private void LoadData()
	{
		// The fallback nickname is pilot followed by a number from 1000 to 9999, because the upper
		// bound of Random.Range for int is exclusive. It is used only when no nickname was saved.
		string	suffix = string.Format("pilot{0}", UnityEngine.Random.Range(1000, 10000));
		string	nickname = LocalPrefs.GetString("nickname", suffix);
		Instance.m_MyAssetData.SetString(AssetType.nickname, nickname);
		m_Sound	= LocalPrefs.GetInt("sound", 0);
		m_Quality	= (Quality)LocalPrefs.GetInt("quality", 1);
		m_MinimapToggle	= LocalPrefs.GetInt("minimaptoggle", 0);
		string	timestr = LocalPrefs.GetString("ads_revive_time", string.Empty);
		// An empty saved string becomes DateTime.MinValue, a time long past.
		m_DailyTimes[12]	= (timestr == string.Empty) ? DateTime.MinValue : DateTime.Parse(timestr);
		string	goldadts = LocalPrefs.GetString("goldads_time", string.Empty);
		m_DailyTimes[14]	= (goldadts == string.Empty) ? DateTime.MinValue : DateTime.Parse(goldadts);
		// Also creates the four Flag objects, so m_Flag has no null entries after startup.
		SaveLoadFlag(false);
	}
	
	/// <summary>
	/// Tells the server the player is leaving, skipped in single play, then runs the return to the
	/// lobby.
	/// </summary>
	public void EnterLobby(bool ads, int resultstate, bool singleplay)
	{
		SendLeaveRequest();
		StartCoroutine(EndGame(ads, resultstate, singleplay));
	}
	
	private IEnumerator EndGame(bool ads, int resultstate, bool singleplay)
	{
		// Loading right away stops Update's keepalive and the 20 s timeout while the scene is torn
		// down.
		m_State	= State.Loading;
		yield return new WaitForSeconds(1f);
		SPManager.Instance.Close("PopupLeaveGame");
		SPManager.Instance.Close("PopupResult");
		SPManager.Instance.Close("SceneIngame");
		PlayManager.Instance.SpawnItem	= false;
		
		if (singleplay == false)
			StartCoroutine(GameMain.Instance.GoLobby(true));
		else
			GameMain.Instance.SetLobbyAlpha(1f);
		
		// In-game objects are released only after the lobby fade has finished.
		while (GameMain.Instance.FadeComplete() == false)
			yield return null;
		
		PlayManager.Instance.ReleaseAll();
		GamePlay.Instance.SetActiveInGameObjects(false);
		GamePlay.Instance.SetActiveInGameCamera(false);
		if (singleplay == false)
			GameMain.Instance.SetActiveLobbyRobot(SelectBot % 10);
		
		// Parts counts and the revive counter reset per match. The other round counters are reset
		// by InitGameInfo at the next start.
		m_MyAssetData.SetInt(AssetType.parts_atk_count, 0);
		m_MyAssetData.SetInt(AssetType.parts_def_count, 0);
		
		m_MyAssetData.m_ReviveCount = 0;
		
		QualitySettings.vSyncCount	= 2;
		
		if (singleplay == false)
			m_State	= State.Lobby;
		
		GameMain.Instance.SetGlobal(true);
		Screen.sleepTimeout = SleepTimeout.SystemSetting;
		
		if (singleplay == false)
		{
			// Result states 0, 1 and 2 each show a different message. Any other value shows none,
			// and single play shows none.
			if (resultstate == 0)
			{
				SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "string_another_disconnect"), "fadein");
			}
			else if (resultstate == 1)
			{
				SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server"), "fadein");
			}
			else if (resultstate == 2)
			{
				SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "system_error"), "fadein");
			}
		}
		
		// Single play does not enter the lobby state here. Instead GameMain is asked to reconnect.
		if (singleplay)
			GameMain.Instance.Reconnect(false);
	}
	
	/// <summary>
	/// Moves to the matching result state. Single play only records the killer's name, while
	/// multiplayer swaps the in-game scene for the result popup.
	/// </summary>
	public void PopupGameResult(string shootter_nickname, int robotid)
	{
		m_State	= (IsSingleplay()) ? State.SinglePlayResult : State.GameResult;
		
		if (IsSingleplay())
		{
			m_KillerText	= shootter_nickname;
			return;
		}
		else
		{
			SPManager.Instance.Close("SceneIngame");
			SPManager.Instance.Open("PopupResult", new PopupResultData(shootter_nickname, robotid), "fadein");
		}
	}
	
	/// <summary>
	/// Negative once the deadline has passed. Slots still at DateTime.MaxValue give a very large
	/// positive span.
	/// </summary>
	public TimeSpan LeftTime(SchaduleType type)
	{
		TimeSpan	left	= m_DailyTimes[(int)type] - DateTime.Now;
		return left;
	}
	
	public void UpdateWaitMinute(SchaduleType type, int minute)
	{
		m_DailyTimes[(int)type]	= DateTime.Now.AddMinutes(minute);
	}
	
	public void UpdateWaitSeconds(SchaduleType type, int sec)
	{
		m_DailyTimes[(int)type]	= DateTime.Now.AddSeconds(sec);
	}
	
	/// <summary>
	/// Only these three types have fixed intervals: 10 minutes, 24 hours and 10 minutes. Other
	/// types are left unchanged.
	/// </summary>
	public void UpdateDailyTime(SchaduleType type)
	{
		switch (type)
		{
		case SchaduleType.FreeCharge_Video:		m_DailyTimes[(int)type]	= DateTime.Now.AddMinutes(10);		break;
		case SchaduleType.Roulette:				m_DailyTimes[(int)type]	= DateTime.Now.AddHours(24);		break;
		case SchaduleType.FrontAds:				m_DailyTimes[(int)type]	= DateTime.Now.AddMinutes(10);		break;
		}
	}
	
	public	int			SelectBot { get { return m_SelectBot; } set { m_SelectBot = value; } }
	public	int			LatencyTime() { return m_Latency; }
	public	bool		BackupGame		{ get { return m_BackupGame; } }
	
	/// <summary>
	/// The timestamp is taken even outside GamePlay, where no ping is sent, so m_Latency keeps its
	/// old value. The flush sends the ping now rather than at frame end.
	/// </summary>
	public	void		SendPing()	
	{
		m_PingTime	= Time.realtimeSinceStartup;
		if (m_State == State.GamePlay)
		{
			Protocol.WriteStream	stream = Instance.CreateStream("ping");
			Send(stream);
			m_Network.Flush();
		}
	}
	
	public void UpdateQuality(Quality value)
	{
		m_Quality	= value;
		string	quality	= StringUtil.GetIngameText((value == Quality.High) ? "option_graphic_height" : (value == Quality.Medium) ? "option_graphic_middle" : "option_graphic_low");
		string	temp	= StringUtil.ToStringValueIngameText("notice_quality_option_change", quality);
		GameMain.Instance.OpenNotice(temp, 1);
		SaveData();
	}
	
	public void UpdateSound(int sound, bool notice = true)
	{
		int		beforesound	= m_Sound;
		m_Sound	= sound;
		
		if (GameMain.Instance.m_SceneIngame.gameObject.activeInHierarchy)
		{
			// Leaving mute (value 2) during a match restarts the background music, which muting
			// does not do.
			if (beforesound == 2 && sound != 2)
				SoundManager.Instance.PlayBgm();
			SoundManager.Instance.SetBgmVolume();
		}
		
		if (notice)
		{
			// Sound 0 and 1 are the two volume levels and any other value is mute.
			string	suffix	= StringUtil.GetIngameText((sound == 0) ? "option_sound_height" : (sound == 1) ? "option_sound_low" : "option_sound_mute");
			string	temp	= StringUtil.ToStringValueIngameText("notice_sound_option_change", suffix);
			GameMain.Instance.OpenNotice(temp, 1);
		}
		
		SaveData();
	}
	
	/// <summary>
	/// Keeps the four flag slots as a most-recent-first list. Adding puts the keyword in slot 0
	/// with count 0 and shifts the others down, and removing closes the gap and empties slot 3. The
	/// result is saved.
	/// </summary>
	public void UpdateFlag(string keyword, bool remove)
	{
		List<Flag>	update	= new List<Flag>();
		
		for (int i = 0; i < 4; i++)
		{
			if (m_Flag[i].keyword != keyword)
			{
				Flag	add	= new Flag();
				add.keyword		= m_Flag[i].keyword;
				add.count		= m_Flag[i].count;
				update.Add(add);
			}
		}
		
		for (int i = 0; i < 4; i++)
		{
			if (remove == false)
			{
				if (i == 0)
				{
					m_Flag[i].keyword	= keyword;
					m_Flag[i].count		= 0;
				}
				else
				{
					// update holds the slots that do not match the keyword. Adding e to a, b, c, d
					// gives e, a, b, c, while adding c gives c, a, b, d.
					m_Flag[i]	= update[i - 1];
				}
			}
			else
			{
				if (i == 3)
				{
					m_Flag[i].keyword	= string.Empty;
					m_Flag[i].count		= 0;
				}
				else
				{
					// Removing b from a, b, c, d gives a, c, d and an empty slot 3.
					m_Flag[i]	= update[i];
				}
			}
		}
		
		SaveLoadFlag(true);
	}
	
	/// <summary>
	/// Saves or loads the four keywords and the current flag. Loading sets every count to 0, and
	/// flag_count_result refills the counts later.
	/// </summary>
	private void SaveLoadFlag(bool save)
	{
		if (save)
		{
			string	current	= m_MyAssetData.GetString(AssetType.flag);
			LocalPrefs.SetString("flag_keyword_current", current);
			
			for (int i = 0; i < 4; i++)
			{
				LocalPrefs.SetString("flag_keyword_" + i, m_Flag[i].keyword);
			}
		}
		else
		{
			string	current	= LocalPrefs.GetString("flag_keyword_current", string.Empty);
			m_MyAssetData.SetString(AssetType.flag, current);
			
			for (int i = 0; i < 4; i++)
			{
				string	keyword = LocalPrefs.GetString("flag_keyword_" + i, string.Empty);
				if (m_Flag[i] == null)
				{
					Flag	temp = new Flag();
					m_Flag[i]	= temp;
				}
				m_Flag[i].keyword	= keyword;
				m_Flag[i].count		= 0;
			}
		}
	}
	
	/// <summary>
	/// All four keyword fields are always written, empty or not. Nothing is sent, and false is
	/// returned, when every slot is empty.
	/// </summary>
	public bool SendFlagCountRequest()
	{
		Protocol.WriteStream stream = Instance.CreateStream("flag_count_request");
		int count = 0;
		for (int keyindex = 0; keyindex < 4; ++keyindex)
		{
			string	keyword = m_Flag[keyindex].keyword;
			if (keyword != string.Empty)
				count++;
			stream.Write("keyword" + (keyindex + 1), ((keyword != string.Empty) ? keyword : string.Empty));
		}
		if (count == 0) return false;
		Instance.Send(stream);
		return true;
	}
	
	public string UserCode
	{
		get
		{
			return m_UserCode.ToString();
		}
	}
	
	/// <summary>
	/// Survival is open during the first activetime seconds of each cycle. For example, a cycle of
	/// 3600 s, an active time of 600 s and 4000 s since the pivot give 4000 % 3600 = 400, which is
	/// under 600, so entry is possible.
	/// </summary>
	public bool SurvivalEnterPossible()
	{
		DateTime	pivot		= Instance.m_SurvivalPivot;
		int			opencycle	= Instance.m_SurvivalOpencycle;
		int			time		= Instance.m_SurvivalActivetime;
		if (opencycle != 0 && time != 0)
		{
			int		cycletime	= (int)(DateTime.Now - pivot).TotalSeconds;
			int		leftsec		= cycletime % opencycle;
			
			if (leftsec < time)
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Returns time minus the position in the current cycle. With the same numbers as above it
	/// gives 200 s, and it is negative once the active window has passed. opencycle must not be 0,
	/// because integer modulo by zero throws.
	/// </summary>
	public TimeSpan ModeTime(DateTime pivot, int opencycle, int time)
	{
		int		cycletime	= (int)(DateTime.Now - pivot).TotalSeconds;
		int		leftsec		= cycletime % opencycle;
		return DateTime.Now.AddSeconds(time - leftsec) - DateTime.Now;
	}
	
	public bool LastmanStandingEnterPossible()
	{
		// Returns true without checking the last man standing pivot or cycle fields.
		return true;
	}
	
	/// <summary>
	/// Possible once the cooldown from the constants table has passed since the last gold ad in
	/// slot 14. A MinValue slot means the cooldown has already passed.
	/// </summary>
	public bool GoldAdsRewardPossible()
	{
		int			cooltime	= (int)TableManager.Instance.GetConst("AdGoldCoolTime").value;
		DateTime	time		= Instance.m_DailyTimes[14];
		
		if ((time.AddSeconds(cooltime) - DateTime.Now).TotalSeconds < 0.0)
			return true;
		
		return false;
	}
	
	/// <summary>
	/// Compares the playtime accumulated by game_result against the TotalAdTime constant.
	/// </summary>
	public bool FrontAdsPossible()
	{
		int		playtime	= LocalPrefs.GetInt("front_ads_playtime", 0);
		
		if (playtime >= (int)TableManager.Instance.GetConst("TotalAdTime").value)
			return true;
		
		return false;
	}
	
	public int RemainTicket()
	{
		// One ticket if the roulette deadline has passed, plus the free tickets. For example, an
		// expired timer and 2 free tickets give 3.
		int		ticket = ((DateTime.Now > Instance.m_DailyTimes[(int)SchaduleType.Roulette]) ? 1 : 0) + Instance.m_MyAssetData.GetInt(AssetType.free_roulette_ticket);
		
		return ticket;
	}
	
	/// <summary>
	/// Resets the per-round asset counters at the start of a match or a single game. The in-game
	/// total gold starts from the current point balance.
	/// </summary>
	private void InitGameInfo()
	{
		m_MyAssetData.m_BeforeAdsRevive = false;
		m_MyAssetData.m_ReviveCount = 0;
		
		m_MyAssetData.SetInt(AssetType.kill, 0);
		m_MyAssetData.SetInt(AssetType.parts_atk_count, 0);
		m_MyAssetData.SetInt(AssetType.parts_def_count, 0);
		m_MyAssetData.SetInt(AssetType.server_killcount, 0);
		
		m_MyAssetData.SetInt(AssetType.bonus_atk, 0);
		m_MyAssetData.SetInt(AssetType.bonus_def, 0);
		m_MyAssetData.ResetUpgradeInfo();
		
		m_MyAssetData.SetInt(AssetType.ingame_total_gold, m_MyAssetData.GetInt(AssetType.point));
		
		m_MyAssetData.m_PlayTime	= 0;
		
		m_MyAssetData.SetInt(AssetType.gamecoin, 0);
		m_MyAssetData.SetInt(AssetType.combo, 0);
		
		m_SelfDead	= false;
		m_SelfLeaveGame = false;
	}
	
	/// <summary>
	/// During GamePlay this returns to the lobby with result state 1. Outside gameplay and results
	/// it shows a disconnect popup. The connection is closed in every case.
	/// </summary>
	private	void ServerDisconnect()
	{
		if (m_State == State.GamePlay)
		{
			EnterLobby(false, 1, false);
		}
		else if (m_State != State.GameResult)
		{
			SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "string_another_disconnect"), "fadein");
		}
		
		Disconnect();
	}
	
	public int MatchingCancelType { set { m_MatchingCancelType = value; } }
	
	/// <summary>
	/// Reports the corrected explosion item position. The server's y field carries the world z
	/// value, as in the incoming packets.
	/// </summary>
	private void SendAdjustExplosionPosition(int id, float posx, float posz)
	{
		if (m_State == State.SinglePlay)
			return;
		
		Protocol.WriteStream	stream = CreateStream("adjust_explosion_position");
		stream.Write("id", id);
		stream.Write("pos_x", posx);
		stream.Write("pos_y", posz);
		Send(stream);
	}
	
	/// <summary>
	/// Sends the local actor's movement. In single play nothing is sent, because no server is used.
	/// </summary>
	public void SendUpdateState(int id, int walkstate, float xx, float yy, float dirx, float posx, float posz)
	{
		if (m_State == State.SinglePlay)
			return;
		
		Protocol.WriteStream		stream = Instance.CreateStream("updatestate");
		stream.Write("id", id);
		stream.Write("walkstate", walkstate);
		stream.Write("xx", xx);
		stream.Write("yy", yy);
		stream.Write("dirx", dirx);
		stream.Write("posx", posx);
		stream.Write("posz", posz);
		Send(stream);
	}
	
	public void SendLeaveRequest()
	{
		if (m_State == State.SinglePlay)
			return;
		
		Protocol.WriteStream		stream = Instance.CreateStream("leave_request");
		Instance.Send(stream);
	}
	
	/// <summary>
	/// In single play the hit goes straight to SinglePlay, packed as one-element arrays. Otherwise
	/// a shoottest request is sent.
	/// </summary>
	public void SendShootTest(int id, Vector3 targetpos, int targetid, int hitcount, int targettype, int weapontype, int bulletid, int cannonfall)
	{
		if (m_State == State.SinglePlay)
		{
			_CHARACTERTYPE	type = (_CHARACTERTYPE)targettype;
			int[]			id_	= new int[1] { targetid };
			int[]			count_	= new int[1] { hitcount };
			_CHARACTERTYPE[]		types	= new _CHARACTERTYPE[1] { type };
			SinglePlay.Instance.Shoot(id, targetpos, (WeaponType)weapontype, id_, types, count_, bulletid, cannonfall, 1);
		}
		else
		{
			Protocol.WriteStream stream = Instance.CreateStream("shoottest");
			stream.Write("id", id);
			stream.Write("targetpos_x", targetpos.x);
			stream.Write("targetpos_y", targetpos.y);
			stream.Write("targetpos_z", targetpos.z);
			stream.Write("targetid", targetid);
			stream.Write("hitcount", hitcount);
			stream.Write("targettype", targettype);
			stream.Write("weapontype", weapontype);
			stream.Write("bulletid", bulletid);
			stream.Write("cannonfall", cannonfall);
			Send(stream);
		}
	}
	
	/// <summary>
	/// In single play the target types are converted to the enum and passed with the target count
	/// set to the array length. Otherwise the arrays are written as they are.
	/// </summary>
	public void SendShootTest(int id, Vector3 targetpos, int[] targetids, int[] targettypes, int[] targetcount, int weapontype, int bulletid)
	{
		if (m_State == State.SinglePlay)
		{
			_CHARACTERTYPE[]	types	= new _CHARACTERTYPE[targetids.Length];
			for (int i = 0; i < targettypes.Length; ++i)
				types[i] = (_CHARACTERTYPE)targettypes[i];
			SinglePlay.Instance.Shoot(id, targetpos, (WeaponType)weapontype, targetids, types, targetcount, bulletid, 0, targetids.Length);
		}
		else
		{
			Protocol.WriteStream stream = Instance.CreateStream("shoottest_multitarget");
			stream.Write("id", id);
			stream.Write("targetpos_x", targetpos.x);
			stream.Write("targetpos_y", targetpos.y);
			stream.Write("targetpos_z", targetpos.z);
			stream.Write("targetid", targetids);
			stream.Write("targethitcount", targetcount);
			stream.Write("targettype", targettypes);
			stream.Write("weapontype", weapontype);
			stream.Write("bulletid", bulletid);
			Send(stream);
		}
	}
	
	/// <summary>
	/// The server only receives id and itemid, which goes under the spawnitem_id key. spawnitemid,
	/// spawnidx and value are used only by SinglePlay.
	/// </summary>
	public void SendTouchSpawnitem(int id, int itemid, int spawnitemid, int spawnidx, int value)
	{
		if (m_State == State.SinglePlay)
		{
			SinglePlay.Instance.TouchSpawnItem(id, spawnitemid, spawnidx, value);
		}
		else
		{
			Protocol.WriteStream stream = Instance.CreateStream("touch_spawnitem");
			stream.Write("id", id);
			stream.Write("spawnitem_id", itemid);
			Send(stream);
		}
	}
	
	public void SendUpdateDroneState(int id, int owner, int state, int target_type, int target_id)
	{
		if (m_State == State.SinglePlay)
			return;
		
		Protocol.WriteStream stream = Instance.CreateStream("update_drone_state");
		stream.Write("id", id);
		stream.Write("owner", owner);
		stream.Write("state", state);
		stream.Write("target_type", target_type);
		stream.Write("target_id", target_id);
		Send(stream);
	}
	
	public void SendShootDrone(int id, int targettype, int targetid, Vector3 targetpos, int bulletid)
	{
		if (m_State == State.SinglePlay)
		{
			SinglePlay.Instance.ShootDroneResult(id, targetpos, targetid, (_CHARACTERTYPE)targettype, bulletid);
		}
		else
		{
			Protocol.WriteStream stream = Instance.CreateStream("shoot_drone");
			stream.Write("id", id);
			stream.Write("targettype", targettype);
			stream.Write("targetid", targetid);
			stream.Write("targetpos_x", targetpos.x);
			stream.Write("targetpos_y", targetpos.y);
			stream.Write("targetpos_z", targetpos.z);
			stream.Write("bulletid", bulletid);
			Send(stream);
		}
	}
	
	/// <summary>
	/// Skips by IsSingleplay rather than the m_State test used by most Send methods, so it is also
	/// skipped in the single-play result state.
	/// </summary>
	public void SendGameRevive(bool ads)
	{
		if (IsSingleplay())
			return;
		
		Protocol.WriteStream	stream = Instance.CreateStream("game_revive");
		stream.Write("ads", ads);
		Send(stream);
	}
	
	public void SendChargingRobot(int id, float posx, float posz, bool fullcharge, int targetid, bool targetdash, bool targetfullcharge)
	{
		if (m_State == State.SinglePlay)
		{
			SinglePlay.Instance.ChargingRobot(id, posx, posz, fullcharge, targetid, targetdash, targetfullcharge);
		}
		else
		{
			Protocol.WriteStream stream = Instance.CreateStream("charging_robot");
			stream.Write("id", id);
			stream.Write("pos_x", posx);
			stream.Write("pos_z", posz);
			stream.Write("fullcharge", fullcharge);
			stream.Write("target_id", targetid);
			stream.Write("target_dash", targetdash);
			stream.Write("target_fullcharge", targetfullcharge);
			Send(stream);
		}
	}
	
	public void SendChargingObject(int id, int objectid, float posx, float posz)
	{
		if (m_State == State.SinglePlay)
		{
			SinglePlay.Instance.ChargingObject(id, objectid, posx, posz);
		}
		else
		{
			Protocol.WriteStream stream = Instance.CreateStream("charging_object");
			stream.Write("id", id);
			stream.Write("object_id", objectid);
			stream.Write("pos_x", posx);
			stream.Write("pos_z", posz);
			Send(stream);
		}
	}

	public void SendSetBunkerState(int id, bool bunker)
	{
		if (m_State == State.SinglePlay)
			return;
		
		Protocol.WriteStream stream = Instance.CreateStream("set_bunker_state");
		stream.Write("id", id);
		stream.Write("bunker", bunker);
		Send(stream);
	}

	public void SendHoleDead(int id)
	{
		if (m_State == State.SinglePlay)
		{
			SinglePlay.Instance.HoleDead(id);
		}
		else
		{
			Protocol.WriteStream stream = Instance.CreateStream("hole_dead");
			stream.Write("id", id);
			Send(stream);
		}
	}
	
	public void SendShootReady(int id)
	{
		if (m_State == State.SinglePlay)
			return;
		
		Protocol.WriteStream stream = Instance.CreateStream("shoot_ready");
		stream.Write("id", id);
		Send(stream);
	}
	
	public void SendBombballTarget(int id, int ballindex, float posx, float posz, int targetid)
	{
		if (m_State == State.SinglePlay)
			return;
		
		Protocol.WriteStream	stream = Instance.CreateStream("bombball_target");
		stream.Write("id", id);
		stream.Write("ball_index", ballindex);
		stream.Write("pos_x", posx);
		stream.Write("pos_z", posz);
		stream.Write("target_id", targetid);
		Send(stream);
	}
	
	public void SendBombballBomb(int id, int ballindex, int targetid, int bulletid, float posx, float posz, float time)
	{
		if (m_State == State.SinglePlay)
			return;

		Protocol.WriteStream	stream = Instance.CreateStream("bombball_bomb");
		stream.Write("id", id);
		stream.Write("ball_index", ballindex);
		stream.Write("target_id", targetid);
		stream.Write("bulletid", bulletid);
		stream.Write("posx", posx);
		stream.Write("posz", posz);
		stream.Write("time", time);
		Send(stream);
	}

	public void SendSurvivalZoneState(int id, bool inzone)
	{
		if (m_State == State.SinglePlay)
		{
			SinglePlay.Instance.ZoneState(id, inzone);
		}
		else
		{
			Protocol.WriteStream stream = Instance.CreateStream("survival_zone_state");
			stream.Write("id", id);
			stream.Write("in_zone", inzone);
			Send(stream);
		}
	}
	
	/// <summary>
	/// Like SendGameRevive, this uses IsSingleplay to decide whether to skip.
	/// </summary>
	public void SendMegabotBoostBomb(int id, float posx, float posz)
	{
		if (IsSingleplay())
			return;
		
		Protocol.WriteStream stream = Instance.CreateStream("megabot_boostbomb");
		stream.Write("id", id);
		stream.Write("posx", posx);
		stream.Write("posz", posz);
		Send(stream);
	}

	public void SendLaserBurnState(int id, bool inburn, int attackerid, _CHARACTERTYPE type)
	{
		if (m_State == State.SinglePlay)
			return;

		Protocol.WriteStream stream = Instance.CreateStream("laserburn_state");
		stream.Write("id", id);
		stream.Write("inburn", inburn);
		stream.Write("attackerid", attackerid);
		stream.Write("type", (int)type);
		Send(stream);
	}
	
	public void SendLastmanStandingSelectSpawnPosition(float x, float y)
	{
		if (m_State == State.SinglePlay)
			return;

		Protocol.WriteStream stream = Instance.CreateStream("lastmanstanding_select_spawn_position");
		stream.Write("per_x", x);
		stream.Write("per_y", y);
		Send(stream);
	}
	
	public void SendCannonCrash(int attackerid, int targetid, int bulletid, int weapontype, int targettype)
	{
		if (m_State == State.SinglePlay)
		{
			SinglePlay.Instance.CannonCrash(attackerid, targetid, bulletid, weapontype, targettype);
		}
		else
		{
			Protocol.WriteStream	stream = Instance.CreateStream("cannon_crash");
			stream.Write("attackerid", attackerid);
			stream.Write("targetid", targetid);
			stream.Write("bulletid", bulletid);
			stream.Write("weapontype", weapontype);
			stream.Write("targettype", targettype);
			Send(stream);
		}
	}
	
	public void SendEmoticonRequest(int type)
	{
		if (m_State == State.SinglePlay)
			return;

		Protocol.WriteStream stream = Instance.CreateStream("emoticon_request");
		stream.Write("type", type);
		Send(stream);
	}
	
	/// <summary>
	/// Starts a local game with the single-play state and fresh round counters. The enemy radar is
	/// hidden, because single play gets no minimap packets.
	/// </summary>
	public void StartSingle()
	{
		LaunchGame(true);
		InitGameInfo();
		HideRadar(true);
	}
	
	/// <summary>
	/// State 0 creates a marker, 1 updates the stored position, and 2 destroys the marker and
	/// removes the entry. An unknown id in states 1 and 2 is ignored.
	/// </summary>
	public void UpdateMegabotMinimap(int state, int id, float posx, float posz)
	{
		if (state == 0)
		{
			GameObject	prefab = GameObject.Instantiate(PlayManager.Instance.m_MegabotRadarPrefab) as GameObject;
			prefab.transform.SetParent(GameMain.Instance.m_RadarRoot);
			prefab.transform.localScale = new Vector3(0.5f, 0.5f, 0.5f);
			m_MegabotMinimap.Add(new MegabotMinimap(id, posx, posz, prefab));
		}
		else if (state == 1)
		{
			for (int i = 0; i < m_MegabotMinimap.Count; ++i)
			{
				if (m_MegabotMinimap[i].id == id)
				{
					m_MegabotMinimap[i].posx = posx;
					m_MegabotMinimap[i].posz = posz;
					break;
				}
			}
		}
		else if (state == 2)
		{
			for (int i = 0; i < m_MegabotMinimap.Count; ++i)
			{
				if (m_MegabotMinimap[i].id == id)
				{
					Destroy(m_MegabotMinimap[i].radar);
					m_MegabotMinimap.RemoveAt(i);
					break;
				}
			}
		}
	}
	
	/// <summary>
	/// Maps each megabot's stored world position to a radar position, using half the radar size
	/// over the map size, and halves it again when the minimap toggle is not 0.
	/// </summary>
	public void UpdateMegabotPosition(Vector2 radarsize)
	{
		Vector2		size = PlayManager.Instance.MapSize;
		
		int			minimap_toggle = Instance.MinimapToggle;
		
		for (int i = 0; i < m_MegabotMinimap.Count; ++i)
		{
			Vector3		posvec = new Vector3(m_MegabotMinimap[i].posx, 0f, m_MegabotMinimap[i].posz);
			// For example, posx 50 on a map 200 wide with a radar 400 wide gives 50 / 200 * 400 /
			// 2 = 50, or 25 with the toggle on.
			float		x = (posvec.x / size.x) * radarsize.x / 2.0f;
			float		y = (posvec.z / size.y) * radarsize.y / 2.0f;
			if (m_MegabotMinimap[i].radar != null)
			{
				Vector3	pos = m_MegabotMinimap[i].radar.transform.localPosition;
				pos.x = x / (minimap_toggle == 0 ? 1.0f : 2.0f);
				pos.y = y / (minimap_toggle == 0 ? 1.0f : 2.0f);
				m_MegabotMinimap[i].radar.transform.localPosition = pos;
			}
		}
	}
	
	/// <summary>
	/// Destroys every megabot marker and empties the list, so the next state 0 packets start from
	/// nothing.
	/// </summary>
	public void RemoveAllMegabotMinimap()
	{
		for (int i = 0 ; i < m_MegabotMinimap.Count; ++i)
		{
			Destroy(m_MegabotMinimap[i].radar);
		}
		m_MegabotMinimap.Clear();
	}
}
