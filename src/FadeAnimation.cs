/*
 * Plays a vanish each time the object is enabled: for one second it grows toward scale 1.5 and
 * rises, it spins ever faster after 0.25 s, and it fades out through the sibling DistanceFade.
 */
using UnityEngine;

public class FadeAnimation : MonoBehaviour {
    bool m_Fade = false;
    float m_DestoryTime;
    float m_FadeTime;

    DistanceFade m_DistanceFade;
    private void Awake()
    {
        m_DistanceFade = GetComponent<DistanceFade>();
    }

    void OnEnable () {
        m_Fade = true;
        m_DestoryTime = 0.0f;

        m_FadeTime = 1.0f;
	}

    void OnDisable()
    {
        m_Fade = false;
    }

    // Update is called once per frame
    void Update () {
        if (m_Fade)
        {
            m_DestoryTime += Time.deltaTime;
            if (m_DestoryTime <= 1.0f)
            {
                transform.localScale = Vector3.Lerp(transform.localScale, new Vector3(1.5f, 1.5f, 1.5f), m_DestoryTime);
                Vector3 p = transform.position + Vector3.up * 6.0f * Time.deltaTime;
                transform.position = p;
            }
            Vector3 r = transform.rotation.eulerAngles;
            // The spin rate ramps linearly from zero at 0.25 s; at 0.65 s it reaches 180 degrees
            // per second.
            r.y += 180.0f * Time.deltaTime * (m_DestoryTime < 0.25 ? 0.0f : (m_DestoryTime - 0.25f) / 0.4f);
            transform.rotation = Quaternion.Euler(r);

            // The fade clock falls at half speed, so alpha holds at 1 until 0.5 s and reaches 0 at
            // 2 s.
            m_FadeTime -= Time.deltaTime / 2;
            m_DistanceFade.SetFadeAlpha(m_FadeTime > 0.75 ? 1.0f : m_FadeTime / 0.75f);
        }
    }
}
