/*
 * Stores a player's data in memory: integer and string values selected by the numeric value of
 * AssetType, robot unlock states, upgrade counts, per-mode kill and death records, and lobby
 * ranking lists with a page counter for each mode and robot. SetInt, SetString and AddInt report
 * each change through the static OnAssetChanged callback. The constructor builds one Record for
 * each of three modes, so record methods rely on it having run. ResetRankList clears all ranking
 * state at once.
 */
using UnityEngine;
using System.Collections.Generic;

public class MyAssetData {

    public int[] _intAssets = new int[33];				// best match number of AssetType (index + 100)
    public string[] _stringAssets = new string[2];		// best match number of AssetType (index)
	public int m_ReviveCount;							// revive count
	public int m_DailyReviveCount;						// daily revive count
    /// <summary>
    /// Static, so one subscriber list serves every instance, and it stays null until something
    /// subscribes.
    /// </summary>
    public static MyAssetDataCallBackDelegate OnAssetChanged = null;
    /// <summary>
    /// Six slots selected by the last digit of a robot id, so only ids ending in 0 to 5 fit.
    /// </summary>
    private int[] m_RobotUnlock = new int[6];
    public int m_HiddenAdsCount;                        // count for hidden ads
    public int m_PlayTime;
    public bool m_BeforeAdsRevive;
    public bool m_UseGoldBoost;                         // use gold boost
    public int m_MissionSuccess;
    public bool m_AdsRevive;

    public MyAssetData() {

	    m_ReviveCount = 0;
	    m_BeforeAdsRevive = false;

        for (int i = 0; i < _intAssets.Length; i++) {
            _intAssets[i] = 0;
        }

        for (int i = 0; i < _stringAssets.Length; i++) {
            _stringAssets[i] = string.Empty;
        }

        // Fills m_Record here, which works because field initializers, including the
        // later-declared m_Record array, run before the constructor body.
        for (int i = 0; i < 3; i++) {
            Record record = new Record();
            record.modeid = i;
            record.killcount = new int[6];
            record.deathcount = new int[6];
            record.maxkillcount = new int[6];
            m_Record[i] = record;
        }
    }

    private List<UpgradeInfo> m_UpgradeInfo = new List<UpgradeInfo>();
    /// <summary>
    /// Holds one Record for each mode id, 0 to 2.
    /// </summary>
    private Record[] m_Record = new Record[3];

    public List<LobbyRank> _LobbyRank = new List<LobbyRank>();
    public List<LobbyRank> _LobbyMyRank = new List<LobbyRank>();
    public LobbyRank[] _LobbyTotalRank = new LobbyRank[3];
    public List<RankPage> _RankPage = new List<RankPage>();

    /// <summary>
    /// Only AssetType values from 100 to 132 map to a slot, at value minus 100. For example, 105
    /// reads slot 5, while 133 or anything below 100 returns 0.
    /// </summary>
    public int GetInt(AssetType type) {
        if ((int)type < 100 ||
            ((int)type - 100) >= _intAssets.Length)
            return 0;

        return _intAssets[(int)type - 100];
    }

    /// <summary>
    /// Values below 100 select a slot directly, so only 0 and 1 pass, and any other value returns
    /// an empty string.
    /// </summary>
    public string GetString(AssetType type) {
        if ((int)type >= 100 ||
            (int)type >= _stringAssets.Length)
            return string.Empty;

        return _stringAssets[(int)type];
    }


    public void SetInt(AssetType type, int value) {
        if ((int)type < 100 ||
            ((int)type - 100) >= _intAssets.Length)
            return;

        _intAssets[(int)type - 100] = value;

        if (OnAssetChanged != null)
            OnAssetChanged(type, value, string.Empty, true);
    }

    public void SetString(AssetType type, string value) {
        if ((int)type >= 100 ||
        (int)type >= _stringAssets.Length)
            return;

        _stringAssets[(int)type] = value;


        if (OnAssetChanged != null)
            OnAssetChanged(type, -1, value, true);
    }

    public void AddInt(AssetType type, int value) {
        if ((int)type < 100 ||
            ((int)type - 100) >= _intAssets.Length)
            return;

        _intAssets[(int)type - 100] += value;

        if (OnAssetChanged != null)
            OnAssetChanged(type, _intAssets[(int)type - 100], string.Empty, true);
    }

    public void SetRobotUnlock(int id, int unlock) {
        // The robot id is reduced to its last digit, so id 103 uses slot 3.
        int idx = id % 10;
        m_RobotUnlock[idx] = unlock;
    }

    public int GetRobotUnlock(int id) {
        int idx = id % 10;
        return m_RobotUnlock[idx];
    }

    /// <summary>
    /// Keeps at most one entry per skillid, increasing its count on repeats and creating it with
    /// count 1 the first time.
    /// </summary>
    public void AddUpgradeInfo(int skillid) {

        for (int i = 0; i < m_UpgradeInfo.Count; i++) {
            if (m_UpgradeInfo[i].skillid == skillid) {
                m_UpgradeInfo[i].count++;
                return;
            }
        }

        UpgradeInfo info = new UpgradeInfo();
        info.skillid = skillid;
        info.count = 1;
        m_UpgradeInfo.Add(info);
    }

    public UpgradeInfo GetUpgradeInfo(int skillid) {
        for (int i = 0; i < m_UpgradeInfo.Count; i++) {
            if (m_UpgradeInfo[i].skillid == skillid) {
                return m_UpgradeInfo[i];
            }
        }

        // Callers must handle null for a skill that was never upgraded.
        return null;
    }

    public void ResetUpgradeInfo() {
        m_UpgradeInfo.Clear();
    }

    /// <summary>
    /// Stores the caller's arrays by reference, so later changes through UpdateRecord write into
    /// those same arrays.
    /// </summary>
    public void SetRecord(int modeid, int[] killcount, int[] deathcount, int[] maxkillcount) {
        m_Record[modeid].killcount = killcount;
        m_Record[modeid].deathcount = deathcount;
        m_Record[modeid].maxkillcount = maxkillcount;
    }

    public Record GetRecord(int modeid) {
        // Mode 3 has no Record and yields null, while other values outside 0 to 2 fail on the
        // array index.
        if (modeid == 3)
            return null;

        return m_Record[modeid];
    }

    public void UpdateRecord(int modeid, int robotid, int killcount, int deathcount) {
        int id = robotid % 10;

        // Kill and death counts accumulate, but maxkillcount keeps only the largest single
        // reported killcount. For example, a stored 4 followed by a report of 7 stores 7.
        m_Record[modeid].killcount[id] += killcount;	
        m_Record[modeid].deathcount[id] += deathcount;
        if (m_Record[modeid].maxkillcount[id] < killcount) {
            m_Record[modeid].maxkillcount[id] = killcount;	
        }
    }

    public void AddLobbyRank(int mode, int rank, string name, int score, float ratio, int totalkill, int mostkill, int botid, bool myrank, int top, int bestbot, int countrycode) {
        LobbyRank lr = new LobbyRank();
        lr.mode = mode;
        lr.rank = rank;
        lr.nickname = name;
        lr.score = score;
        lr.ratio = ratio;
        lr.totalkill = totalkill;
        lr.mostkill = mostkill;
        lr.botid = botid;
        lr.myrank = myrank;
        lr.top = top;
        lr.bestbot = bestbot;
        lr.countrycode = countrycode;

        // Entries flagged as the player's own go to _LobbyMyRank, and all others go to _LobbyRank.
        if (myrank == true)
            _LobbyMyRank.Add(lr);
        else
            _LobbyRank.Add(lr);
    }

    public void AddLobbyTotalRank(int mode, int rank, int top100) {
        LobbyRank lr = new LobbyRank();
        lr.mode = mode;
        lr.rank = rank;
        lr.top = top100;
        // There is one slot per mode from 0 to 2, and a later call for the same mode overwrites
        // the earlier one.
        _LobbyTotalRank[mode] = lr;
    }

    public void UpdateRankPage(int mode, int botid, bool more) {
        RankPage rp = null;
        for (int i = 0; i < _RankPage.Count; i++) {
            if (_RankPage[i].mode == mode && _RankPage[i].botid == botid) {
                rp = _RankPage[i];
                break;
            }
        }

        if (rp == null) {
            rp = new RankPage();
            rp.mode = mode;
            rp.botid = botid;
            // A new pair starts at page 1 when more is requested, otherwise at 0. An existing pair
            // advances by one when more is requested, or resets to 0 otherwise, so three calls
            // with more give 1, 2, 3.
            rp.page = more == true ? 1 : 0;
            _RankPage.Add(rp);
        }
        else {
            rp.page = more == true ? (rp.page + 1) : 0;
        }
    }

    public int RecentRankPage(int mode, int botid) {
        for (int i = 0; i < _RankPage.Count; i++) {
            if (_RankPage[i].mode == mode && _RankPage[i].botid == botid) {
                return _RankPage[i].page;
            }
        }

        // Returns -1 when this mode and robot pair has no page entry yet.
        return -1;
    }

    public int RankCount(int mode, int botid, int page) {
        int count = 0;
        int reqcount = 0;

        for (int i = 0; i < _LobbyRank.Count; i++) {
            if (_LobbyRank[i].mode == mode && _LobbyRank[i].botid == botid) {

                // Counts the 1-based position among matching entries, so page p covers positions
                // (p-1)*10+1 to p*10. For example, with 15 matches, page 2 gives 5 and page 0
                // gives 0.
                reqcount++;

                // 1p = 1 to 10
                if (reqcount > ((page - 1) * 10) && reqcount <= (page * 10)) {
                    count++;
                }
            }
        }

        return count;
    }
    public void ResetRankList() {
        _LobbyRank.Clear();
        _LobbyMyRank.Clear();
        _RankPage.Clear();

        for (int i = 0; i < _LobbyTotalRank.Length; i++)
            _LobbyTotalRank[i] = null;

        // Zeroes RecvEnumRank on the shared GameManager along with the local lists.
        GameManager.Instance.RecvEnumRank = 0;
    }

    public LobbyRank GetMyLobbyRank(int mode, int botid) {
        for (int i = 0; i < _LobbyMyRank.Count; i++) {
            if ((int)_LobbyMyRank[i].mode == mode && _LobbyMyRank[i].botid == botid)
                return _LobbyMyRank[i];
        }

        return null;
    }

    /// <summary>
    /// Returns null for a mode whose total rank has not arrived since the last ResetRankList.
    /// </summary>
    public LobbyRank GetLobbyTotlaRank(int mode) {
        return _LobbyTotalRank[mode];
    }
}

public class Flag {
    public string keyword;
    public int count;
}

public class UpgradeInfo {
    public int skillid;
    public int count;
}

/// <summary>
/// Each array holds one counter per robot slot, from robot id modulo 10, and the constructor sizes
/// each array to 6.
/// </summary>
public class Record {
    public int modeid;
    public int[] killcount;
    public int[] deathcount;
    public int[] maxkillcount;
}

public class DestroyBot {
    public int id;
    public string nickname;

    public DestroyBot(int _id, string _nickname) {
        id = _id;
        nickname = _nickname;
    }
}
