/*
 * Spawns visual effect objects from a pool by type, keeps a countdown for each one, and hands it
 * back to the pool when its lifetime runs out. Effect settings are looked up in the
 * inspector-filled m_Effects list. Each Create call takes an object from the pool, places and
 * orients it, and adds a timer entry that Update decrements every frame. _CreateEffect and
 * _DeactiveEffect are passed to the pool as its create and deactivate callbacks. The static
 * Instance is assigned only in Start, so it is still null for anything that runs earlier.
 */
using UnityEngine;
using System.Collections.Generic;

public class EffectManager : MonoBehaviour {
	private static EffectManager s_EffectManager = null;

	[System.Serializable]
	public class Effect {
		public EffectType type;
		public GameObject prefab;
		public float lifetime = 1.5f;
	}

	public List<Effect> m_Effects = new List<Effect>();

	private ObjectPool<GameObject, EffectType> m_EffectPool = null;

	public static EffectManager Instance 
	{
		get 
		{
			return s_EffectManager;
		}
	}

	void Awake() {
		{
			int initpoolcount = 8;
			// The pool is built in Awake with an initial count of 8, and its callbacks call Find,
			// so m_Effects must already hold the serialized entries by then.
			m_EffectPool = new ObjectPool<GameObject, EffectType>(_CreateEffect, _DeactiveEffect, delegate( GameObject o ) { Destroy( o ); }, initpoolcount );
		}
	}

	void Start() {
		s_EffectManager = this;
	}
	
	List<DisplayEffect> m_DisplayEffects = new List<DisplayEffect>();
	
	class DisplayEffect
	{
		public GameObject obj;
		public float timer;
	}
	

	/// <summary>
	/// Returns null and takes nothing from the pool when the type has no entry in m_Effects. With a
	/// target and look set, the facing comes from the horizontal direction to the target and rot is
	/// ignored. If the target is directly above or below pos, that direction is near zero and the
	/// object keeps the rotation it had in the pool.
	/// </summary>
	public GameObject Create(EffectType type, Vector3 pos, Quaternion rot, Transform parent = null, Transform target = null, bool look = false, bool attach = false) {
		EffectManager.Effect effect = Find(type);
		if (effect == null) {
			return null;
		}
		
		GameObject obj = CreateEffect(type);
		obj.SetActive(true);
		obj.transform.localScale = effect.prefab.transform.localScale;
		
		if(parent != null) {
			obj.transform.SetParent(parent);
		}
		
		obj.transform.position = pos;
		if(target != null && look) {
			Vector3 dir = (target.position - pos);
			dir.y = 0;
			if(dir.magnitude > 0.000001f) {
				obj.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);
			}
		}
		else {
			obj.transform.rotation = rot;
		}
		
		// EffectAttach is added only when both target and attach are set. Otherwise any existing
		// one is disabled, so a reused object does not keep following an earlier target.
		var ea = obj.GetComponent<EffectAttach>();
		if(target != null && attach) {
			if(ea != null) {
				ea.enabled = true;
			}
			else {
				ea = obj.AddComponent<EffectAttach>();
			}
			ea.Attach(target);
		}
		else if(ea != null) {
			ea.enabled = false;
		}
		
		DisplayEffect displayEffect = new DisplayEffect();
		displayEffect.obj = obj;
		displayEffect.timer = effect.lifetime;
		m_DisplayEffects.Add(displayEffect);

		return obj;
	}

	/// <summary>
	/// Same flow as the other overload, but the scale comes from the caller instead of the prefab,
	/// and the effect is never aimed at or attached to a target.
	/// </summary>
	public GameObject Create(EffectType type, Vector3 pos, Quaternion rot, Vector3 scale, Transform parent = null) {
		EffectManager.Effect effect = Find(type);
		if (effect == null) {
			return null;
		}
		
		GameObject obj = CreateEffect(type);
		obj.SetActive(true);
		
		if(parent != null) {
			obj.transform.SetParent(parent);
		}
		
		obj.transform.position = pos;
		obj.transform.rotation = rot;
		obj.transform.localScale = scale;
		
		var ea = obj.GetComponent<EffectAttach>();
		if(ea != null) {
			ea.enabled = false;
		}
		
		DisplayEffect displayEffect = new DisplayEffect();
		displayEffect.obj = obj;
		displayEffect.timer = effect.lifetime;
		m_DisplayEffects.Add(displayEffect);
		
		return obj;
	}

	private EffectManager.Effect Find(EffectType type) {
		for(int i = 0; i < m_Effects.Count; i++) {
			if (m_Effects[i].type == type) {
				return m_Effects[i];
			}
		}
		return null;
	}

	/// <summary>
	/// Only entries with a positive timer count down, and each entry is released in the frame its
	/// timer first drops to zero or below.
	/// </summary>
	void Update() {
		for(int i = 0; i < m_DisplayEffects.Count; i++) {
			if(m_DisplayEffects[i].timer > 0) {
				m_DisplayEffects[i].timer -= Time.deltaTime;
				if(m_DisplayEffects[i].timer <= 0) {
					DeactiveEffect(m_DisplayEffects[i].obj);
				}
			}
		}
	}

	/// <summary>
	/// Pool create callback that instantiates a new copy of the prefab registered for the type; it
	/// assumes Find returns an entry for that type.
	/// </summary>
	public GameObject _CreateEffect(EffectType type) {
		Effect effect = Find(type);

		GameObject prefab = effect.prefab;
		GameObject go = GameObject.Instantiate(prefab) as GameObject;
		return go;
	}
	/// <summary>
	/// Pool deactivate callback that hides the object, removes it from any parent, and drops its
	/// first matching timer entry, so an effect released early is no longer counted down.
	/// </summary>
	public void _DeactiveEffect(GameObject obj) {
		obj.SetActive(false);
		
		if(obj.transform.parent != null) {
			obj.transform.parent = null;
		}
		
		for(int i = 0; i < m_DisplayEffects.Count; i++) {
			if(m_DisplayEffects[i].obj == obj) {
				m_DisplayEffects.RemoveAt(i);
				break;
			}
		}
	}

	public GameObject CreateEffect(EffectType type) {
		return m_EffectPool.Create(type);
	}

	public void DeactiveEffect(GameObject obj) {
		m_EffectPool.Release(obj);
	}

	public void ReleaseAll() {
		m_EffectPool.ReleaseAll();
	}
}
