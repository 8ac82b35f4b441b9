/*
 * Keeps a short list of notice slots spawned from a prefab under a content transform, plus a
 * separate single-line "simple" message panel. Both OpenNotice overloads follow the same path:
 * drop the oldest slot when the list is full, instantiate a new slot, reset its local transform,
 * load it, and append it, so list order is oldest-first. RemoveSlot and ClearList destroy the slot
 * GameObjects as well as removing the list entries, so the list and the scene stay in step.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;


public class DisplayNotice : MonoBehaviour 
{
	public NoticeSlot[] m_NoticeSlots;
	public GameObject m_SlotPrefab;
	public Transform m_Content;
    int m_Index;
    int m_SlotCount;
    /// <summary>
    /// Cap on live slots; OpenNotice makes room before adding, so the list never grows past this.
    /// </summary>
    int m_MaxCount = 3;
    string[] m_Messages = new string[3];
    /// <summary>
    /// Live slots in creation order; index 0 is always the oldest and is the one evicted first.
    /// </summary>
    List<NoticeSlot> m_Slots = new List<NoticeSlot>();
    public GameObject m_Simple;
    public Text m_TextSimpleMessage;

    void Start()
    {
        Init();
    }

    /// <summary>
    /// Vertical space the slots occupy at 43 units each, e.g. 2 slots give 86.
    /// </summary>
    public int GetOffset()
    {
        return m_Slots.Count * 43;
    }

    /// <summary>
    /// Destroys and removes only the first entry matching the given slot; a slot not in the list
    /// leaves everything unchanged.
    /// </summary>
    public void RemoveSlot(NoticeSlot slot)
    {
        for (int n = 0; n < m_Slots.Count; ++n)
        {
            if (m_Slots[n] == slot)
            {
                Destroy(m_Slots[n].gameObject);
                m_Slots.RemoveAt(n);
                break;
            }
        }
    }

    /// <summary>
    /// Destroys every slot GameObject first, then empties the list, so no destroyed slot stays
    /// referenced.
    /// </summary>
    public void ClearList()
    {
        for (int n = 0; n < m_Slots.Count; ++n)
        {
            Destroy(m_Slots[n].gameObject);
        }
        m_Slots.Clear();
    }

    /// <summary>
    /// With 3 slots already shown, slot 0 is destroyed and removed, leaving 2, and the new slot
    /// becomes the third.
    /// </summary>
    public void OpenNotice(int skillid, int value, float showtime)
	{
        if (m_Slots.Count > m_MaxCount-1)
        {
            Destroy(m_Slots[0].gameObject);
            m_Slots.RemoveAt(0);
        }
        GameObject slot = Instantiate(m_SlotPrefab);
        // SetParent keeps the world transform by default, so local position and scale are reset
        // afterwards to place the slot at the content origin at unit size.
        slot.transform.SetParent(m_Content);
        slot.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
        slot.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
        NoticeSlot noticeSlot = slot.GetComponent<NoticeSlot>();
        // The slot receives this component along with its data and display time.
        noticeSlot.Load(skillid, value, this, showtime);
        m_Slots.Add(noticeSlot);
    }

    public void OpenNotice(string message, bool simple, int type, float showtime)
    {
        // The simple path only shows the panel and sets its text; type and showtime are not used
        // and no slot is created.
        if (simple)
        {
            m_Simple.SetActive(true);
            m_TextSimpleMessage.text = message;
        }
        else
        {
            if (m_Slots.Count > m_MaxCount - 1)
            {
                Destroy(m_Slots[0].gameObject);
                m_Slots.RemoveAt(0);
            }
            GameObject slot = Instantiate(m_SlotPrefab);
            slot.transform.SetParent(m_Content);
            slot.transform.localPosition = new Vector3(0.0f, 0.0f, 0.0f);
            slot.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

            NoticeSlot noticeSlot = slot.GetComponent<NoticeSlot>();
            noticeSlot.Load(message, this, type, showtime);
            m_Slots.Add(noticeSlot);
        }
    }

	public void Init()
	{
		m_Index = 0;
	}
}
