/*
 * Counts down a burn's lifetime, read from the MegaBurnTime constant in Init. When the time runs
 * out it removes itself from PlayManager and returns its object to the effect pool. Before Init
 * the timer is zero and Update does nothing.
 */
using UnityEngine;

public class LaserBurn : MonoBehaviour {
	int m_AttackerId = 0;

	float m_LifeTime = 0f;

	public int AttackerId { get { return m_AttackerId; } }

	public void Init(int attackerid) {
		m_AttackerId = attackerid;
		m_LifeTime = TableManager.Instance.GetConst("MegaBurnTime").value;
	}

	// Update is called once per frame
	void Update () {
	
		if(m_LifeTime > 0) {
			m_LifeTime -= Time.deltaTime;
			if(m_LifeTime <= 0) {
				PlayManager.Instance.RemoveLaserBurn(this);
				EffectManager.Instance.DeactiveEffect(gameObject);
			}
		}
	}
}
