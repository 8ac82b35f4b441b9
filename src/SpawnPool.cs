/*
 * Generates pickups over a square grid from a seed. Update steps a linear congruential generator
 * every 0.125 s, and each step marks a random cell as pending with a random 0 to 255 parameter. A
 * pending item lasts 120 s. UpdatePosition reveals pending items within a scope of a given
 * position by calling m_CreateProc once each, then marks them visible. Init must run first. The
 * same seed and elapsed time give the same cells and parameters.
 */
using System.Collections.Generic;
using UnityEngine;

public class SpawnPool {
	class Item
	{
		public int id;
		public int x;
		public int y;
		public int param;

		public bool visible;
		public float time;
	}

	public delegate void Create(Vector3 pos, int id, int param, float lifetime);

	int m_ScopeLength;

	public int m_Size = 100;
	public Create m_CreateProc;

	List<Item> m_Item = new List<Item>();

	//pool data
	Vector3 m_BoundPivot = Vector3.zero;
	Vector3 m_BoundScale = Vector3.one;

	float m_LifeTime = 120;

	//runtime
	long m_holdrand;
	float m_Timer;
	float m_Anchor;
	
	public void Init(Vector3 minbound, Vector3 maxbound, float ScopeSize, int gridcount, long seed, float passtime = 0){
		m_Size = gridcount;
		m_BoundPivot = minbound;
		m_BoundScale = (maxbound - minbound) / gridcount;
		// Scope in cells: a 50-unit scope over 10-unit cells gives 5 cells each way.
		m_ScopeLength = (int)(ScopeSize / m_BoundScale.x);

		m_Anchor = 0;

		Reset ();
		UpdateSeed (seed, passtime);
	}

	public void Reset(){
		m_Item.Clear ();
	}

	void UpdateSeed(long seed, float timer)
	{
		m_holdrand = seed;
		m_Timer = 0;
		// Replays the elapsed time so a pool started late holds the same items as one started at
		// time zero.
		Update (timer);
	}
	
	public void UpdatePosition(Vector3 pos)
	{
		Vector3 dist = pos - m_BoundPivot;
		UpdatePosition ((int)(dist.x / m_BoundScale.x), (int)(dist.z / m_BoundScale.z));
	}
	
	public void Remove(int id)
	{
		for(int i = 0; i < m_Item.Count; i++)
		{
			if(m_Item[i].id == id)
			{
				// Backdating by the full lifetime makes the item count as expired, so it is
				// neither revealed nor found, and its slot can be reused.
				m_Item[i].time = m_Timer - m_LifeTime;
				break;
			}
		}
	}
	
	public void Update(float dt){
		m_Timer += dt;

		float AnchorStep = 0.125f; // spawnrate
		// Spawns on a fixed 0.125 s grid regardless of frame size: 0.3 s from anchor 0 gives
		// spawns at 0.125 and 0.25, and the rest carries over.
		while (m_Anchor + AnchorStep <= m_Timer) {
			m_Anchor += AnchorStep;

			int id = Rand() % (m_Size * m_Size);
			int param = Rand() & 0xff;

			// Rolling a cell that is already pending refreshes its time and parameter instead of
			// adding a duplicate.
			Item addItem = FindItem (id);

			if (addItem == null) {
				addItem = CreateItem ();
				addItem.id = id;
				addItem.x = id % m_Size;
				addItem.y = id / m_Size;
			}

			addItem.visible = false;
			addItem.param = param;
			addItem.time = m_Timer;
		}
	}
	
	Item CreateItem(){
		for (int i = 0; i < m_Item.Count; i++) {
			// Reuses the first entry that is already revealed or expired before growing the list.
			if (m_Item [i].visible || m_Timer - m_Item [i].time >= m_LifeTime)
				return m_Item [i];
		}

		Item item = new Item ();
		m_Item.Add (item);
		return item;
	}

	void UpdatePosition(int x, int y){
		for (int i = 0; i < m_Item.Count; i++) {
			if (m_Item [i].visible)
				continue;
			if (m_Timer - m_Item [i].time >= m_LifeTime)
				continue;

			if (Mathf.Abs (m_Item [i].x - x) > m_ScopeLength)
				continue;
			if (Mathf.Abs (m_Item [i].y - y) > m_ScopeLength)
				continue;

			// Offsets within 0.75 of a cell, derived only from the cell coordinates, so each cell
			// always uses the same spot.
			float ox = ((m_Item [i].x + m_Item [i].y * 3) * 0.121f) % 0.75f;
			float oy = ((m_Item [i].x * 7 + m_Item [i].y * 9) * 0.213f) % 0.75f;

			float lifetime1 = m_Timer - m_Item [i].time;
			// The callback receives the remaining lifetime, not the full 120 s.
			float lifetime2 = m_LifeTime - lifetime1;

			m_CreateProc (m_BoundPivot + new Vector3 (
				(m_Item [i].x + ox) * m_BoundScale.x, 1,
				(m_Item [i].y + oy) * m_BoundScale.z), m_Item [i].id, m_Item[i].param, lifetime2);

			m_Item [i].visible = true;
		}
	}
	
	int Rand() {
		m_holdrand = m_holdrand * 214013L + 2531011L;
		return (int)(m_holdrand >> 16) & 32767;
	}
	
	Item FindItem(int id){
		for (int i = 0; i < m_Item.Count; i++) {
			if (m_Item [i].id != id)
				continue;
			if (m_Item [i].visible)
				continue;
			if (m_Timer - m_Item [i].time >= m_LifeTime)
				continue;

			return m_Item [i];
		}

		return null;
	}
}
