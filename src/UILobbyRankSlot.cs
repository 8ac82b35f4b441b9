using UnityEngine;
using UnityEngine.UI;
using System.Globalization;

/// <summary>
/// 로비 랭킹 슬롯
/// </summary>
public class UILobbyRankSlot : MonoBehaviour
{
	/// <summary>
	/// 톱 슬롯 객체
	/// </summary>
	public GameObject m_Top;
	/// <summary>
	/// 일반 슬롯 객체
	/// </summary>
	public GameObject m_Normal;
	/// <summary>
	/// 봇 얼굴
	/// </summary>
	public GameObject[] m_BotFace;
	/// <summary>
	/// 트로피
	/// </summary>
	public GameObject[] m_Trophy;
	/// <summary>
	/// 랭킹
	/// </summary>
	public Text[] m_TextRank;
	/// <summary>
	/// 이름
	/// </summary>
	public Text m_TextName;
	/// <summary>
	/// 점수
	/// </summary>
	public Text m_TextScore;
	/// <summary>
	/// KD 비율
	/// </summary>
	public Text m_TextRatio;
	/// <summary>
	/// 총 킬수
	/// </summary>
	public Text m_TextTotalKill;
	/// <summary>
	/// 최고 연속킬수
	/// </summary>
	public Text m_TextMostKill;
	/// <summary>
	/// 국가
	/// </summary>
	public Text m_TextCountry;

	/// <summary>
	/// 로드
	/// </summary>
	/// <param name="rank"></param>
	/// <param name="nickname"></param>
	/// <param name="score"></param>
	/// <param name="ratio"></param>
	/// <param name="totalkill"></param>
	/// <param name="mostkill"></param>
	/// <param name="botid"></param>
	/// <param name="bestbot"></param>
	public void Load(int rank, string nickname, int score, float ratio, int totalkill, int mostkill, int botid, int bestbot, int countrycode)
	{
		// Naming the object by rank makes slots identifiable in the hierarchy.
		gameObject.name = rank.ToString();
		// Ranks 1 to 3 use the top layout with a trophy; everything else uses the normal layout.
		// Element 0 of m_TextRank belongs to the top layout, element 1 to the normal one.
		if (rank <= 3)
		{
			m_Top.SetActive(true);
			m_Normal.SetActive(false);

			for (int i = 0; i < m_Trophy.Length; i++)
			{
				// Trophy index is rank minus 1, so rank 1 shows trophy 0.
				m_Trophy[i].SetActive(i == rank - 1 ? true : false);
			}

			m_TextRank[0].text = rank.ToString();
		}
		else
		{
			m_Top.SetActive(false);
			m_Normal.SetActive(true);

			m_TextRank[1].text = rank.ToString();
		}

		// Same face rule as the my-rank slot: bot id minus 10, falling back to the best bot when
		// botid is 0.
		int tempID = ((botid == 0) && (bestbot != 0)) ? (bestbot - 10) : (botid - 10);
		for (int i = 0; i < m_BotFace.Length; i++)
		{
			m_BotFace[i].SetActive(i == tempID ? true : false);
		}

		m_TextName.text = nickname;
		m_TextScore.text = StringUtil.ToStringCostType(score);
		// One decimal in the current culture, so 1.25 shows as "1.3" (or "1,3" where the comma is
		// the decimal mark).
		m_TextRatio.text = ratio.ToString("N1", CultureInfo.CurrentCulture);
		m_TextTotalKill.text = StringUtil.ToStringCostType(totalkill);
		m_TextMostKill.text = StringUtil.ToStringCostType(mostkill);
		m_TextCountry.text = StringUtil.GetIngameText(TableManager.Instance.GetCountry(countrycode).lan);
	}
}
