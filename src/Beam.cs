/*
 * Draws a growing straight beam from a muzzle. Init aims the beam and resets its state. Each frame
 * UpdateBeam lengthens the line and moves the muzzle and impact markers, and once the lifetime
 * runs out OnHit hides the line. Later updates then spawn the hit effect once and hand the object
 * back to PlayManager, either at once or after a despawn delay while Delay lets the listed
 * particle systems fade out. LateUpdate keeps the beam pinned to the muzzle's position and
 * rotation.
 */
using UnityEngine;

public class Beam : MonoBehaviour
{
    private float                   m_Timer;
    private float                   m_Step;
    private bool                    m_DelayDespawn;
    private bool 			        m_IsEffectSpawned;
    private bool 			        m_IsHit;

    private LineRenderer 	        m_LineRenderer;
    private ParticleSystem[] 	    m_Particles;
    public LayerMask 		        m_LayerMask;

    public Transform 		        m_RayImpact;
    public Transform 		        m_RayMuzzle;
    private Transform 		        m_Target;
    private Player                  m_TargetPlayer;
    private Transform 		        m_Muzzle;
    public ParticleSystem[] 	    m_DelayedParticles;
    public GameObject 		        m_HitEffect;
         
    public float 		            m_LifeTime = 10.0f;
    public float 		            m_Velocity = 100.0f;
    public float 		            m_DespawnDelay = 1.0f;
         
    private void Awake()
    {
        m_LineRenderer = GetComponent<LineRenderer>();
        m_Particles = GetComponentsInChildren<ParticleSystem>();
    }

    public void Init(Transform muzzle, Vector3 targetpos, Transform target, Player player)
    {
        m_Muzzle = muzzle;

        Vector3 targetDir = Vector3.zero;

        targetDir = targetpos - muzzle.position;
        // Zeroing y keeps the aim on the horizontal plane, so a target above or below the muzzle
        // does not tilt the beam.
        targetDir.y = 0;

        Quaternion rotation = Quaternion.LookRotation(targetDir);
        transform.rotation = (transform.rotation * rotation);

        m_Target = target;
        m_TargetPlayer = player;
        // Lifetime is forced to 4 seconds here, whatever the inspector value. It is the only thing
        // that ends the beam's growth.
        m_LifeTime = 4.0f;
        m_Target = target;
        m_TargetPlayer = player;

        m_Step = 0;

        m_IsHit = false;
        m_IsEffectSpawned = false;
        m_Timer = 0;

        m_LineRenderer.enabled = true;

        // Running one update now draws the first segment in the same frame instead of waiting for
        // the next Update.
        Update();
    }
    
    private void LateUpdate()
    {
        if(m_Muzzle == null) return;

        transform.position = m_Muzzle.position;
        transform.rotation = m_Muzzle.rotation;
    }
    
    private void UpdateBeam()
    {
        if(m_IsHit)
        {
            if(!m_IsEffectSpawned)
            {
                SpawnEffect(m_HitEffect, transform.position, Quaternion.identity);
                m_IsEffectSpawned = true;
            }
            
            if(m_DelayDespawn == false || (m_DelayDespawn == true && m_Timer >= m_DespawnDelay))
            {
                PlayManager.Instance.DeactiveBullet(gameObject);
            }
        }
        else
        {
            // Length grows by speed times frame time. At the default 100 and 0.02 s per frame, the
            // beam lengthens by 2 units a frame.
            m_Step += (Time.deltaTime * m_Velocity);
                        
            m_LineRenderer.SetPosition(1, new Vector3(0,0, m_Step));
            if (m_RayMuzzle) 
            {
                m_RayMuzzle.position = transform.position + transform.forward * 0.1f;
            }
            if (m_RayImpact)
            {
                m_RayImpact.position = transform.position + transform.forward * m_Step;
            }
            
            
            if(m_Timer >= m_LifeTime)
            {
                // Marking the effect as spawned before OnHit means a beam with no target ends
                // without the hit effect.
                if(m_Target == null)
                {
                    m_IsEffectSpawned = true;
                }
                OnHit();
            }
        }
        
        // The timer advances in both branches, so after a hit it measures the despawn delay from
        // the reset in OnHit.
        m_Timer += Time.deltaTime;
    }
    
    private void OnHit()
    {
        m_LineRenderer.enabled = false;
        
        m_IsHit = true;
        
        if (m_DelayDespawn)
        {
            m_Timer = 0;
            Delay();
        }
    }
    
    private void Delay()
    {
        if(m_Particles.Length > 0 && m_DelayedParticles.Length > 0)
        {
            bool unchecked_particle = false;
            for(int i = 0; i < m_Particles.Length; i++)
            {
                unchecked_particle = false;
                for(int j = 0; j < m_DelayedParticles.Length; j++)
                {
                    if(m_Particles[i] == m_DelayedParticles[j])
                    {
                        unchecked_particle = true;
                        break;
                    }
                }
                
                // Every child system is stopped, but only those not listed in m_DelayedParticles
                // are also cleared. The listed ones can then finish their live particles while
                // despawn waits.
                m_Particles[i].Stop(false);
                
                if(!unchecked_particle)
                {
                    m_Particles[i].Clear(false);
                }
            }
        }
    }
    
    private void Update()
    {
        UpdateBeam();
    }
    
    public void SpawnEffect(GameObject prefab, Vector3 pos, Quaternion rot)
    {
        GameObject instance = (GameObject)Object.Instantiate(prefab, Vector3.zero, Quaternion.identity);
        instance.SetActive(true);
        instance.transform.position = pos;
        instance.transform.rotation = rot;
    }
}
