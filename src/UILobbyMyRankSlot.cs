using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 로비 랭킹 슬롯
/// </summary>
public class UILobbyMyRankSlot : MonoBehaviour
{
	/// <summary>
	/// 등록 정보 없음
	/// </summary>
	public GameObject m_None;
	/// <summary>
	/// 등록정보
	/// </summary>
	public GameObject m_View;
	/// <summary>
	/// 봇 얼굴
	/// </summary>
	public GameObject[] m_BotFace;
	/// <summary>
	/// 랭킹
	/// </summary>
	public Text m_TextRank;
	/// <summary>
	/// 이름
	/// </summary>
	public Text m_TextName;
	/// <summary>
	/// 국가
	/// </summary>
	public Text m_TextCountry;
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
	/// 안내 텍스트
	/// </summary>
	public Text m_TextNone;

	/// <summary>
	/// 로드
	/// </summary>
	/// <param name="view"></param>
	/// <param name="rank"></param>
	/// <param name="nickname"></param>
	/// <param name="score"></param>
	/// <param name="ratio"></param>
	/// <param name="totalkill"></param>
	/// <param name="mostkill"></param>
	/// <param name="botid"></param>
	/// <param name="bestbot"></param>
	/// <param name="countrycode"></param>
	public void Load(bool view, int rank, string nickname, int score, float ratio, int totalkill, int mostkill, int botid, int bestbot, int countrycode)
	{
		// Exactly one of the two roots is visible.
		m_None.SetActive(view ? false : true);
		m_View.SetActive(view ? true : false);

		if (view)
		{
			m_TextRank.text = rank.ToString();
			m_TextName.text = nickname;
			m_TextScore.text = StringUtil.ToStringCostType(score);
			m_TextRatio.text = ratio.ToString();
			m_TextTotalKill.text = StringUtil.ToStringCostType(totalkill);
			m_TextMostKill.text = StringUtil.ToStringCostType(mostkill);
			// Face index is bot id minus 10; when botid is 0 the best bot is used instead. Botid
			// 12 selects face 2; an id below 10 matches no face, so all are hidden.
			int tempID = ((botid == 0) && (bestbot != 0)) ? (bestbot - 10) : (botid - 10);
			for (int i = 0; i < m_BotFace.Length; i++)
			{
				m_BotFace[i].SetActive(i == tempID ? true : false);
			}

			// Assumes the country table has an entry for every code received.
			m_TextCountry.text = StringUtil.GetIngameText(TableManager.Instance.GetCountry(countrycode).lan);
		}
		else
		{
			// The help text shows how many games are needed before a rank is listed, taken from
			// the "RankConditionGame" constant.
			int condition = (int)TableManager.Instance.GetConst("RankConditionGame").value;
			m_TextNone.text = StringUtil.ToStringValueIngameText("rank_help_msg", condition);
		}
	}
}
