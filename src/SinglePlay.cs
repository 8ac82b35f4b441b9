/*
 * Runs a whole single-player match locally, with no game server deciding hits. EnterRequest resets
 * the score state, seeds the spawn zones and item generators from the tables, creates the local
 * player and a pool of dormant bots, and Update then keeps refilling the zone the player is in.
 * Hit entry points such as Shoot, HitBomb, CannonCrash, the drone handlers and the charge handlers
 * work out damage from table stats, barrier and shield, then pass the results to PlayManager.
 * Death handlers feed drops and spawn counts back into the shared m_SpawnManager and
 * m_SpawnGenerator counters. RobotDead or Leave finally start SendResult, which reports the match
 * to the server.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static GameData;
using CodeStage.AntiCheat.ObscuredTypes;

/// <summary>
/// Scene component that holds all single-play state. It is reached from outside through the static
/// Instance rather than by reference.
/// </summary>
public class SinglePlay : MonoBehaviour {

	// ====================================================================
	//	Singleton
	// ====================================================================

	static SinglePlay s_SinglePlay = null;
	/// <summary>
	/// Null until Awake has run. Because Awake overwrites the static field, the most recently
	/// awakened SinglePlay is the one returned.
	/// </summary>
	public static SinglePlay Instance { get { return s_SinglePlay; } }

	void Awake() { s_SinglePlay = this; }

	/// <summary>
	/// Counts coin items (parts id 102) created by CreateSpawnItem during the match, from both zone
	/// spawns and death drops. It is reported as dropcoin in SendResult and is held as an
	/// ObscuredInt rather than a plain int.
	/// </summary>
	private ObscuredInt m_DropCoin = 0;
	/// <summary>
	/// Sum of coin values picked up by the non-puppet player. RobotDead and Leave compare it with
	/// that player's SinglePoint, and any mismatch makes the reported point 0.
	/// </summary>
	private ObscuredInt m_Point = 0;

	// ====================================================================
	//	constants
	// ====================================================================
	private const int SURVIVAL_ZONE_RADIUS_MAX_ID = 5;
	private const int ITEM_SPAWN_GEN_SPAWN_INTERVAL = 3;
	private const float BOT_SURVIVALTIME_MIN = 3f;
	/// <summary>
	/// GetItemFromSpawnGenerator gives up when lv passes 8, so a pick makes at most nine weighted
	/// draws (lv 0..8) before returning 0.
	/// </summary>
	private const int RECURSIVE_NO_ITEM_COUNT_LIMIT = 8;
	/// <summary>
	/// Used as a bit mask: ANDing with 16383 keeps the low 14 bits, so GenID's sequence wraps
	/// within 0..16383.
	/// </summary>
	private const int ACTOR_SEQ_MAX = 16383;
	/// <summary>
	/// Mask for the low 10 bits. GenID compares only these bits against dormant bot ids, so two ids
	/// that differ just above bit 9 still count as a clash.
	/// </summary>
	private const int ACTOR_ID_MAX = 1023;
	/// <summary>
	/// A spawn index at or above 100 marks an item from a generator. TouchSpawnItem maps it back to
	/// a list slot by subtracting 100, so generator ids are expected to equal 100 plus their
	/// position in m_SpawnGenerator.
	/// </summary>
	private const int SPAWN_ITEM_GEN_ID_START = 100;
	/// <summary>
	/// Lifetime value that CreateSpawnItem passes for every generator item, in place of the
	/// caller's lifetime.
	/// </summary>
	private const int SPAWN_ITEM_GEN_RESPAWN_TIME = -5;
	private const int SPAWN_TYPE_GEN_EFFECT = 0;
	private const int SPAWN_TYPE_DISAPPEAR = 2;
	private const float JACO_EXIST_TIME = 8f;
	private const int SPAWN_SPECIAL_ITEM_LIFE_TIME = 30;
	/// <summary>
	/// A hole death credits the last hitter only if that hit landed at most this many seconds
	/// earlier.
	/// </summary>
	private const float HOLEDEAD_ASSIST_TIME = 3f;
	/// <summary>
	/// Delay between the local player's death and the result popup in SendResult.
	/// </summary>
	private const float DEAD_TO_RESULT_INTERVAL = 2.5f;

	// ====================================================================
	//	members
	// ====================================================================
	private static int m_DroneSeq;
	/// <summary>
	/// Running counter behind GenID. It is not reset between matches and is only ever read after
	/// masking.
	/// </summary>
	private int m_ActorSeq;
	private float m_StartTime;
	private int m_PlayTime;
	/// <summary>
	/// Spawn protection length read from the table. Dormant bots that are materialised early get
	/// the unexpired part of it as power time.
	/// </summary>
	private float m_PowerCoolTime;
	private int m_ResultPoint;
	/// <summary>
	/// Accumulates frame time so that the bot proximity scan in UpdateSingleBotScopeIn runs about
	/// once per second, not every frame.
	/// </summary>
	private float m_SingleBotTimer;
	private int m_CurGold;
	/// <summary>
	/// Number of dormant bots that EnterRequest queues at the start of each match.
	/// </summary>
	private int m_SingleBotCreateCount = 100;
	/// <summary>
	/// One status per Spawn table row, in table order. A row's list index is the spawnidx handed to
	/// spawned items, and that index is later used to decrement the count.
	/// </summary>
	private List<_SPAWN_STATUS> m_SpawnManager = new List<_SPAWN_STATUS>();
	private List<_SPAWN_GENERATOR_STATUS> m_SpawnGenerator = new List<_SPAWN_GENERATOR_STATUS>();
	private List<_SINGLEBOT> m_SingleBot = new List<_SINGLEBOT>();
	/// <summary>
	/// Grid cell, numbered 1..9, where the player was last seen, as set by UpdateSingleBotScopeIn.
	/// UpdateSpawnZone tops up only the zones whose rangeid matches it.
	/// </summary>
	private int m_ActiveZone = 5;
	public int PlayTime { get { return m_PlayTime; } }
	public int ResultPoint { get { return m_ResultPoint; } }

	/// <summary>
	/// The steps must run in this order. Map size is set before any spawn because GenSpawnPos reads
	/// PlayManager.MapSize, and zone statuses are rebuilt before the player and bots exist.
	/// </summary>
	public void EnterRequest(int botid, string nickname)
	{
        GameManager.Instance.m_GameType = GameType._SINGLE;
        m_StartTime = Time.realtimeSinceStartup;
		// Read once per match and used later by UpdateSingleBotScopeIn.
		m_PowerCoolTime = TableManager.Instance.GetConst("PowerCoolTime").value;
		m_ResultPoint = 0;
		m_DropCoin = 0;
		m_Point = 0;

		// The same value is used for both axes. GenSpawnPos spans -size..+size, so it acts as a
		// half-extent of a square map.
		float maparea = TableManager.Instance.GetConst("mapsize").value;
		PlayManager.Instance.UpdateMapSize(maparea, maparea);
        PlayManager.Instance.m_SurvivalZone.Reset();

		GameManager.Instance.StartSingle();

		// Spawn Zone.
		m_SpawnManager.Clear();
        m_SpawnGenerator.Clear();
		float now = Time.realtimeSinceStartup;
		for(int i = 0;i < TableManager.Instance.m_Spawn.Count;i++) {
			Spawn spawn = TableManager.Instance.m_Spawn[i];
			_SPAWN_STATUS status = new _SPAWN_STATUS();
			status.spawn = spawn;
			// Staggers first refills one second apart per table row: row 0 at now, row 1 at now +
			// 1, and so on.
			status.nexttimer = now + i;
			status.count = 0;
			// Only centre-zone rows are prefilled here, each with startspawnvalue items that are
			// already counted. Other zones start empty and are filled by UpdateSpawnZone when the
			// player enters them.
			if(spawn.rangeid == SURVIVAL_ZONE_RADIUS_MAX_ID) {
				for(int j = 0;j < status.spawn.startspawnvalue;j++) {
					status.count ++;
					Spawn(i, spawn.partsid, spawn.rangeid);
				}
			}
			m_SpawnManager.Add(status);
		}

        // Item Spawn Generator.
        int aa = 0;
        foreach(KeyValuePair<int, ItemSpawnGenerator> kv in TableManager.Instance.m_ItemSpawnGenerator)
        {
            var item = kv.Value;
            var gen_status = new _SPAWN_GENERATOR_STATUS();
            gen_status.spawn = item;
            gen_status.count = 0;
            gen_status.nexttimer = now + aa * ITEM_SPAWN_GEN_SPAWN_INTERVAL;
            m_SpawnGenerator.Add(gen_status);
        }

        // Create Player.
        CreatePlayer(GenID(), botid, GetStartPos(), false, nickname, null, BOT_SURVIVALTIME_MIN, false);

        // Create SingleBot.
        m_SingleBot.Clear();

		for(int i = 0;i < m_SingleBotCreateCount;i++) {
			CreateSingleBot();
		}

		// Shadowblob
		{
            Quality level = GameManager.Instance.m_Quality;
			// The shadow blob is turned on for High and Medium quality and off for any other
			// quality level.
			PlayManager.Instance.SetActiveShadowblob((level == Quality.High || level == Quality.Medium) ? true : false);
		}

        // Display Item spawn effect.
        for(int i = 0; i < m_SpawnGenerator.Count; i++)
        {
            // SPAWN_TYPE_COOLDOWN으로
            PlayManager.Instance.PlaySpawnGenerator(m_SpawnGenerator[i].spawn.id, 2, 0.0f);
        }
    }

    void Update()
    {
        // Does nothing outside single-play, so this component can stay in the scene during other
        // modes.
        if (!GameManager.Instance.IsSingleplay()) return;

        // Spawn Zone
        UpdateSpawnZone();
    }

    /// <summary>
    /// Runs two passes each frame: zone refills for the active cell only, then item generators for
    /// every generator regardless of where the player is.
    /// </summary>
    void UpdateSpawnZone()
    {
        float now = Time.realtimeSinceStartup;

        for (int i = 0; i < m_SpawnManager.Count; i++)
        {
            // Zones outside the player's cell are skipped entirely, and their timers do not
            // advance while skipped.
            if (m_SpawnManager[i].spawn.rangeid != m_ActiveZone) continue;

            Spawn spawn = m_SpawnManager[i].spawn;

            // nexttimer moves forward by one respawntime per firing rather than being reset to
            // now. A zone whose timer fell far behind while inactive therefore fires once per
            // frame until it catches up.
            if (now > m_SpawnManager[i].nexttimer)
            {
                // Refills straight up to startspawnvalue in one go. Example: start 3, max 6, count
                // 0 gives three spawns and count 3.
                while (m_SpawnManager[i].count < spawn.startspawnvalue)
                {
                    m_SpawnManager[i].count++;
                    Spawn(i, spawn.partsid, spawn.rangeid);
                }
                // Then adds one more only while count + 1 stays under the max. With max 6 the
                // counts go 3→4→5, and at 5 the test 6 < 6 fails, so this branch stops at
                // maxspawnvalue - 1.
                if (m_SpawnManager[i].count + 1 < spawn.maxspawnvalue)
                {
                    m_SpawnManager[i].count++;
                    Spawn(i, spawn.partsid, spawn.rangeid);
                }

                m_SpawnManager[i].nexttimer += spawn.respawntime;
            }

            // Checked every frame, not only when the timer fires. Below the minimum it adds at
            // most one item per frame.
            if (m_SpawnManager[i].count < spawn.minspawnvalue)
            {
                m_SpawnManager[i].count++;
                Spawn(i, spawn.partsid, spawn.rangeid);
            }
        }

        for (int i = 0; i < m_SpawnGenerator.Count; ++i)
        {
            var item_spawn = m_SpawnGenerator[i].spawn;
            var spawnidx = item_spawn.id;
            // 시간이 지났으면 
            if (now > m_SpawnGenerator[i].nexttimer)
            {
                // max 아니면 
                if (m_SpawnGenerator[i].count < item_spawn.maxcount)
                {
                    var id = GetItemFromSpawnGenerator(i, 0);
                    // An id of 0 means the weighted pick found nothing. In that case nothing
                    // spawns and count is unchanged.
                    if (id != 0)
                    {
                        // 소환 count 포함호출.
                        Spawn(item_spawn.posx, item_spawn.posy, id, spawnidx);
                        // Items are placed at the generator's fixed position, with the generator
                        // id as spawn index. CreateSpawnItem then plays the generator effect for
                        // it.
                        m_SpawnGenerator[i].count++;

                        // max 로그인 경우 
                        if (m_SpawnGenerator[i].count == item_spawn.maxcount)
                        {
                            // 뽑혀 나가는 이펙트 재생.
                            PlayManager.Instance.PlaySpawnGenerator(item_spawn.id, 1, -1.0f);
                        }
                    }
                }

                // The timer advances by one cooldown whether or not an item was produced.
                m_SpawnGenerator[i].nexttimer += item_spawn.spawncooltime;
            }
        }
    }

    /// <summary>
    /// Weighted random pick over every Parts row, where itemspawnzonecount is both the weight and
    /// the per-generator cap for that part. Example: weights A=2, B=0, C=3 give a total of 5. A
    /// roll of 3 leaves 1 after A, 1 after B and -2 after C, so C wins. If PlayManager says this
    /// generator already holds 3 of C, the pick is retried one level deeper.
    /// </summary>
    int GetItemFromSpawnGenerator(int genidx,int lv)
    {
        if (lv > RECURSIVE_NO_ITEM_COUNT_LIMIT)
            return 0;

        // 소환 물량을 가져온다. 
        int add = 0;
        foreach(KeyValuePair<int,GameData.Parts> kv in TableManager.Instance.m_Parts)
            add += kv.Value.itemspawnzonecount;
        // Integer range with an exclusive top, so the roll lies in 0..add-1.
        int ran = UnityEngine.Random.RandomRange(0,add);

        foreach(KeyValuePair<int, GameData.Parts> kv in TableManager.Instance.m_Parts)
        {
            var item = kv.Value;
            ran -= item.itemspawnzonecount;
            // 이 녀석!
            if (ran < 0 && item.itemspawnzonecount != 0)
            {
                var ret = item.id;
                // 최대 갯수 넘었음?
                if (PlayManager.Instance.SpawnGeneratorItemCount(genidx,ret) + 1 > item.itemspawnzonecount)
                {
                    // 한번더 해서 구해준다.
                    return GetItemFromSpawnGenerator(genidx,lv + 1);
                }

                return ret;
            }
        }

        // Reached only when no row won, and retried the same way as a capped pick.
        return GetItemFromSpawnGenerator(genidx,lv + 1);
    }

	void Spawn(int spawnid, int partsid, int rangeid)
	{
		// Zone ids in the table are 1-based (1..9) while GenSpawnPos takes a 0-based grid cell.
		Vector2 pos = GenSpawnPos(rangeid - 1);
		Spawn(pos[0], pos[1], partsid, spawnid);
	}
	void Spawn(float x, float y, int partsid, int spawnid)
	{
		// Ids below 103 become touchable spawn items, with value 1 for id 102 and 0 for the
		// others. Id 200 is an explosion item and 300 a Jaco; any other id spawns nothing.
		if (partsid < 100 || partsid == 100 || partsid == 101 || partsid == 102) {
			//	SpawnItem( 0 : Parts, 1 : Active )
			CreateSpawnItem(partsid, x, y, spawnid, -1, ((partsid == 102) ? 1 : 0), -1, 0);
		}
		else if (partsid == 200) {
			//	ExplosionItem
			CreateExplosionItem(partsid, x, y, spawnid);
		}
		else if (partsid == 300) {
			//	Jaco
			float maxhp = TableManager.Instance.GetConst("maxhp_jaco").value;
			// Jaco health comes from a table constant rather than from the Spawn row.
			CreateJaco(partsid, x, y, maxhp, spawnid);
		}
	}

	/// <summary>
	/// Picks a random point inside one cell of a 3x3 grid over the map, with column = zoneid % 3
	/// and row = zoneid / 3. Example: half-size 30 gives cells (int)30 * 2 / 3 = 20 wide, and zone
	/// 7 (column 1, row 2) yields x in -10..10 and y in 10..30, in steps of 1/16. Callers use y as
	/// world z.
	/// </summary>
	Vector2 GenSpawnPos(int zoneid)
	{
		Vector2 mapsize = PlayManager.Instance.MapSize;
		Vector2 pos = Vector2.zero;
		int width = (int)mapsize.x * 2 / 3;
		int height = (int)mapsize.y * 2 / 3;

		// Random.Range on ints excludes the top, so width * 16 / 16 never reaches the next cell's
		// edge.
		pos.x = -mapsize.x + width * (zoneid % 3) + UnityEngine.Random.Range(0, width * 16) / 16.0f;
		pos.y = -mapsize.y + height * (zoneid / 3) + UnityEngine.Random.Range(0, height * 16) / 16.0f;
		return pos;
	}

	/// <summary>
	/// Uniform random point on the ground plane within 80% of the half-extent in x and z, with y
	/// left at 0.
	/// </summary>
	public Vector3 GetStartPos()
	{
		Vector2 mapsize = PlayManager.Instance.MapSize;
		Vector3 pos = Vector3.zero;
		// 그렇게 모여야 할 일이 있나?
		float scale = 0.8f;
		pos.x = UnityEngine.Random.Range(-mapsize.x,mapsize.x) * scale;
        pos.z = UnityEngine.Random.Range(-mapsize.y,mapsize.y) * scale;
		return pos;
	}

	// ====================================================================
	//	Generator
	// ====================================================================
	public int GenID()
	{
		int seq = m_ActorSeq++ & ACTOR_SEQ_MAX;
		if (seq == 0) return GenID();
		for (int i = 0; i < m_SingleBot.Count; i++) {
			if ((m_SingleBot[i].id & ACTOR_ID_MAX) == (seq & ACTOR_ID_MAX)) return GenID();
		}
		return seq;
	}
	/// <summary>
	/// Creates a Player through PlayManager from robot table stats and fixed defaults. When
	/// backupplayer is given, such as a bot that went dormant again, its buffs, skin, kill grade
	/// and critical rate are carried over, and unless revive is set its hp and shield are too.
	/// </summary>
	void CreatePlayer(int id, int botid, Vector3 pos,
					bool aibot, string nickname, Player backupplayer, float powertime, bool revive)
	{
        int hp = 200;
        int maxhp = 200;

        float rangeup = 0;
        int speed = 0;
        int attack = 0;
        float critical = 0;
        float shield = 0;
        float maxshield = 0;
        float shieldrecoverytimer = 0;
        float reloadspeed = 0;
        float skilldash = 0;
        float shieldspeedup = 0;
        int skin = 0;
        int rewardgrade = 0;   // 로봇 등급.
		float critical_rate_default = TableManager.Instance.GetConst("critical_rate_default").value;

        Robot robot = TableManager.Instance.GetRobot(botid);
		// Weapon type and move speed always come from the robot row, even when a backup player is
		// supplied.
		WeaponType weapontype = robot._weapon_type;
		float movespeed = robot.speed;

        if (backupplayer != null)
        {
			if( !revive ) {
				hp = backupplayer.Hp;
				maxhp = backupplayer.MaxHp;
				// 죽기전 파워타임이 있었다. 그건 초기화 시켜줘야한다. 
				// 좀 이상해 보일지 모르겠는데, ActorType.Single 의 생성자에서 파워타임으로 무적을 걸어주기 때문에 여기서 무적시간 초기화
				powertime = 0.0f;
				shield = backupplayer.Shield;
				maxshield = backupplayer.MaxShield;
				shieldrecoverytimer = backupplayer.SingleShieldRecoverTimer;
			}

            rangeup = backupplayer.SingleBuffRangeup;
            speed = backupplayer.SingleBuffSpeed;
            reloadspeed = backupplayer.SingleBuffReloadSpeed;
            skilldash = backupplayer.SingleBuffDashUp;
            shieldspeedup = backupplayer.SingleBuffShieldSpeedUp;

            skin = GetSkin(backupplayer.SinglePartsAtk, backupplayer.SinglePartsDef);
            // The medal grade is taken from the kill count of the previous Player object.
            rewardgrade = TableManager.Instance.GetGrade(backupplayer.SingleKill);
			critical_rate_default = backupplayer.SingleCritical;
        }

        // attack and critical are passed as 0 here. The third argument is !aibot, so it is true
        // only for the local player.
        PlayManager.Instance.CreatePlayer(id, botid, (aibot ? false : true), pos, Quaternion.identity, nickname,
                hp, (int)powertime, weapontype, movespeed, maxhp, rangeup, speed, attack, critical, shield,
                maxshield, shieldrecoverytimer, reloadspeed, (int)skilldash, shieldspeedup, skin, rewardgrade);

        // The lookup after creation decides whether the id is wired up as an AI bot or as the
        // local player.
        Player player = PlayManager.Instance.FindPlayer(id);
        if (player != null)
        {
            if (aibot) {
                PlayManager.Instance.SetBotEnable(id, true);
			} else {
                GameManager.Instance.Id = id;
                // Only the local player sets GameManager's own id, ranking entry and critical
                // rate; a bot's carried critical rate is not written back here.
                GameMain.Instance.m_SceneIngame.UpdateRanking(1, id, 0, true, nickname);
				player.SingleCritical = critical_rate_default;
            }
        }
    }


	// ====================================================================
	//	SingleBot
	// ====================================================================
	SinglePlay._SINGLEBOT FindSingleBot(int id)
	{
		for (int i = 0; i < m_SingleBot.Count; i++) {
			if (m_SingleBot[i].id == id) return m_SingleBot[i];
		}
		return null;
	}
	/// <summary>
	/// Called with the local player's position. Each call recomputes the active zone, and about
	/// once a second it turns every dormant bot within 75 units into a live Player. Example:
	/// half-size 30 and position x 0, z 25 give column (int)(3 * 30 / 60) = 1 and row (int)(3 * 55
	/// / 60) = 2, so zone 1 + 1 + 2 * 3 = 8.
	/// </summary>
	public void UpdateSingleBotScopeIn(float dt, Vector3 pos)
	{
		int incount = 75; 

        Vector2 mapsize = PlayManager.Instance.MapSize;
		int width = 3;
		int height = 3;
		m_ActiveZone = 1 + (int)(width * (pos.x + mapsize.x) / (mapsize.x * 2)) + (int)(height * (pos.z + mapsize.y) / (mapsize.y * 2)) * width;

		m_SingleBotTimer += dt;
		// Resets to 0 rather than subtracting 1, so any overshoot past one second is dropped.
		if( m_SingleBotTimer > 1.0f ) {
			m_SingleBotTimer = 0;
			
			// The index advances only when nothing was removed, because RemoveAt shifts the next
			// bot into slot i.
			for(int i = 0;i < m_SingleBot.Count;) {
				float len = PlayManager.Instance.Distance(m_SingleBot[i].pos - pos);
				if( len < incount ) {
					float alivetime = Time.realtimeSinceStartup - m_SingleBot[i].createsec;
					// Remaining spawn protection. Example: PowerCoolTime 5 and a bot created 2 s
					// ago give 3 s. A bot queued by AddSingleBot has createsec 0, so it is treated
					// as long alive and gets 0.
					float powertime = alivetime < m_PowerCoolTime ? (m_PowerCoolTime - alivetime) : 0;
					CreatePlayer(m_SingleBot[i].id, m_SingleBot[i].botid, m_SingleBot[i].pos, true, 
									m_SingleBot[i].nickname, m_SingleBot[i].player, powertime, false);
					m_SingleBot.RemoveAt(i);
					continue;
				}
				i++;
			}

			if( m_SingleBot.Count > 100 ) Debug.Log("singlebot count " + m_SingleBot.Count);
		}
	}
	/// <summary>
	/// Turns a live Player back into a dormant record at its current position. Keeping the Player
	/// as the record's backup lets CreatePlayer restore its hp, shield and buffs when it is
	/// materialised again.
	/// </summary>
	public void AddSingleBot(Player p)
	{
		int id = p.Id;
		string nickname = p.Nickname;
		int maxhp = p.MaxHp;
		int botid = p.CharacterId;
		Vector3 pos = p.transform.position;
		_SINGLEBOT bot = new _SINGLEBOT(id, botid, maxhp, nickname, pos, 0);
		bot.player = p;
		m_SingleBot.Add(bot);
	}
	/// <summary>
	/// Queues one dormant bot with a fresh GenID, a random start point and one of robot ids 10..14.
	/// The exclusive upper bound makes nicknames run from bot1000 to bot8998.
	/// </summary>
	public void CreateSingleBot()
	{
		int id = GenID();
		string nickname = string.Format("bot{0}", UnityEngine.Random.RandomRange(1000, 8999));
		int hp = 200;
		int[] bot_arr = { 10,11,12,13,14 };
		Vector3 pos = GetStartPos();

		int rnd = UnityEngine.Random.RandomRange(0, bot_arr.Length);
		_SINGLEBOT bot = new _SINGLEBOT(id, bot_arr[rnd], hp, nickname, pos, Time.realtimeSinceStartup);
		m_SingleBot.Add(bot);
	}

	// ====================================================================
	//	Item
	// ====================================================================
	void CreateSpawnItem(int partsid, float posx, float posy, int spawnidx, int lifetime, int value, int creator_type, int creator_id)
	{
		int id = PlayManager.Instance.GenSpawnItemID();
		PlayManager.Instance.CreateSpawnItem(
				id, partsid, new Vector3(posx, 0, posy), 
				((spawnidx >= SPAWN_ITEM_GEN_ID_START)? SPAWN_ITEM_GEN_RESPAWN_TIME : ((lifetime > 0)? lifetime : -1)),
				value, ((spawnidx >= SPAWN_ITEM_GEN_ID_START)? spawnidx : 0), spawnidx);
		// Counted here, so coins from zones, generators and death drops all add to the reported
		// dropcoin.
		if( partsid == 102 ) m_DropCoin += 1;
        if (spawnidx >= SPAWN_ITEM_GEN_ID_START) PlayManager.Instance.PlaySpawnGenerator(spawnidx, SPAWN_TYPE_GEN_EFFECT, 0);
	}
	void CreateJaco(int partsid, float posx, float posy, float hp, int spawnidx)
	{
		int id = PlayManager.Instance.GenSpawnItemID();
		// Random Jaco type from 0..99. Every Jaco is given JACO_EXIST_TIME (8 s) and the same
		// start and target position.
		int type = UnityEngine.Random.Range(0, 100);
		Vector3 pos = new Vector3(posx, 0, posy);
		PlayManager.Instance.CreateJaco(id, type, 0, 0.0f, pos, pos, hp, JACO_EXIST_TIME, false, spawnidx);
	}
	void CreateExplosionItem(int partsid, float posx, float posy, int spawnidx)
	{
		int id = PlayManager.Instance.GenExplosionID();
		float hp = TableManager.Instance.GetConst("maxhp_explosion_item").value;
		PlayManager.Instance.CreateExplosionItem(id, 0, new Vector3(posx, 0f, posy), hp, false, spawnidx);
	}


	// ====================================================================
	//	Drone
	// ====================================================================
	void CreateDrone(int owner, int lifetime, int type, int changetime, bool special)
	{
		// Drone ids come from the static counter. The seq argument is the whole seconds since
		// startup, and the PlayManager coroutine runs on this component.
		int id = m_DroneSeq++;
		int track = 1;  // 1 : ForwardCenter
		int seq = (int)Time.realtimeSinceStartup;
		StartCoroutine(PlayManager.Instance.CreateDrone(id, track, seq, owner, lifetime, type, special));
	}


	// ====================================================================
	//	TouchSpawnItem
	// ====================================================================
	public void TouchSpawnItem(int id, int spawnitemid, int spawnidx, int value)
	{
		Player p = PlayManager.Instance.FindPlayer(id);
		// Dead or missing players neither gain the effect nor free the spawner slot.
		if (p == null || p.IsDead()) return;

        if (spawnitemid < 100) DoParts(p, spawnitemid);
        else if (spawnitemid == 100 || spawnitemid == 101) DoItem(p, spawnitemid);
        else if (spawnitemid == 102 || spawnitemid == 103) DoCoin(p, value);
        else if (spawnitemid == 110) DoSpecialItem(p);

		if (spawnidx >= SPAWN_ITEM_GEN_ID_START)
		{
			int idx = spawnidx - SPAWN_ITEM_GEN_ID_START;
            // The full check happens before the decrement. A generator that was full restarts its
            // timer from now, so the next item waits a whole cooldown after the last one is taken.
            if (m_SpawnGenerator[idx].count == m_SpawnGenerator[idx].spawn.maxcount)
            {
				// Generator에서 아이템이 다 나감.
				PlayManager.Instance.PlaySpawnGenerator(m_SpawnGenerator[idx].spawn.id, SPAWN_TYPE_DISAPPEAR, 0);

                float now = Time.realtimeSinceStartup;
                m_SpawnGenerator[idx].nexttimer = now + m_SpawnGenerator[idx].spawn.spawncooltime;
            }
            m_SpawnGenerator[idx].count--;
        }
        else if ( spawnidx >= 0 ) {
			m_SpawnManager[spawnidx].count--;
		}
	}

    void DoItem( Player p, int itemid )
	{
		// Percentage heal bonus. Example: SingleBuffItemHealUp 20 makes 1.2, so item 100 heals
		// (int)(30 * 1.2) = 36 and item 101 heals 120, both capped at MaxHp.
		float skillitempercent = (100 + p.SingleBuffItemHealUp) / 100.0f;
		float percent = (itemid == 100 ? 30 : 100) * skillitempercent;
		int hp = p.Hp + (int)percent;
		if (hp > p.MaxHp) hp = p.MaxHp;
		p.UpdateHpRecovery(hp);
	}

	/// <summary>
	/// Coin value goes to the player's SinglePoint. For the non-puppet player it also goes to
	/// m_Point, and the two totals must match at result time or the point is sent as 0.
	/// </summary>
	void DoCoin(Player p, int value)
	{
		if (IsDead(p.Hp)) return;

		p.SinglePoint += value;
		if (!p.Puppet) {
			m_Point += value;
			PlayManager.Instance.DisplayGold(value);
		}
	}

	/// <summary>
	/// Grants a random special skill weighted by current hp percent, rerolling until it differs
	/// from the one already held. An active drone special is ended before the new skill is applied,
	/// and the player coroutine then runs the item with fixed arguments of 3.
	/// </summary>
	void DoSpecialItem(Player p)
	{
		int skillid = RandomSkill(_PARTTYPE.SPECIAL, p.Hp * 100 / p.MaxHp);
		while (p.SpecialId == skillid) skillid = RandomSkill(_PARTTYPE.SPECIAL, p.Hp * 100 / p.MaxHp);

		Skill skill = TableManager.Instance.GetSkill(skillid);
		if (skill == null) return;

		Skill curskill = TableManager.Instance.GetSkill(p.SpecialId);
		if (curskill != null) {
			if (curskill._skillfunc == _SKILLFUNC.DRONE_TYPE || curskill._skillfunc == _SKILLFUNC.DRONE) {
				PlayManager.Instance.SingleSpecialDroneEnd(p.Id);
			}
		}

		switch (skill._skillfunc)
		{
			case _SKILLFUNC.DRONE:
				CreateDrone(p.Id, skill.lifetime, 10000, 0, true);
				break;
			case _SKILLFUNC.DRONE_TYPE:
				// A player with no drones gets a new one with the skill's type. Otherwise the
				// existing drones switch type and no extra drone is made.
				if (PlayManager.Instance.DroneCount(p.Id) == 0) {
					CreateDrone(p.Id, skill.lifetime, (int)skill.skillvalue, skill.lifetime, true);
				} else {
					PlayManager.Instance.DroneChangeType(p.Id, (int)skill.skillvalue, true);
				}
				break;
			case _SKILLFUNC.BARRIER:
				// A barrier special refills barrier hp to the table maximum, and the hit handlers
				// consume it later.
				p.SingleBarrierHp = TableManager.Instance.GetConst("maxhp_barrier").value;
				break;
		}

		p.StartCoroutine(p.GetSpecialItem(skillid, (int)skill._skillfunc, skill.skillvalue, skill.lifetime, 3, false, 3));
	}

	/// <summary>
	/// Weighted pick among skills of the given part type that have single set. The weight is
	/// probability, plus addprobability when hp percent is at or below belowhp. Example: X (10) and
	/// Y (5, +15 at 30%) at 25% hp give weights 10 and 20, so a roll of 0..29 picks Y for 10..29.
	/// Returns 0 when nothing qualifies.
	/// </summary>
	int RandomSkill(_PARTTYPE type, int hp)
	{
		int all = 0;
		foreach (KeyValuePair<int, Skill> kv in TableManager.Instance.m_Skill) {
			Skill skill = kv.Value;
			if (skill._parttype != type) continue;
			if (skill.single == 0) continue;	//	Multi Mode Only
			all += skill.probability + ((hp <= skill.belowhp) ? skill.addprobability : 0);
		}

		int ran = UnityEngine.Random.RandomRange(0, all);
		foreach (KeyValuePair<int, Skill> kv in TableManager.Instance.m_Skill) {
			Skill skill = kv.Value;
			if (skill._parttype != type) continue;
			if (skill.single == 0) continue;	//	Multi Mode Only
			ran -= skill.probability + ((hp <= skill.belowhp) ? skill.addprobability : 0);
			if (ran < 0) {
				return skill.skillid;
			}
		}
		return 0;
	}

	// ====================================================================
	//	Shoot
	// ====================================================================
	public void Shoot(int id, UnityEngine.Vector3 targetpos, WeaponType weapontype, int[] targetid_arr, _CHARACTERTYPE[] targettype_arr, int[] hitcount, int bulletid, int fall, int targetnum)
	{
		Player player = PlayManager.Instance.FindPlayer(id);
		if (player == null || player.IsDead()) return;

		int[] targetid_array = new int[16];
		int[] targethp_array = new int[16];
		_CHARACTERTYPE[] targettype_array = new _CHARACTERTYPE[16];
		int[] hitpointarray = new int[16];
		int[] sheildarray = new int[16];
		int hitarraylength = 0;

		float aimdelay = 0f;
		bool critical = CriticalRate(player.SingleCritical);
		float critDmg = TableManager.Instance.GetConst("critical_damage").value;

		for (int i = 0; i < targetnum; i++)
		{
			// Hits beyond the 16 fixed slots are dropped, and the remaining reported targets are
			// ignored.
			if (hitarraylength >= targetid_array.Length) break;
			_CHARACTERTYPE targettype = targettype_arr[i];
			int targetid = targetid_arr[i];

			//	Jaco
			if (targettype == _CHARACTERTYPE.Jaco) {
				Jaco target = PlayManager.Instance.FindJaco(targetid);
				if (target != null && !target.IsDead()) {
					// The turret vulcan takes its hit point from robot row 100. Other weapons use
					// the shooter's own value scaled by DamageWeight, which changes it only for
					// cannons.
					float weaponhitpoint = (weapontype == WeaponType.turret_vulcan/*vulcan*/) ? GetStatHitPoint(100) : player.RobotData.weaponhitpoint * DamageWeight(player, target.transform.position);
					float defense = GetStatDefense(300);	//	farm(jaco)
					// Farm damage = hit point × pellet count (shotgun only) × attack / defense of
					// robot row 300. Example: 20 × 1.5 / 2 = 15, and a 50% critical bonus makes
					// 22.5.
					float damage = weaponhitpoint * ((weapontype == WeaponType.shotgun) ? hitcount[i] : 1) * player.GetStatAttack() / defense;
					if (critical) {
						damage *= (100 + critDmg) / 100.0f;
					}
					int hp = target.Hp - (int)damage;

					if( IsDead(hp) ) JacoDead(target);

					targetid_array[hitarraylength] = targetid;
					targettype_array[hitarraylength] = targettype;
					targethp_array[hitarraylength] = hp;
					// Damage is reported in tenths as an int, so 22.5 becomes 225 while hp drops
					// by the truncated 22.
					hitpointarray[hitarraylength] = (int)(damage * 10);
					sheildarray[hitarraylength] = 0;
					hitarraylength++;
				}
			}

			//	ExplosionItem
			if (targettype == _CHARACTERTYPE.ExplosionItem) {
				ExplosionItem target = PlayManager.Instance.FindExplosionItem(targetid);
				if (target != null && !target.IsDead()) {
					float weaponhitpoint = (weapontype == WeaponType.turret_vulcan/*vulcan*/) ? GetStatHitPoint(100) : player.RobotData.weaponhitpoint * DamageWeight(player, target.transform.position);
					float defense = GetStatDefense(200);    //	farm(explosion)
					float damage = weaponhitpoint * ((weapontype == WeaponType.shotgun) ? hitcount[i] : 1) * player.GetStatAttack() / defense;
					if (critical) {
						damage *= (100 + critDmg) / 100.0f;
					}
					int hp = target.Hp - (int)damage;
					// Records the shooter on the barrel so that HitExplosion can credit any kill
					// its blast causes.
					target.SingleAttackerId = id;
					if ( IsDead(hp) && target.IsDead() ) aimdelay = (weapontype == WeaponType.cannon/*cannon*/) ? 1 : 0.1f;
					else if ( !IsDead(hp) && !target.IsExplosion() ) aimdelay = 1.8f;
					aimdelay += 0.2f;	//서버에서 리드타임
					targetid_array[hitarraylength] = targetid;
					targettype_array[hitarraylength] = targettype;
					targethp_array[hitarraylength] = hp;
					hitpointarray[hitarraylength] = (int)(damage * 10);
					sheildarray[hitarraylength] = 0;
					hitarraylength++;
				}
			}

			//	Robot
			if (targettype == _CHARACTERTYPE.Robot) {
				Player target = PlayManager.Instance.FindPlayer(targetid);
				if (target != null && !target.IsDead() && !target.IsDecay()) {
					float shieldhitpoint = 0;
					int hp = target.Hp;
					float shield = target.Shield;
					// Targets in power time take no damage, but they are still listed in the
					// result with their unchanged hp and shield.
					if (target.IsPowerTime()) {
						shieldhitpoint = 0;
					} else
					{
						float weaponhitpoint = (weapontype == WeaponType.turret_vulcan) ? GetStatHitPoint(100) : player.RobotData.weaponhitpoint * DamageWeight(player, target.transform.position);
						// Unlike farm targets, robot damage is not divided by defense yet; the
						// target's own defense is applied after the shield.
						float damage = weaponhitpoint * ((weapontype == WeaponType.shotgun) ? hitcount[i] : 1) * player.GetStatAttack();
						if (critical) {
							damage *= (100 + critDmg) / 100.0f;
						}
						if (target.IsBarrier())
						{
							float attack_direction_x = player.transform.position.x - target.transform.position.x;
							float attack_direction_y = player.transform.position.z - target.transform.position.z;
							// Gets the compass angle from target to attacker and compares it with
							// the target's facing, taken from AttackDirectionX. Only hits within
							// barrier_defense_angle of that facing reach the barrier.
							float attack_dir = 360.0f - Direction2Angle(attack_direction_x, attack_direction_y);
							float angular_difference = DistanceAngle(target.AttackDirectionX, attack_dir);

							if (Mathf.Abs(angular_difference) < TableManager.Instance.GetConst("barrier_defense_angle").value)
							{
								float maxbarrierhp = TableManager.Instance.GetConst("maxhp_barrier").value;
								float barrierdefense = TableManager.Instance.GetConst("barrier_defense").value;
								var oldstate = (target.SingleBarrierHp >= maxbarrierhp * 30f/100  ? 2 : 1);
								// The barrier loses damage / barrier_defense. Example: damage 40
								// with defense 2 costs 20 barrier hp. If only 5 remain, the
								// barrier breaks and damage keeps (1 - 5 / 20) = 75%, which is 30.
								var newdmg = damage / barrierdefense;
								// 오버데미지가 남을 경우 오버 데미지만 데미지로 넣어준다.
								if (target.SingleBarrierHp > newdmg)
								{
									target.SingleBarrierHp -= newdmg;
									damage = 0.0f;
								}
								else if (target.SingleBarrierHp <= newdmg)
								{
									damage *= (1.0f - target.SingleBarrierHp / newdmg);
									target.SingleBarrierHp = 0.0f;
								}
								// State 2 means at least 30% of max barrier hp, 1 means above zero
								// but below that, and 0 means depleted, truncated to an int first.
								// Only a change of state is announced.
								var newstate = (!IsDead((int)target.SingleBarrierHp) ? target.SingleBarrierHp >= maxbarrierhp * 30f/100  ? 2 : 1 : 0);
								if (oldstate != newstate)
								{
									// 배리어 상태 바뀜 알림 (onever - 빨강은 뜨이면 안됨)
									target.UpdateBarrierState(newstate);
									if (newstate == 0)
									{
										// 배리어 없어지면 그냥 해제.
										target.ClearSpecialItem();
									}
								}
							}
						} else if( target.IsSingleStealth() ) {
							// 스텔스가 깨어진다.
							target.ClearSpecialItem();
						}

						// A shooter with reduction active passes it on to a target that lacks it,
						// for ReductionTime seconds.
						if (player.IsReduction() && target.Reduction == false)
						{
							int time = (int)TableManager.Instance.GetConst("ReductionTime").value;
							target.SetReduction(time, true);
						}

						float shielddmg = 0f;
						// ShieldDamage returns the part left over after the shield and reports the
						// shield loss through shielddmg. Only that remainder is divided by the
						// target's defense and taken from hp.
						damage = target.ShieldDamage(damage, ref shielddmg);
						shieldhitpoint = damage / target.GetStatDefense(true);
						hp -= (int)shieldhitpoint;
						shield = target.Shield - shielddmg;
						target.SingleAttackerId = id;
						target.SingleHitTime = Time.realtimeSinceStartup;
						// Death is handled immediately, before the result is sent, so kill credit
						// and drops happen even though the hp in the result is still to be
						// applied.
						if( IsDead(hp) ) RobotDead(target, player, false);
					}
					targetid_array[hitarraylength] = targetid;
					targettype_array[hitarraylength] = targettype;
					targethp_array[hitarraylength] = hp;
					hitpointarray[hitarraylength] = (int)(shieldhitpoint * 10);
					sheildarray[hitarraylength] = (int)shield;
					hitarraylength++;
				}
			}
		}

		// A single hit uses the scalar overload. Several hits are copied into arrays of the exact
		// length, with target types converted to int.
		if (hitarraylength == 1) {
			PlayManager.Instance.ShootTestResult(id, targetpos, targetid_array[0], targethp_array[0], weapontype, hitpointarray[0], targettype_array[0], aimdelay, sheildarray[0], bulletid, critical, fall);
		} else if (hitarraylength > 0) {
			int[] targetids = new int[hitarraylength];
			int[] targethps = new int[hitarraylength];
			int[] targettypes = new int[hitarraylength];
			int[] hitpoints = new int[hitarraylength];
			int[] sheilds = new int[hitarraylength];
			for(int i = 0;i < hitarraylength;i++) {
				targetids[i] = targetid_array[i];
				targethps[i] = targethp_array[i];
				targettypes[i] = (int)targettype_array[i];
				hitpoints[i] = hitpointarray[i];
				sheilds[i] = sheildarray[i];
			}

			PlayManager.Instance.ShootTestResult(id, targetpos, weapontype, critical, targetids, targethps, targettypes, hitpoints, sheilds, bulletid);
		}
	}

	/// <summary>
	/// Compass angle of vector (x, y) measured from +y, in 0..360. Example: (1, 0) gives 90 and
	/// (-1, 0) gives 270. A zero-length vector gives 360 because x is not positive.
	/// </summary>
	static float Direction2Angle(float x, float y) {
		float len = Mathf.Sqrt(x * x + y * y);
		float a = (len < 0.0001f) ? 0.0f : Mathf.Acos(y / len) * 180.0f / Mathf.PI;
		return (x > 0) ? a : 360 - a;
	}

	/// <summary>
	/// Signed difference d1 - d2 wrapped into -180..180. Example: d1 10, d2 350 gives -340, which
	/// becomes 20. d1 350, d2 10 gives 340, which becomes -20.
	/// </summary>
	static float DistanceAngle(float d1, float d2)
	{
		float d = d1 - d2;
		if (d < 0) {
			d = 360 - (-d) % 360;
		} else {
			d %= 360;
		}
		return (d >= 180) ? d - 360 : d;
	}

	/// <summary>
	/// Resolves one drone bullet on a Jaco or a robot, crediting the drone's owner. It needs the
	/// drone and a living owner. Drone hits skip the critical roll, DamageWeight and the barrier.
	/// </summary>
	public void ShootDroneResult(int id, Vector3 targetpos, int targetid, _CHARACTERTYPE targettype, int bulletid )
	{
		Drone drone = PlayManager.Instance.FindDrone(id);
		if (drone == null) return;
		Player p = PlayManager.Instance.FindPlayer(drone.OwnerId);
		if (p == null || p.IsDead()) return;

		// The flag passed on is true when the owner is not a puppet, despite the variable's name.
		bool is_puppet = !p.Puppet;
		string puppetname = p.Nickname;

		int targetarraylength = 0;
		_CHARACTERTYPE target_type = _CHARACTERTYPE.None;
		int TargetId = 0;
		int targetPointsPerSecond = 0;
		int damagePointsPerSecond = 0;
		int Sheild = 0;

		if (targettype == _CHARACTERTYPE.Jaco) {		//Jaco
			Jaco target = PlayManager.Instance.FindJaco(targetid);
			if (target != null && !target.IsDead()) {
				float weaponhitpoint = drone.RobotData.weaponhitpoint;
				float wp = weaponhitpoint * drone.GetDroneStatAttack();
				float defense = GetStatDefense(300);    // Jaco
				// Damage is weapon hit point × drone attack / Jaco defense, taken from robot row
				// 300.
				float damage = wp / defense;
				int hp = target.Hp - (int)damage;
				if( IsDead(hp) ) {
					JacoDead(target);
				}
				targetarraylength++;
				target_type = _CHARACTERTYPE.Jaco;
				TargetId = target.Id;
				targetPointsPerSecond = hp;
				damagePointsPerSecond = (int)(damage * 10);
				Sheild = 0;
			}
		}
		else if (targettype == _CHARACTERTYPE.Robot) {		//Robot
			Player target = PlayManager.Instance.FindPlayer(targetid);
			if (target != null && !target.IsDead() && !target.IsDecay()) {
				float healthDamage = 0f;
				int hp = target.Hp;
				float shield = target.Shield;
				if (target.IsPowerTime()) {
					healthDamage = 0;
				} else {
					float weaponhitpoint = drone.RobotData.weaponhitpoint;
					float wp = weaponhitpoint * drone.GetDroneStatAttack();

					float shielddmg = 0f;
					wp = target.ShieldDamage(wp, ref shielddmg);
					healthDamage = wp / target.GetStatDefense(true);
					hp -= (int)healthDamage;
					shield = target.Shield - shielddmg;
					target.SingleAttackerId = p.Id;
					target.SingleHitTime = Time.realtimeSinceStartup;
					if (IsDead(hp))
					{
						RobotDead(target, p, false);
					}
				}
				targetarraylength++;
				target_type = _CHARACTERTYPE.Robot;
				TargetId = target.Id;
				targetPointsPerSecond = hp;
				damagePointsPerSecond = (int)(healthDamage * 10);
				Sheild = (int)shield;
			}
		}
		// Nothing is sent when the target was missing or already dead.
		if( targetarraylength > 0 ) {
			PlayManager.Instance.ShootDroneResult( id, target_type, TargetId, targetPointsPerSecond, damagePointsPerSecond, is_puppet, puppetname, Sheild );
		}
	}

	// micro봇 돌진
    public void ChargingRobot(int id, float posx, float posz, bool fullcharge, int targetid, bool targetdash, bool targetfullcharge) {
        // Resolves a mutual charge between two robots. The target's charge hits the caller first,
        // halved when the target was not dashing, and then the caller's charge hits the target.
        // Both sides are applied even if the caller dies from the first half.
        Player player = PlayManager.Instance.FindPlayer(id);
        if (player == null || player.IsDead()) return;

        int hp_me = 0;
        float health_me = 0;
        float shield_me = 0;
        int hp = 0;
		float health = 0f;
		float shield = 0f;
		bool wastargetpowertime = false;	//	surplus

        Player target = PlayManager.Instance.FindPlayer(targetid);
        // A missing or dead target leaves every value at 0, and that is what gets reported.
        if (target != null && !target.IsDead())
        {
            float healthDamage = 0f;
			// A target in power time blocks the exchange entirely: both robots keep their hp and
			// shield and the flag is raised.
			if (target.IsPowerTime()) {
				wastargetpowertime = true;
				hp_me = player.Hp;
				shield_me = player.Shield;
                health_me = 0;
                hp = target.Hp;
                shield = target.Shield;
				health = 0f;
			}
            else {
                float targetDamage = 0f;
				float dmg = 0f;
                int hp_me_temp = 0;
				float power = 0f;
				float shield_me_temp = 0f;
				dmg = targetfullcharge ? target.RobotData.fullchargingdamage : target.RobotData.chargingdamage;
                targetDamage = dmg * target.GetStatAttack();
                // Integer-style halving of a non-dashing charge. Example: chargingdamage 40 with
                // attack 1 becomes 20 before the shield.
                if (targetdash == false) targetDamage = targetDamage * 50 / 100;
				targetDamage = player.ShieldDamage(targetDamage, ref shield_me_temp);
                health_me = targetDamage / player.GetStatDefense(true);
                hp_me_temp = player.Hp - (int)health_me;
				shield_me_temp = player.Shield - shield_me_temp;
				player.SingleAttackerId = target.Id;
				player.SingleHitTime = Time.realtimeSinceStartup;
				if (IsDead(hp_me_temp)) {
					RobotDead(player, target, false);
				}
				
                hp_me = hp_me_temp;
				shield_me = shield_me_temp;
				dmg = fullcharge ? player.RobotData.fullchargingdamage : player.RobotData.chargingdamage;
                healthDamage = dmg * player.GetStatAttack();
				healthDamage = target.ShieldDamage(healthDamage, ref power);
				health = healthDamage / target.GetStatDefense(true);
				hp = target.Hp - (int)health;
				shield = target.Shield - power;
                target.SingleAttackerId = player.Id;
				target.SingleHitTime = Time.realtimeSinceStartup;
                if (IsDead(hp)) {
					RobotDead(target, player, false);
				}
            }
        }

        PlayManager.Instance.ChargingRobotResult(id, fullcharge, (int)(health_me * 10), hp_me, (int)shield_me, targetid, targetdash, targetfullcharge, hp, (int)(health * 10), (int)shield, false, wastargetpowertime);
    }

    // micor봇 돌격
    public void ChargingObject(int id, int objectid, float posx, float posz)
	{
        // Charging a living explosion item hands PlayManager a fixed 50% damage fraction instead
        // of computed damage. The charge result is sent even when no item was hit.
        ExplosionItem targeteObject = PlayManager.Instance.FindExplosionItem(objectid);
        if (targeteObject != null && !IsDead(targeteObject.Hp))
        {
            int health_me = 0;
            float damage_percent = 0.50f; //50% damage
			targeteObject.SingleAttackerId = id;
			PlayManager.Instance.UpdateHp(objectid, health_me, id, 0, WeaponType.none, _CHARACTERTYPE.ExplosionItem, damage_percent, 0, false, _CHARACTERTYPE.Robot, false);
        } 

		PlayManager.Instance.ChargingObjectResult(id, posx, posz);
    }

    /// <summary>
    /// Two-way weighted drop: with the table rate as the chance of a special, a rate of 20 gives a
    /// roll of 0..99 where below 80 drops coin 102 and the rest drops special 110. Drops have a 30
    /// s lifetime, no spawner index, creator type 1 and the dead actor's id.
    /// </summary>
    void DropSpecialItem(Vector3 droppos, int id)
    {
		int rate = (int)TableManager.Instance.GetConst("specialitem_drop_probability").value;
        int[] probability = new int[2] { 100 - rate, rate };
        int tot = 0;
        for (int i = 0; i < probability.Length; i++) tot += probability[i];
        int rnd = UnityEngine.Random.RandomRange(0, tot);
        int value = -1;
        for (int i = 0; i < probability.Length; i++)
        {
            rnd -= probability[i];
            if (rnd < 0)
            {
				value = (i == 0 ? 102 : 110);
                break;
            }
        }
        CreateSpawnItem(value, droppos.x, droppos.z, -1, SPAWN_SPECIAL_ITEM_LIFE_TIME, -1, 1, id);
    }

	/// <summary>
	/// Drop size depends on the dead robot's upgrade level, which is the whole atk and def part
	/// counts divided by their per-upgrade sizes. Example: 25 atk and 7 def with sizes of 10 give
	/// level 2. Each dropped part is randomly id 1 or id 11.
	/// </summary>
	void DropParts(Vector3 droppos, int id, int atkcount, int defcount)
	{
		int atk_upgrade_parts_cnt = (int)TableManager.Instance.GetConst("AtkUpgradePartCount").value;
		int def_upgrade_parts_cnt = (int)TableManager.Instance.GetConst("DefUpgradePartCount").value;
		int upgrade = atkcount / atk_upgrade_parts_cnt + defcount / def_upgrade_parts_cnt;
		int partcount = RandomPartsDrop(upgrade, true);
		int coincount = RandomPartsDrop(upgrade, false);
		int lifetime = SPAWN_SPECIAL_ITEM_LIFE_TIME;
		for (int i = 0; i < partcount; i++) {
			int rnd = UnityEngine.Random.RandomRange(0, 2);
			int parts = (rnd == 0) ? 1 : 11;
			CreateSpawnItem(parts, droppos.x, droppos.z, -1, lifetime, 0, 0, id);
		}

		for (int i = 0; i < coincount; i++) {
			CreateSpawnItem(102, droppos.x, droppos.z, -1, lifetime, 1, 0, id);
		}
	}

	/// <summary>
	/// Uses the first PartsDrop row whose upgrade equals the level, and returns 0 when none
	/// matches. Integer Random.Range excludes the maximum unless min equals max.
	/// </summary>
	int RandomPartsDrop(int upgrade, bool parts)
	{
		foreach (KeyValuePair<int, PartsDrop> kv in TableManager.Instance.m_PartsDrop) {
			PartsDrop part = kv.Value;
			if (part.upgrade != upgrade) continue;

			return parts ? UnityEngine.Random.RandomRange(part.partsdropmin, part.partsdropmax) : UnityEngine.Random.RandomRange(part.coindropmin, part.coindropmax);
		}
		return 0;
	}

    /// <summary>
    /// Linear falloff from maxdamage at distance start to mindamage at range, with full damage
    /// inside start. Example: start 2, range 6, max 100, min 20 at r 4 gives 100 - 80 × 2 / 4 = 60.
    /// </summary>
    float SplashDamageCalculation(float r, float start, float maxdamage, float mindamage, float range)
    {
        if (r < start) return maxdamage;
        return maxdamage + (mindamage - maxdamage) * (r - start) / (range - start);
    }

    /// <summary>
    /// Frees one slot of a zone. Negative indices, meaning items not from a zone, are ignored.
    /// </summary>
    public void DecSpawnCount(int spawnidx)
    {
        if (spawnidx >= 0) m_SpawnManager[spawnidx].count--;
    }

    /// <summary>
    /// Applies an exploding barrel's blast to one target, crediting whoever last hit the barrel.
    /// Other barrels take raw splash damage, while robots take splash × 100 through shield and
    /// defense.
    /// </summary>
    public void HitExplosion(int id, Vector3 pos, Target t, float distance, int spawnidx)
    {
        float splash_falloff_start = TableManager.Instance.GetConst("splash_falloff_start").value;
        float splash_falloff_maxdamage = TableManager.Instance.GetConst("splash_falloff_max_damage").value;
        float splash_falloff_mindamage = TableManager.Instance.GetConst("splash_falloff_min_damage").value;
        float splash_range = TableManager.Instance.GetConst("splash_range").value;

        if (t.Type() == _CHARACTERTYPE.ExplosionItem) {
            ExplosionItem target = t.m_ExplosionItem;
			float damage = SplashDamageCalculation(distance, splash_falloff_start, splash_falloff_maxdamage, splash_falloff_mindamage, splash_range);
			int hp = target.Hp - (int)damage;
			PlayManager.Instance.UpdateExplosionItemDamage(id, target.Id, hp, (int)(damage * 10), _CHARACTERTYPE.ExplosionItem, false, pos, -1, false, 0);
        }
        else if (t.Type() == _CHARACTERTYPE.Robot) {
            Player target = t.m_Player;
			ExplosionItem self = PlayManager.Instance.FindExplosionItem(id);
			// A barrel nobody hit leads to a null attacker, and RobotDead then gives no kill
			// credit.
			Player attacker = PlayManager.Instance.FindPlayer(self.SingleAttackerId);
			float health_me = 0f;
            int hp = target.Hp;
			float shield = target.Shield;
            if (target.IsPowerTime()) {
                health_me = 0;
            }
            else {
                float damage = SplashDamageCalculation(distance, splash_falloff_start, splash_falloff_maxdamage, splash_falloff_mindamage, splash_range) * 100;
				float shielddmg = 0f;
				damage = target.ShieldDamage(damage, ref shielddmg);
                health_me = damage / target.GetStatDefense(true);
                hp = target.Hp - (int)health_me;
				shield = target.Shield - shielddmg;
                if (IsDead(hp)) 
				{
					RobotDead(target, attacker, false);
				}
            }
            // The flag is true only when the crediting attacker exists and is not a puppet.
            PlayManager.Instance.UpdateExplosionItemDamage(id, target.Id, hp, (int)(health_me * 10), _CHARACTERTYPE.Robot, false, pos, self.SingleAttackerId, (attacker != null && !attacker.Puppet) ? true : false, (int)shield);
        }
    }

    /// <summary>
    /// Splash from a player's bomb. The critical result is decided by the caller, not rolled here.
    /// Barrels use the same attack / defense formula as shots; robots go through the barrier,
    /// stealth, reduction and shield steps in the same order as Shoot.
    /// </summary>
    public void HitBomb(int id, Vector3 bombpos, int bulletid, Target t, float distance, float range, float falloffstart, float falloffmax, float falloffmin, bool critical)
    {
        Player player = PlayManager.Instance.FindPlayer(id);
        if (player == null || player.IsDead()) return;
		float critDmg = TableManager.Instance.GetConst("critical_damage").value;

        if (t.Type() == _CHARACTERTYPE.ExplosionItem) {
            ExplosionItem target = t.m_ExplosionItem;
            float defense = GetStatDefense(200);    // explosion
            float health = SplashDamageCalculation(distance, falloffstart, falloffmax, falloffmin, range) * player.GetStatAttack() / defense;
			if (critical) {
				health *= (100.0f + critDmg) / 100.0f;
			}
			float aimdelay = 0f;
			int hp = target.Hp - (int)health;
			// A surviving barrel that is not yet exploding gets a 1.5 s delay, slightly shorter
			// than the 1.8 s in Shoot and without the extra 0.2.
			if (IsDead(hp) && target.IsDead()) aimdelay = 0.1f;
			else if (!IsDead(hp) && !target.IsExplosion()) aimdelay = 1.5f;
			PlayManager.Instance.UpdateBombDamage(id, target.Id, hp, (int)(health * 10), WeaponType.cannon, _CHARACTERTYPE.ExplosionItem, aimdelay, bulletid, 0, false);
		}
		else if (t.Type() == _CHARACTERTYPE.Robot) {
		    Player target = t.m_Player;
			float health = 0f;
			int hp = target.Hp;
			float shield = target.Shield;
		    if (target.IsPowerTime()) {
		        health = 0;
		    }
		    else {
                float damage = SplashDamageCalculation(distance, falloffstart, falloffmax, falloffmin, range);
				float dmg = damage * player.GetStatAttack();
				if (critical) {
					dmg *= (100 + critDmg) / 100.0f;
				}
				if (target.IsBarrier())
				{
                    float attack_direction_x = player.transform.position.x - target.transform.position.x;
                    float attack_direction_y = player.transform.position.z - target.transform.position.z;
                    float attack_dir = 360.0f - Direction2Angle(attack_direction_x, attack_direction_y);
                    float angular_difference = DistanceAngle(target.AttackDirectionX, attack_dir);
                    if (Mathf.Abs(angular_difference) < TableManager.Instance.GetConst("barrier_defense_angle").value) {

                        float maxbarrierhp = TableManager.Instance.GetConst("maxhp_barrier").value;
						float barrierdefense = TableManager.Instance.GetConst("barrier_defense").value;
                        var oldstate = (target.SingleBarrierHp >= maxbarrierhp * 30f / 100 ? 2 : 1);
						var newdmg = dmg / barrierdefense;
						// 오버데미지가 남을 경우 오버 데미지만 데미지로 넣어준다.
                        if (target.SingleBarrierHp > newdmg)
                        {
                            target.SingleBarrierHp -= newdmg;
							dmg = 0.0f;
                        }
                        else if (target.SingleBarrierHp <= newdmg)
                        {
                            dmg *= (1.0f - target.SingleBarrierHp / newdmg);
                            target.SingleBarrierHp = 0.0f;
                        }
                        var newstate = (!IsDead((int)target.SingleBarrierHp) ? target.SingleBarrierHp >= maxbarrierhp * 30f/100 ? 2 : 1 : 0);
                        if (oldstate != newstate)
                        {
                            // 배리어 상태 바뀜 알림 (onever - 빨강은 뜨이면 안됨)
                            target.UpdateBarrierState(newstate);
                            if (newstate == 0)
                            {
                                // 배리어 없어지면 그냥 해제.
                                target.ClearSpecialItem();
                            }
                        }
                    }
                } else if( target.IsSingleStealth() ) {
                    // 스텔스가 깨어진다.
                    target.ClearSpecialItem();
                }

				if (player.IsReduction() && target.Reduction == false)
				{
					int time = (int)TableManager.Instance.GetConst("ReductionTime").value;
					target.SetReduction(time, true);
				}
				
				float shielddmg = 0f;
				dmg = target.ShieldDamage(dmg, ref shielddmg);
		        health = dmg / target.GetStatDefense(true);
		        hp = target.Hp - (int)health;
				shield = target.Shield - shielddmg;
				target.SingleAttackerId = id;
				target.SingleHitTime = Time.realtimeSinceStartup;
		        if (IsDead(hp)) {
					RobotDead(target, player, false);
				}
		    }
			// Robot results are always reported as cannon hits with no aim delay.
			PlayManager.Instance.UpdateBombDamage(id, target.Id, hp, (int)(health * 10), WeaponType.cannon, _CHARACTERTYPE.Robot, 0, bulletid, (int)shield, false);
		}
	}

	/// <summary>
	/// Splash from a drone's bomb, credited to the drone's owner. Only robots and Jacos are
	/// handled, with no critical and no barrier step.
	/// </summary>
	public void HitDroneBomb(int id, Vector3 bombpos, int bulletid, Target t, float distance, float range, float falloffstart, float falloffmax, float falloffmin)
	{
		Drone drone = PlayManager.Instance.FindDrone(id);
		if (drone == null) return;
	    Player attacker = PlayManager.Instance.FindPlayer(drone.OwnerId);
	    if (attacker == null || attacker.IsDead()) return;
		
	    if (t.Type() == _CHARACTERTYPE.Robot) {
	        Player target = t.m_Player;
			float health = 0f;
			int hp = target.Hp;
			float shield = target.Shield;
	        if (target.IsPowerTime()) {
	            health = 0;
	        }
	        else {
	            float damage = SplashDamageCalculation(distance, falloffstart, falloffmax, falloffmin, range) * drone.GetDroneStatAttack();
				float shielddmg = 0f;
				damage = target.ShieldDamage(damage, ref shielddmg);
		        health = damage / target.GetStatDefense(true);
		        hp = target.Hp - (int)health;
				shield = target.Shield - shielddmg;
				target.SingleAttackerId = attacker.Id;
				target.SingleHitTime = Time.realtimeSinceStartup;
				if( IsDead(hp) ) {
					RobotDead(target, attacker, false);
				}
	        }
			PlayManager.Instance.UpdateDroneBombDamage(id, attacker.Id, _CHARACTERTYPE.Robot, target.Id, hp, (int)(health * 10), bulletid, (int)shield);
	    } else if (t.Type() == _CHARACTERTYPE.Jaco) {
			Jaco target = t.m_Jaco;
            int hp = target.Hp;
            float defense = GetStatDefense(300);    // farm
			float health = SplashDamageCalculation(distance, falloffstart, falloffmax, falloffmin, range) * drone.GetDroneStatAttack() / defense;
			hp = target.Hp - (int)health;
			if( IsDead(hp) ) {
				JacoDead(target);
			}
			PlayManager.Instance.UpdateDroneBombDamage(id, attacker.Id, _CHARACTERTYPE.Jaco, target.Id, hp, (int)(health * 10), bulletid, 0);
		}
	}

	/// <summary>
	/// Direct cannon-shell impact on a robot. Any other target type, or a dead or missing robot,
	/// reports zero hp, hit and shield with critical false.
	/// </summary>
	public void CannonCrash(int attackerid, int targetid, int bulletid, int weapontype, int targettype)
	{
		Player attacker = PlayManager.Instance.FindPlayer(attackerid);
		if (attacker == null || attacker.IsDead()) return;

		bool critical = CriticalRate(attacker.SingleCritical);
		float critDmg = TableManager.Instance.GetConst("critical_damage").value;
		int hp = 0;
		int hit_point = 0;
		int shield = 0;
		bool iscritical = false;
		if (targettype == (int)_CHARACTERTYPE.Robot) {
			Player target = PlayManager.Instance.FindPlayer(targetid);
			if (target != null && !target.IsDead()) {
				float health = 0f;
				hp = target.Hp;
				float targetshield = target.Shield;
				if (target.IsPowerTime()) {
					health = 0;
				} else {
					// DamageWeight applies here because the cannon is the weapon it scales.
					float weaponhitpoint = attacker.RobotData.weaponhitpoint * DamageWeight(attacker, target.transform.position);
					float damage = weaponhitpoint * attacker.GetStatAttack();
					if (critical) {
						damage *= (100 + critDmg) / 100.0f;
					}
					if (target.IsBarrier())
					{
						float attack_direction_x = attacker.transform.position.x - target.transform.position.x;
						float attack_direction_y = attacker.transform.position.z - target.transform.position.z;
						float attack_dir = 360.0f - Direction2Angle(attack_direction_x, attack_direction_y);
						float angular_difference = DistanceAngle(target.AttackDirectionX, attack_dir);
						
						if (Mathf.Abs(angular_difference) < TableManager.Instance.GetConst("barrier_defense_angle").value) {
							float maxbarrierhp = TableManager.Instance.GetConst("maxhp_barrier").value;
							float barrierdefense = TableManager.Instance.GetConst("barrier_defense").value;
							int oldstate = (target.SingleBarrierHp >= maxbarrierhp * 30f / 100 ? 2 : 1);
							float newdmg = damage / barrierdefense;
							// 오버데미지가 남을 경우 오버 데미지만 데미지로 넣어준다.
							if (target.SingleBarrierHp > newdmg)
							{
								target.SingleBarrierHp -= newdmg;
								damage = 0.0f;
							} else {
								damage *= (1.0f - target.SingleBarrierHp / newdmg);
								target.SingleBarrierHp = 0.0f;
							}
							int newstate = (!IsDead((int)target.SingleBarrierHp) ? target.SingleBarrierHp >= maxbarrierhp * 30f/100 ? 2 : 1 : 0);
							if (oldstate != newstate)
							{
								// 배리어 상태 바뀜 알림 (onever - 빨강은 뜨이면 안됨)
								target.UpdateBarrierState(newstate);
								if (newstate == 0)
								{
									// 배리어 없어지면 그냥 해제.
									target.ClearSpecialItem();
								}
							}
						}
					} else if( target.IsSingleStealth() ) {
						// 스텔스가 깨어진다.
						target.ClearSpecialItem();
					}

					if (attacker.IsReduction() && target.Reduction == false)
					{
						int time = (int)TableManager.Instance.GetConst("ReductionTime").value;
						target.SetReduction(time, true);
					}


					float shielddmg = 0f;
					damage = target.ShieldDamage(damage, ref shielddmg);
					health = damage / target.GetStatDefense(true);
					hp -= (int)health;
					targetshield = target.Shield - shielddmg;
					if (IsDead(hp)) {
						RobotDead(target, attacker, false);
					}
				}
				hit_point = (int)(health * 10);
				shield = (int)targetshield;
				iscritical = critical;
			}
		}
		PlayManager.Instance.CannonCrashResult(attackerid, targetid, hp, hit_point, shield, bulletid, iscritical, weapontype, targettype);
	}

	/// <summary>
	/// Handles any robot's death: kill credit, a possible hole assist, a parts drop at the death
	/// spot, and for the non-puppet player the final play time, point and result upload. Example:
	/// last hit at 10 s and a fall at 12.5 s is within 3 s, so the last hitter also gets a shown
	/// kill.
	/// </summary>
	public void RobotDead(Player p, Player attacker, bool holedead = false)
	{
		if (attacker != null) UpdateKill(attacker);
		if( holedead ) {
			Player holeattacker = PlayManager.Instance.FindPlayer(p.SingleAttackerId);
			if( holeattacker != null ) {
				if( Time.realtimeSinceStartup - p.SingleHitTime <= HOLEDEAD_ASSIST_TIME ) {
					UpdateKill(holeattacker, true);
				}
			}
		}

		// The point is sent only if the match-wide coin total agrees with the player's own count;
		// otherwise 0 is sent.
		int point = (((int)m_Point != p.SinglePoint) ? 0 : (int)m_Point);
		if( !p.Puppet ) {
			m_PlayTime = (int)(Time.realtimeSinceStartup - m_StartTime);
			m_ResultPoint = point;
		}
		Vector3 pos = new Vector3(p.transform.position.x, 0.0f, p.transform.position.z);
		// Drops happen for bots and for the local player alike, based on the dead robot's part
		// counts.
		DropParts(pos, p.Id, p.SinglePartsAtk, p.SinglePartsDef);
		if( !p.Puppet ) {
			// Gold is sampled before SendResult runs, presumably so CurGold holds the pre-upload
			// value, and is exposed through CurGold.
			m_CurGold = GameManager.Instance.m_MyAssetData.GetInt(AssetType.point);
			StartCoroutine(SendResult(p.SingleKill, m_PlayTime, point, p.SinglePartsAtk, p.SinglePartsDef, 1, m_DropCoin, true));
		}
	}

	public int CurGold { get { return m_CurGold; } }

	/// <summary>
	/// Reports the match without showing the result popup, using the same point check as RobotDead
	/// and elapsed time since EnterRequest.
	/// </summary>
	public void Leave()
	{
		Player p = PlayManager.Instance.FindPlayer();
		if (p == null) return;

		int point = (((int)m_Point != p.SinglePoint) ? 0 : (int)m_Point);
		StartCoroutine(SendResult(p.SingleKill, (int)(Time.realtimeSinceStartup - m_StartTime), point, p.SinglePartsAtk, p.SinglePartsDef, 1, m_DropCoin, false));
	}

	/// <summary>
	/// Uploads the result when the network side is launched, logging in first if offline. Without a
	/// network connection m_ResultPoint is cleared instead. showresult then waits
	/// DEAD_TO_RESULT_INTERVAL before swapping the in-game scene for the result popup.
	/// </summary>
	public IEnumerator SendResult(int kill, int playtime, int point, int atk_parts, int def_parts, int ranking, int dropcoin, bool showresult)
	{
		if (GameMain.Instance.Launch)
		{
			NetworkWait.Open(true, true);
			if (!GameManager.Instance.IsOnline()) {
				yield return StartCoroutine(GameManager.Instance.LoginServer());
			}
			NetworkWait.Close();

			if (GameManager.Instance.IsOnline())
			{
				// Random value in 1..5, since the integer upper bound is exclusive, mixed into the
				// hash field below.
				int aa = UnityEngine.Random.Range(1,6);
				Protocol.WriteStream stream = GameManager.Instance.CreateStream("update_singleplay_result");
				stream.Write("kill", kill);
				stream.Write("playtime", playtime);
				stream.Write("point", point);
				stream.Write("robot_id", 10);
				stream.Write("atk_parts", atk_parts);
				stream.Write("def_parts", def_parts);
				stream.Write("ranking", ranking);
				stream.Write("dropcoin", dropcoin);
				// Example: playtime 100, point 50, kill 2 and aa 1 give 374 % 31 = 2, plus 32, so
				// 34. The remainder stays in 0..30, so aa is recoverable as hash / 32.
				stream.Write("hash", (playtime * 3 + point + kill * 7 + 9 + aa) % 31 + aa * 32);
				GameManager.Instance.Send(stream);
			} else {
				// 필요에 의해 (네트워크가 끊겨 있는 상태에서 리타이어라던가)
				// 여기서 m_ResultPoint를 초기화하는 필요성이 생김. 
				m_ResultPoint = 0;
            }
		} else {
			// 네트워크 프로세서가 실행 하지 안음 (에디터)
			m_ResultPoint = 0;
        }

		if (showresult) {
			yield return new WaitForSeconds(DEAD_TO_RESULT_INTERVAL);
			SPManager.Instance.Close("SceneIngame", string.Empty);

            string text = GameManager.Instance.m_KillerText;
            SPManager.Instance.Open("PopupResult", new PopupResultData(text, 0), "fadein");
		}
	}

	/// <summary>
	/// The local player's kill count is stored into the asset data and optionally shown. For a
	/// puppet, the grade for one more kill is compared with the current grade, and a medal update
	/// is sent only when it changes.
	/// </summary>
	void UpdateKill(Player p, bool show = false)
	{
		if( !p.Puppet ) {
            p.SingleKill++;
			GameManager.Instance.m_MyAssetData.SetInt(AssetType.server_killcount, p.SingleKill);
			if(show) {
				PlayManager.Instance.UpdateKill(p.SingleKill);
			}
        } else {
            int prevgrade = TableManager.Instance.GetGrade(p.SingleKill + 1);
            if(TableManager.Instance.GetGrade(p.SingleKill) != prevgrade) {
                PlayManager.Instance.SetMedal(p.Id, prevgrade);
            }
            p.SingleKill++;
        }
	}

	/// <summary>
	/// A dead Jaco drops a coin or special at its ground position and frees its slot in the zone
	/// that spawned it.
	/// </summary>
	void JacoDead(Jaco jaco)
	{
		Vector3 pos = new Vector3(jaco.transform.position.x, 0.0f, jaco.transform.position.z);
        DropSpecialItem(pos, jaco.Id);
        if( jaco.SpawnIdx >= 0 ) {
			m_SpawnManager[jaco.SpawnIdx].count--;
		}
	}

	/// <summary>
	/// Leaving the zone sends state 0 with hp 0, and being inside sends state 1 with current hp.
	/// Zone damage is a fixed 45 either way.
	/// </summary>
	public void ZoneState(int id, bool inzone)
	{
		Player p = PlayManager.Instance.FindPlayer(id);
		if (p == null || p.IsDead()) return;

		int state = (inzone == false) ? 0 : 1;
		int hp = (inzone == false) ? 0 : p.Hp;
		int zonedmg = 45;

        PlayManager.Instance.DurationDamage(id, state, hp, zonedmg);
	}

	public bool CriticalRate(float critical)
	{
		// Compares an integer roll of 0..99 with the rate, so 25 gives a 25% chance, 100 or more
		// always crits, and 0 or less never does.
		return (UnityEngine.Random.RandomRange(0, 100) < critical) ? true : false;
	}

	/// <summary>
	/// Reads a robot table row, returning 0 when the id is absent. Rows 100, 200 and 300 are used
	/// as stat sources for the vulcan turret, barrels and Jacos.
	/// </summary>
	float GetStatHitPoint(int id)
	{
		Robot b = TableManager.Instance.GetRobot(id);
		return (b != null) ? b.weaponhitpoint : 0;
	}

	float GetStatDefense(int id)
	{
		Robot b = TableManager.Instance.GetRobot(id);
		return (b != null) ? b.weapondefense : 0;
	}

	//	거리에 따른 추가 데미지
	float DamageWeight(Player attacker, Vector3 pos)
	{
		// Only cannons are scaled: within the first fall distance they use factor 01, within the
		// second factor 02, and beyond both the factor is 1. Distance ignores height.
		if (attacker.GetWeaponType() == WeaponType.cannon) {
			Vector3 me = attacker.transform.position;
			me.y = 0;
			Vector3 target = pos;
			target.y = 0;
			float dist = (target - me).magnitude;
			if (dist < attacker.RobotData.bulletfalldistance01) {
				return attacker.RobotData.decreasedamage01;
			} else if (dist < attacker.RobotData.bulletfalldistance02) {
				return attacker.RobotData.decreasedamage02;
			}
		}
		return 1.0f;
	}

	bool IsDead(int hp) { return (hp <= 0) ? true : false; }

	/// <summary>
	/// Draws a random skill of the type, rerolling while the player already holds it limitcount
	/// times. Depth 0..10 allows eleven draws, after which it returns 0 and no skill is granted.
	/// </summary>
	public int UpgradePartsReward(_PARTTYPE type, Player p, int depth = 0)
	{
		//	10번 먹이면 나가
		if( depth > 10 ) return 0;
		
		// Passes hp as a whole percentage, so the low-hp weight bonus in RandomSkill applies.
		int skillid = RandomSkill(type, p.Hp * 100 / p.MaxHp);
		int skillcount = 0;
		for( int i = 0; i < p.SingleSkill.Count; i++ ) {
			if( p.SingleSkill[i] == skillid ) skillcount += 1;
		}
		foreach(KeyValuePair<int, Skill> kv in TableManager.Instance.m_Skill) {
			Skill skill = kv.Value;
			if(skill._parttype != type) continue;
			if(skill.skillid != skillid) continue;
			if(skillcount >= skill.limitcount) return UpgradePartsReward(type, p, depth+1);
		}

		return skillid;
	}

	/// <summary>
	/// Applies one skill's effect to the player or its drones and always reports it through
	/// GetSkillResult. A DRONE skill makes a drone with lifetime -1, taking its type from a held
	/// DRONE_TYPE special when there is one.
	/// </summary>
	public void DoSkill(Player p, int skillid)
	{
		Skill skill = TableManager.Instance.GetSkill(skillid);
		switch (skill._skillfunc) {
			case _SKILLFUNC.DRONE:
				{
					int type = 10000;
					bool special = false;
					Skill curskill = TableManager.Instance.GetSkill(p.SpecialId);
					if (curskill != null && curskill._skillfunc == _SKILLFUNC.DRONE_TYPE) {
						type = (int)curskill.skillvalue;
						special = true;
					}
					CreateDrone(p.Id, -1, type, 0, special);
				}
				break;
			case _SKILLFUNC.RANGE:
				p.SingleBuffRangeup += skill.skillvalue;
				break;
			case _SKILLFUNC.CRITICAL_UP:
				p.SingleCritical += skill.skillvalue;
				break;
			case _SKILLFUNC.RELOADTIMESPEEDUP:
				p.SingleBuffReloadSpeed += skill.skillvalue;
				break;
			case _SKILLFUNC.ATTACKUP:
				p.SingleBuffAttackUp += (int)skill.skillvalue;
				break;
			case _SKILLFUNC.ARMOR:
				p.SingleBuffArmor += (int)skill.skillvalue;
				break;
			case _SKILLFUNC.DRONEATTACK:
				Drone[] drones = PlayManager.Instance.FindDroneList(p.Id);
				for (int i = 0; i < drones.Length; i++) {
					drones[i].SingleBuffAttack += skill.skillvalue;
				}
				break;
			case _SKILLFUNC.DASH_UP:
				p.SingleBuffDashUp += skill.skillvalue;
				break;
			case _SKILLFUNC.SHIELD_SPEEDUP:
				p.SingleBuffShieldSpeedUp += skill.skillvalue;
				break;
			case _SKILLFUNC.ITEM_HEALUP:
				p.SingleBuffItemHealUp += skill.skillvalue;
				break;
		}
		PlayManager.Instance.GetSkillResult(p.Id, skillid, (int)skill._skillfunc, skill.skillvalue);
	}

    /// <summary>
    /// Skin tier from the total upgrade level: 0 below 10, 1 for 10..29 and 2 from 30. Example: 50
    /// atk and 60 def with sizes of 10 give 11, so tier 1.
    /// </summary>
    public int GetSkin(int parts_atk_count, int parts_def_count)
    {
        int atk_upgrade_parts_cnt = (int)TableManager.Instance.GetConst("AtkUpgradePartCount").value;
        int def_upgrade_parts_cnt = (int)TableManager.Instance.GetConst("DefUpgradePartCount").value;
        int upgrade = (parts_atk_count / atk_upgrade_parts_cnt) + (parts_def_count / def_upgrade_parts_cnt);
        int skin = 0;
        int redskin = 10; //skin2
        int darkskin = 30;//skin3
        if (upgrade >= redskin && upgrade < darkskin) skin = 1;
        if (upgrade >= darkskin) skin = 2;
        return skin;
    }

	/// <summary>
	/// Hole deaths have no direct attacker; credit can only come from the assist window in
	/// RobotDead.
	/// </summary>
	public void HoleDead(int id)
	{
		Player p = PlayManager.Instance.FindPlayer(id);
		if (p == null || p.IsDead()) return;
		RobotDead(p, null, true);
	}

	public void Revive()
	{
	}

    /// <summary>
    /// Adds a picked-up part's count to the matching attack or defense total, clamped to the table
    /// maximum, and grants one skill for every upgrade threshold crossed. It then refreshes the
    /// skin and, for the local player, the notices, asset data and gauge.
    /// </summary>
    public void DoParts(Player p, int spawnitemid)
    {

		GameData.Parts parts = TableManager.Instance.GetParts(spawnitemid);
		int updown = 0;
		int coll_count = parts.collectioncount;	// 실제로 스킬에 반영되는 갯수
		int att_mycount = 0;
		int def_mycount = 0;

		int atk_upgrade_parts_cnt = (int)TableManager.Instance.GetConst("AtkUpgradePartCount").value;
		int def_upgrade_parts_cnt = (int)TableManager.Instance.GetConst("DefUpgradePartCount").value;

        if (parts._ability_type == _ABILITYTYPE.ATK) {
			// 공격 업그레이드.
			int max_atk_count = (int)TableManager.Instance.GetConst("AtkMaxPartCount").value;
			// Clamps the gain. Example: max 100 with 98 held and a part worth 5 counts only 2.
			// When already at max, coll_count is 0 or less and no upgrade follows.
			if (p.SinglePartsAtk + parts.collectioncount > max_atk_count) {
				coll_count = max_atk_count - p.SinglePartsAtk;
			}
			
			if (coll_count > 0) {
				// Counts the thresholds crossed. Example: size 10, 18 held and 5 gained give 23 /
				// 10 - 18 / 10 = 1.
				updown = (p.SinglePartsAtk + coll_count) / atk_upgrade_parts_cnt - p.SinglePartsAtk / atk_upgrade_parts_cnt;
				att_mycount = p.SinglePartsAtk + coll_count;
			} else {
				att_mycount = max_atk_count;	//	over data
			}
        } else if (parts._ability_type == _ABILITYTYPE.DEF) {
			// 방어 업그레이드.
			int max_def_count = (int)TableManager.Instance.GetConst("DefMaxPartCount").value;
			if (p.SinglePartsDef + parts.collectioncount > max_def_count) {
				coll_count = max_def_count - p.SinglePartsDef;
			}
			
			if (coll_count > 0) {
				updown = (p.SinglePartsDef + coll_count) / def_upgrade_parts_cnt - p.SinglePartsDef / def_upgrade_parts_cnt;
				def_mycount = p.SinglePartsDef + coll_count;
			} else {
				def_mycount = max_def_count;	//	over data
			}
        }

        for (int i = 0; i < updown; i++)
        {
            PlayManager.Instance.UpgradeParts(p.Id, (parts._ability_type == _ABILITYTYPE.ATK) ? 0 : 1);

			// upgrade skill
			int skillid = 0;

			// The check uses the final total, not each step. The first upgrade level, 10..19 parts
			// with size 10, grants fixed skill 7 (attack) or 12 (defense); later levels draw a
			// random reward.
			if (parts._ability_type == _ABILITYTYPE.ATK && att_mycount / atk_upgrade_parts_cnt == 1) {
				skillid = 7;
			} else if (parts._ability_type == _ABILITYTYPE.DEF && def_mycount / def_upgrade_parts_cnt == 1) {
				skillid = 12;
			} else {
				skillid = UpgradePartsReward((parts._ability_type == _ABILITYTYPE.ATK) ? _PARTTYPE.ATK : _PARTTYPE.DEF, p);    //	파츠에 관계없이 업그레이드에 1회에 1개 보상
			}
			
            if (skillid != 0) DoSkill(p, skillid);
        }

        // 스킨정책.
        int skin = Instance.GetSkin(p.SinglePartsAtk, p.SinglePartsDef);
        if (skin != 0 && p.SingleSkin != skin)
        {
            p.SingleSkin = skin;
            PlayManager.Instance.UpgradeSkin(p.Id, skin);
        }

        if (parts._ability_type == _ABILITYTYPE.ATK) // ATK
        {
            if (!p.Puppet) {	//	내 게이지
                // 파츠 획득수 서버에서 증가.
                int atkmax = (int)TableManager.Instance.GetConst("AtkMaxPartCount").value;
				float partsmaxlevel = TableManager.Instance.GetConst("max_parts_attack").value;
				int oldatkcount = p.SinglePartsAtk;
				float perLevelAmount = TableManager.Instance.GetConst("AtkPartsAbility").value;
				// Levels are capped at the table maximum. Example: 0.5 per part with a cap of 10,
				// going from 18 to 23 parts, is 9 to 10. The notice then shows (int)((10 - 9) × 10
				// + 0.5) × 0.1 = 1.0.
				float oldlevel = Mathf.Min(partsmaxlevel, oldatkcount * perLevelAmount);
				float newlevel = Mathf.Min(partsmaxlevel, att_mycount * perLevelAmount);
				if (oldlevel < newlevel) {
					int diff = (int)((newlevel - oldlevel) * 10 + 0.5f);
                    GameMain.Instance.OpenNotice( StringUtil.ToStringValueIngameText("string_getparts_atk", diff * 0.1f));
				}
				if (oldlevel < newlevel && newlevel >= partsmaxlevel) {
                    GameMain.Instance.OpenNotice(StringUtil.GetIngameText("text_parts_maxlevel"));
				}
				int atkcount = (att_mycount > atkmax) ? atkmax : att_mycount;
				p.SinglePartsAtk = atkcount;
                if (!p.Puppet)
                {
                    // 클라 보드 숫자.
                    GameManager.Instance.m_MyAssetData.SetInt(AssetType.parts_atk_count, atkcount);   //서버
                }
                // Restarts the gauge animation, first stopping any that is still running so two
                // coroutines never drive it together. A count of 0 also triggers it.
                if (oldatkcount < atkcount || atkcount == 0) {
					if (GameManager.Instance.m_AtkRoutineHandle != null) StopCoroutine(GameManager.Instance.m_AtkRoutineHandle);
					GameManager.Instance.m_AtkRoutineHandle = StartCoroutine(GameMain.Instance.m_SceneIngame.UpdatePartsGauge(oldatkcount, atkcount, 0));
				}
			} else {
				// Puppets just store the new total, with no clamp, notices or gauge.
				p.SinglePartsAtk = att_mycount;
			}
        }
        else if (parts._ability_type == _ABILITYTYPE.DEF) // DEF
        {
            if (!p.Puppet) {	//	내 게이지
                int defmax = (int)TableManager.Instance.GetConst("DefMaxPartCount").value;
				float partsmaxlevel = TableManager.Instance.GetConst("max_parts_defense").value;
				int olddefcount = p.SinglePartsDef;
				float perLevelAmount = TableManager.Instance.GetConst("DefPartsAbility").value;
				float oldlevel = Mathf.Min(partsmaxlevel, olddefcount * perLevelAmount);
				float newlevel = Mathf.Min(partsmaxlevel, def_mycount * perLevelAmount);
				if (oldlevel < newlevel) {
					int diff = (int)((newlevel - oldlevel) * 10 + 0.5f);
                    GameMain.Instance.OpenNotice(StringUtil.ToStringValueIngameText("string_getparts_def", diff * 0.1f));
				}
				if (oldlevel < newlevel && newlevel >= partsmaxlevel) {
					GameMain.Instance.OpenNotice(StringUtil.GetIngameText("text_parts_maxlevel"));
				}
				int defcount = (def_mycount > defmax) ? defmax : def_mycount;
				p.SinglePartsDef = defcount;
                if (!p.Puppet)
                {
                    // 클라 보드 숫자.
                    GameManager.Instance.m_MyAssetData.SetInt(AssetType.parts_def_count, defcount);           //서버
                }
                if (olddefcount < defcount || defcount == 0) {
					if (GameManager.Instance.m_DefRoutineHandle != null) StopCoroutine(GameManager.Instance.m_DefRoutineHandle);
					GameManager.Instance.m_DefRoutineHandle = StartCoroutine(GameMain.Instance.m_SceneIngame.UpdatePartsGauge(olddefcount, defcount, 1));
				}
			} else {
				p.SinglePartsDef = def_mycount;
			}
        }
    }

	// ====================================================================
	//	Status
	// ====================================================================
	private class _SPAWN_STATUS {
		/// <summary>
		/// One Spawn table row. count is the number of its items alive, raised when they spawn and
		/// lowered when they are touched or killed, and nexttimer is the realtime of its next
		/// scheduled refill.
		/// </summary>
		public Spawn spawn;
		public int count;
		public float nexttimer;
		public _SPAWN_STATUS() {
			spawn = null;
			count = 0;
			nexttimer = 0f;
		}
	}

	private class _SPAWN_GENERATOR_STATUS {
		/// <summary>
		/// Same bookkeeping for an item generator. UpdateSpawnZone keeps count at or below
		/// maxcount.
		/// </summary>
		public ItemSpawnGenerator spawn;
		public int count;
		public float nexttimer;
		public _SPAWN_GENERATOR_STATUS() {
			spawn = null;
			count = 0;
			nexttimer = 0f;
		}
	}

	private class _SINGLEBOT {
		public int id;
		public int botid;
		public int maxhp;
		public string nickname;
		public Vector3 pos;
		/// <summary>
		/// Set only by AddSingleBot, and used by CreatePlayer to restore the robot's earlier state.
		/// It is null for freshly queued bots.
		/// </summary>
		public Player player;
		/// <summary>
		/// Realtime when the record was created, used to work out remaining spawn protection.
		/// AddSingleBot passes 0, which makes that protection 0.
		/// </summary>
		public float createsec;
		public _SINGLEBOT(int _id, int _botid, int _maxhp, string _nickname, Vector3 _pos, float _createsec) {
			id = _id;
			botid = _botid;
			maxhp = _maxhp;
			nickname = _nickname;
			pos = _pos;
			player = null;
			createsec = _createsec;
		}
	}
}
