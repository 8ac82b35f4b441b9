/*
 * Plain data holders with no behaviour. DelayEvent carries the details of one shot against a
 * target, and WaitSpawnItem holds an item's ids, position, value and generator index before it
 * spawns.
 */
using UnityEngine;

public class DelayEvent {
	public int shooter;
	public int target;
	public int targethp;
	public int damage;
	public int shootcount;
	public WeaponType weapontype;
	public _CHARACTERTYPE targettype;
	public float explosion_time;
	public int targetshield;
	public int bulletid;
	public bool critical;
	public float bulletdistance;
}

public class WaitSpawnItem {
	public int id;
	public int spwanitem_id;
	public Vector3 position;
	public int value;
	public int spawngenerator_id;
	public int spawnidx;
}
