/*
 * Read-only lookup of game tables. On first access to Instance it creates a persistent object,
 * loads the GameData asset from Resources, and indexes each table array. Most tables go into a
 * dictionary keyed by the table's id, index, rank or upgrade field; continue costs and spawns stay
 * lists. Getters answer by key, most of them returning null for a missing key, while a few scan a
 * table in stored order to pick a threshold row.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using JsonFx.Json;
using System.Linq;
using Facebook.Unity;


public class TableManager : MonoBehaviour {
	private static TableManager s_TableManager = null;
	public static TableManager Instance{
		get{ 
			// Creates the holder object on first use and loads the tables before returning it.
			// DontDestroyOnLoad keeps the object, and with it the tables, across scene loads.
			if (s_TableManager == null) {
				GameObject singleton = new GameObject ();
				singleton.name = "[TableManager]";
				s_TableManager = singleton.AddComponent<TableManager> ();

                s_TableManager.Load();

				DontDestroyOnLoad(singleton);
			}
			return s_TableManager;
		}
	}
	
	Dictionary<string, GameData.LanTable> m_LanTable = new Dictionary<string, GameData.LanTable>();
	Dictionary<string, GameData.Const> m_Const = new Dictionary<string, GameData.Const>();
	Dictionary<int, GameData.Robot> m_Robot = new Dictionary<int, GameData.Robot>();
	public Dictionary<int, GameData.Parts> m_Parts = new Dictionary<int, GameData.Parts>();
	public Dictionary<int, GameData.Skill> m_Skill = new Dictionary<int, GameData.Skill>();
	public Dictionary<int, GameData.Roulette> m_Roulette = new Dictionary<int, GameData.Roulette>();
	Dictionary<int, GameData.Mode> m_Mode = new Dictionary<int, GameData.Mode>();
	List<GameData.ContinueCost> m_ContinueCost = new List<GameData.ContinueCost>();
	public Dictionary<int, GameData.AdRewardCoin> m_AdRewardCoin = new Dictionary<int, GameData.AdRewardCoin>();
	Dictionary<int, GameData.LastmanStandingReward> m_LastmanStandingReward = new Dictionary<int, GameData.LastmanStandingReward>();
	public Dictionary<int, GameData.Inapp> m_Inapp = new Dictionary<int, GameData.Inapp>();
	public Dictionary<int, GameData.ItemSpawnGenerator> m_ItemSpawnGenerator = new Dictionary<int, GameData.ItemSpawnGenerator>();
	public Dictionary<int, GameData.Medal> m_Medal = new Dictionary<int, GameData.Medal>();
	public List<GameData.Spawn> m_Spawn = new List<GameData.Spawn>();
	public Dictionary<int, GameData.PartsDrop> m_PartsDrop = new Dictionary<int, GameData.PartsDrop>();
	public Dictionary<int, GameData.Country> m_Country = new Dictionary<int, GameData.Country>();
    public Dictionary<int, GameData.Top100> m_Top100 = new Dictionary<int, GameData.Top100>();

    public GameData.LanTable GetLanTable(string id)
	{
		if (m_LanTable.ContainsKey(id)) {
			return m_LanTable [id];
		} 
		return null;		
	}

    public GameData.Const GetConst(string id)
	{
		// Unlike most getters, GetConst and GetRobot index directly, so a missing id throws
		// KeyNotFoundException rather than returning null.
		return m_Const[id];		
	}

    public GameData.Robot GetRobot(int id)
	{
		return m_Robot[id];		
	}

    public GameData.Parts GetParts(int id)
	{
		if (m_Parts.ContainsKey(id)) {
			return m_Parts [id];
		} 
		return null;		
	}

    public GameData.Skill GetSkill(int id)
	{
		if (m_Skill.ContainsKey(id)) {
			return m_Skill [id];
		} 
		return null;		
	}

    public GameData.Roulette GetRoulette(int arrayindex)
    {
        if (m_Roulette.ContainsKey(arrayindex))
        {
            return m_Roulette[arrayindex];
        }
        return null;
    }

    public GameData.Mode GetMode(int id)
    {
        if (m_Mode.ContainsKey(id))
        {
            return m_Mode[id];
        }
        return null;
    }

    public GameData.AdRewardCoin GetRewardCoin(int index)
    {
        if (m_AdRewardCoin.ContainsKey(index))
        {
            return m_AdRewardCoin[index];
        }
        return null;
    }

    public GameData.LastmanStandingReward GetLastmanStandingReward(int rank)
    {
        if (m_LastmanStandingReward.ContainsKey(rank))
        {
            return m_LastmanStandingReward[rank];
        }
        return null;
    }

    public GameData.Inapp GetInapp(int id)
	{
		if (m_Inapp.ContainsKey(id)) {
			return m_Inapp [id];
		} 
		return null;		
	}

    public GameData.ItemSpawnGenerator GetItemSpawnGenerator(int id)
	{
		if (m_ItemSpawnGenerator.ContainsKey(id)) {
			return m_ItemSpawnGenerator [id];
		} 
		return null;		
	}

    public GameData.Medal GetMedal(int index)
	{
		if (m_Medal.ContainsKey(index)) {
			return m_Medal [index];
		} 
		return null;		
	}

    public GameData.PartsDrop GetPartsDrop(int upgrade)
	{
		if (m_PartsDrop.ContainsKey(upgrade)) {
			return m_PartsDrop [upgrade];
		} 
		return null;		
	}

    public GameData.Country GetCountry(int id)
	{
		if (m_Country.ContainsKey(id)) {
			return m_Country [id];
		} 
		return null;		
	}

    public GameData.Country GetCountryLan(string lan)
    {
        // Linear scan that returns the first country whose lan field, passed through
        // StringUtil.GetIngameText, equals lan, or null when none does.
        foreach (var item in m_Country)
        {
            if (StringUtil.GetIngameText(item.Value.lan) == lan)
            {
                return item.Value;
            }
        }
        return null;
    }

	public int GetNextExp(int level)
	{
        return level + 1;
	}

	public int GetLastLevel()
	{
		int lastlevel = 1;
		return lastlevel;
	}

	public int GetLevel(int exp)
	{
		int level = 1;
		return level;
	}

	public int GetGrade(int kill)
	{
		int grade = 0;
		// Keeps the index of each medal whose needkill is reached and stops at the first one that
		// is not, so it expects medals in ascending needkill. For example, needkill 0, 10, 50 with
		// indexes 1, 2, 3 and kill 25 gives 2, and a kill below the first threshold gives 0.
		foreach(var item in m_Medal) {
			if (kill < item.Value.needkill) 
				break;
			grade = item.Value.index;
		}
		return grade;
	}

    public int GetTop100(int rank)
    {
        int display = -1;
        // A rank of 0 or less gives -1. Otherwise the first tier whose rank is at least the given
        // rank supplies display; tiers 1, 10, 100 with rank 7 pick tier 10, and a rank beyond
        // every tier also gives -1.
        if(rank > 0)
        {
            foreach (var item in m_Top100)
            {
                if (rank <= item.Value.rank)
                {
                    display = item.Value.display;
                    break;
                }
            }
        }
        return display;
    }

	public void Load() {

		// Requires a GameData asset in Resources, since as yields null when the asset is missing
		// or of another type.
		GameData data = Resources.Load("GameData") as GameData;

        // 필터 데이터
		for(int ii = 0; ii < data.m_LanTable.Length ; ++ii) {
			// Only the language table skips rows with an empty id; every other table adds all of
			// its rows.
			if (data.m_LanTable[ii].id != String.Empty) {
				m_LanTable.Add(data.m_LanTable[ii].id, data.m_LanTable[ii]);

            }
		}
		for(int ii = 0; ii < data.m_Const.Length ; ++ii) {
			// Dictionary.Add throws on a repeated key, so ids, indexes, ranks and upgrades must be
			// unique within each table.
			m_Const.Add(data.m_Const[ii].id, data.m_Const[ii]);
		}
		for(int ii = 0; ii < data.m_Robot.Length ; ++ii) {
			m_Robot.Add(data.m_Robot[ii].id, data.m_Robot[ii]);
		}
		for(int ii = 0; ii < data.m_Parts.Length ; ++ii) {
			m_Parts.Add(data.m_Parts[ii].id, data.m_Parts[ii]);
		}
		for(int ii = 0; ii < data.m_Skill.Length ; ++ii) {
			m_Skill.Add(data.m_Skill[ii].skillid, data.m_Skill[ii]);
		}
		for(int ii = 0; ii < data.m_Roulette.Length ; ++ii) {
			m_Roulette.Add(data.m_Roulette[ii].arrayindex, data.m_Roulette[ii]);
		}
		for(int ii = 0; ii < data.m_Mode.Length ; ++ii) {
			m_Mode.Add(data.m_Mode[ii].id, data.m_Mode[ii]);
		}
		for(int ii = 0; ii < data.m_ContinueCost.Length ; ++ii) {
			// Continue costs keep the asset's row order, which GetContinueCost scans in.
			m_ContinueCost.Add(data.m_ContinueCost[ii]);
		}
		for(int ii = 0; ii < data.m_AdRewardCoin.Length ; ++ii) {
			m_AdRewardCoin.Add(data.m_AdRewardCoin[ii].index, data.m_AdRewardCoin[ii]);
		}
		for(int ii = 0; ii < data.m_LastmanStandingReward.Length ; ++ii) {
			m_LastmanStandingReward.Add(data.m_LastmanStandingReward[ii].rank, data.m_LastmanStandingReward[ii]);
		}
        for (int ii = 0; ii < data.m_Inapp.Length ; ++ii) {
			m_Inapp.Add(data.m_Inapp[ii].id, data.m_Inapp[ii]);
		}
		for(int ii = 0; ii < data.m_ItemSpawnGenerator.Length ; ++ii) {
			m_ItemSpawnGenerator.Add(data.m_ItemSpawnGenerator[ii].id, data.m_ItemSpawnGenerator[ii]);
		}
		for(int ii = 0; ii < data.m_Medal.Length ; ++ii) {
			m_Medal.Add(data.m_Medal[ii].index, data.m_Medal[ii]);
		}
		for(int ii = 0; ii < data.m_Spawn.Length ; ++ii) {
			m_Spawn.Add(data.m_Spawn[ii]);
		}
		for(int ii = 0; ii < data.m_PartsDrop.Length ; ++ii) {
			m_PartsDrop.Add(data.m_PartsDrop[ii].upgrade, data.m_PartsDrop[ii]);
		}
		for(int ii = 0; ii < data.m_Country.Length ; ++ii) {
			m_Country.Add(data.m_Country[ii].id, data.m_Country[ii]);
        }
        for (int ii = 0; ii < data.m_Top100.Length; ++ii)
        {
            m_Top100.Add(data.m_Top100[ii].rank, data.m_Top100[ii]);
        }
    }

    public string[] GetINAPPIDs()
    {
        List<string> list = new List<string>();
        foreach (var item in m_Inapp)
        {
            // Only products with a nonzero active flag are reported.
            if (item.Value.active != 0)
            {
                list.Add(item.Value.sku);
            }
        }
        return list.ToArray();
    }

    public int GetContinueCost(int upgrade)
    {
        // Returns the cost of the first row, in asset order, whose upgrade is at least the given
        // one, so rows are expected in ascending upgrade. For example, rows 2, 5, 9 with upgrade 4
        // pick the row for 5, and an upgrade above every row costs 0.
        for (int ii = 0; ii < m_ContinueCost.Count; ++ii)
        {
            if (upgrade <= m_ContinueCost[ii].upgrade)
            {
                return m_ContinueCost[ii].cost;
            }
        }
        return 0;
    }

    public GameData.Inapp GetInapp(string productid)
    {
        // Finds a product by its sku rather than its numeric id by scanning every entry, returning
        // null when none matches.
        foreach (var item in m_Inapp)
        {
            if (item.Value.sku == productid)
            {
                return item.Value;
            }
        }
        return null;
    }
}
