/*
 * Stores the game's design tables in one ScriptableObject asset. Each nested Serializable class
 * describes a single row, and the array after it holds all rows of that table. The arrays carry
 * HideInInspector, so they are saved with the asset but left out of the default inspector. The
 * class has no methods and only holds data. LobbyRank and RankPage at the end are separate plain
 * classes for leaderboard entries and page requests.
 */
using UnityEngine;
using System;

public class GameData : ScriptableObject
{
	#region Language Table

	/// <summary>
	/// Each row holds one text id and one string field per language, so adding a language means
	/// adding a field here.
	/// </summary>
	[Serializable]
	public class LanTable
	{
		public string id;
		public string ko;
		public string ja;
		public string zhcn;
		public string zhtw;
		public string enus;
		public string de;
		public string es;
		public string fr;
		public string pt;
		public string ru;
		public string tr;
		public string it;
		public string th;
		public string ar;
		public string vn;
		public string ia;
	}
	 [HideInInspector]
	public LanTable[] m_LanTable;

	#endregion

	#region Const

	/// <summary>
	/// Name and value pairs for single tuning numbers. Every value is a float, so whole-number
	/// settings are stored as floats too.
	/// </summary>
	[Serializable]
	public class Const
	{
		public string id;
		public float value;
	}
	 [HideInInspector]
	public Const[] m_Const;

	#endregion

	#region Robot Parts

	/// <summary>
	/// One row per robot id, holding weapon, range, timing, ammunition, cost and knockback numbers
	/// as raw columns. weapontype is stored as an int, and _weapon_type holds the enum form.
	/// </summary>
	[Serializable]
	public class Robot
	{
		public int id;

		public int weapontype;
		public float attackdistance;
		public float bulletfalldistance01;
		public float decreasedamage01;
		public float bulletfalldistance02;
		public float decreasedamage02;
		public float attackangle;
		public float skillcooltime;
		public float reloadtime;
		public float shoottime;
		public float speed;
		public float dashflytime;
		public int bullet;
		public int maxbullet;
		public int cost;
		public int unlockcost;
		public int preunlockid;

		public float knockbacktime;
		public float fullchargingknockback;
		public float knockbackspeed;

		public string weaponicon;
		public float weaponhitpoint;
		public float weapondefense;
		public float weaponattack;
		public float fullchargingdamage;
		public float chargingdamage;

		/// <summary>
		/// Nothing in this class sets these hidden fields. They sit beside the raw int and string
		/// columns as a typed enum and a sprite.
		/// </summary>
		[HideInInspector]
		public WeaponType _weapon_type;
		[HideInInspector]
		public Sprite _sprite_icon;
 
	}
	 [HideInInspector]
	public Robot[] m_Robot;
	

	/// <summary>
	/// The ability type appears twice: as the string abilitytype and as the hidden enum
	/// _ability_type, and nothing here converts one into the other.
	/// </summary>
	[Serializable]
	public class Parts
	{
		public int id;
		public int level;
		public string abilitytype;
		public int abilityvalue;
		public int collectioncount;
		public int itemspawnzonecount;
		[HideInInspector]
		public _ABILITYTYPE _ability_type;
	}
	 [HideInInspector]
	public Parts[] m_Parts;

	#endregion

	#region Skill

	/// <summary>
	/// parttype and skillfunc are strings with hidden enum counterparts, and icon is a string with
	/// a hidden sprite. active and single are ints, not bools.
	/// </summary>
	[Serializable]
	public class Skill
	{
		public int skillid;
		public string parttype;
		public string icon;
		public int limitcount;
		public int lifetime;
		public int active;
		public int probability;
		public float skillvalue;
		public int belowhp;
		public int addprobability;
		public string skillfunc;
		public int single;

		[HideInInspector]
		public _PARTTYPE _parttype;
		[HideInInspector]
		public _SKILLFUNC _skillfunc;
		[HideInInspector]
		public Sprite sprite_icon;
	}
	 [HideInInspector]
	public Skill[] m_Skill;

	#endregion

	#region Roulette

	/// <summary>
	/// Like ContinueCost, AdRewardCoin and LastmanStandingReward below, this is a small lookup
	/// table with one int key column and one reward or cost value. Nothing here requires the keys
	/// to be contiguous or unique.
	/// </summary>
	[Serializable]
	public class Roulette
	{
		public int arrayindex;
		public int reward;
	}
	 [HideInInspector]
	public Roulette[] m_Roulette;

	#endregion

	#region Mode

	[Serializable]
	public class Mode
	{
		public int id;
		public string modetype;
		public int paycost;
	}
	 [HideInInspector]
	public Mode[] m_Mode;
		
	#endregion

	#region ContinueCost

	[Serializable]
	public class ContinueCost
	{
		public int upgrade;
		public int cost;
	}
	 [HideInInspector]
	public ContinueCost[] m_ContinueCost;
		
	#endregion

	#region AdRewardCoin

	[Serializable]
	public class AdRewardCoin
	{
		public int index;
		public int rewardcoin;
	}
	 [HideInInspector]
	public AdRewardCoin[] m_AdRewardCoin;
		
	#endregion

	
	#region LastmanStandingReward

	[Serializable]
	public class LastmanStandingReward
	{
		public int rank;
		public int goldreward;
	}
	 [HideInInspector]
	public LastmanStandingReward[] m_LastmanStandingReward;

	#endregion
	#region Inapp

	/// <summary>
	/// Store product row with up to five item name and amount pairs, the price kept as text in
	/// costusd, and several int flags named for platform availability.
	/// </summary>
	[Serializable]
	public class Inapp
	{
		public int id;
		public string sku;
		public int active;
		public int fbactive;
		public int iosactive;
		public int shoptype;
		public int nonconsume;
		public string maindesc;
		public string extradesc01;
		public string extradesc02;
		public string icon;
		public string costusd;
		public string item01;
		public int item01value;
		public string item02;
		public int item02value;
		public string item03;
		public int item03value;
		public string item04;
		public int item04value;
		public string item05;
		public int item05value;
		public int sale;
		public string onestoreid;
		[HideInInspector]
		public Sprite sprite_icon;
	}
	 [HideInInspector]
	public Inapp[] m_Inapp;

	#endregion
	#region ItemSpawnGenerator

	/// <summary>
	/// Generator rows with integer map position, min and max spawn range, cooldown and a cap on
	/// count.
	/// </summary>
	[Serializable]
	public class ItemSpawnGenerator
	{
		public int id;
		public int posx;
		public int posy;
		public int spawnrangemin;
		public int spawnrangemax;
		public int spawncooltime;
		public int maxcount;
	}
	 [HideInInspector]
	public ItemSpawnGenerator[] m_ItemSpawnGenerator;

	#endregion
	#region Medal

	[Serializable]
	public class Medal
	{
		public int index;
		public int needkill;
		public int medaltype;
	}
	 [HideInInspector]
	public Medal[] m_Medal;	
#endregion

	#region HouseTable

	/// <summary>
	/// Each row names a part id and a range id together with start, min, max and respawn numbers.
	/// </summary>
	[Serializable]
	public class Spawn
	{
		public int partsid;
 		public int rangeid;
		public int startspawnvalue;
		public int minspawnvalue;
		public int maxspawnvalue;
		public int respawntime;
		public int respawnvalue;
	}
	[HideInInspector]
	public Spawn[] m_Spawn;

	#endregion

	#region Parts DropEarnings

	/// <summary>
	/// Per upgrade value, a min and max pair for part drops and another for coin drops.
	/// </summary>
	[Serializable]
	public class PartsDrop
	{
		public int upgrade;
		public int partsdropmin;
		public int partsdropmax;
		public int coindropmin;
		public int coindropmax;

	}
	[HideInInspector]
	public PartsDrop[] m_PartsDrop;

	#endregion
	#region Country

	[Serializable]
	public class Country
	{
		public int id;
		public string code;
		public string lan;
	}
	 [HideInInspector]
	public Country[] m_Country;
	#endregion

	#region Top100

	[Serializable]
	public class Top100
	{
		public int rank;
		public int display;
	}
	 [HideInInspector]
	public Top100[] m_Top100;
	#endregion
}

/// <summary>
/// Has no Serializable attribute, so Unity does not save it as a field. It carries one leaderboard
/// row with rank, score, kill counts, mode and bot.
/// </summary>
public class LobbyRank {
	public int rank;

	public string nickname;
	public int score;
	public float ratio;
	public int totalkill;
	public int mostkill;

	public int mode;
	public int botid;
	
	public bool myrank;
	
	public int top;
	public int bestbot;
	public int countrycode;
}

/// <summary>
/// Three ints that select a leaderboard page by mode and bot id.
/// </summary>
public class RankPage {
	public int mode;
	public int botid;
	public int page;
}
