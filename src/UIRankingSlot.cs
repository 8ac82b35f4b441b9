/*
 * Shows one ranking row: Init keeps the entry's id and fills two text fields, and RefreshValue
 * later rewrites only the kill count.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRankingSlot : MonoBehaviour
{
    public Text m_TextNickname;
    public Text m_TextKillcount;
    private int m_Id;

    public int Id
    {
        get
        {
            return m_Id;
        }
    }
    public void Init(Ranking data)
    {
        m_Id = data.id;
        // For example, rank 3 and nickname Ann give "3, Ann".
        m_TextNickname.text = data.ranking.ToString() + ", " + data.nickname;
        m_TextKillcount.text = data.killcount.ToString();
    }
    public void RefreshValue(int killcount)
    {
        m_TextKillcount.text = killcount.ToString();
    }
}
