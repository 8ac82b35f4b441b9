/*
 * Shows leaderboard pages filtered by game mode and bot, plus the player's own entry and overall
 * rank. Rank decides whether to redraw from rank entries already held in m_MyAssetData or to send
 * a lobby_rank_request for the next page. UpdateRank then highlights the mode tab and UpdateList
 * builds ten-entry pages of slots. Reaching the bottom of the scroll view asks for more, and the
 * filter buttons change the bot id. m_SelectMode and m_SelectBotId carry the current filter
 * between these calls.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;

public class SceneRanking : SPController {
    public GameObject[] m_ModeNormal;
    public GameObject[] m_ModeActive;
	public GameObject m_SlotPrefab;
	public Transform m_ListRoot;
	public Text m_TextMyRankTop;
	public Text m_TextMyRank;

	public GameObject m_FilterTotal;
	public GameObject m_FilterBot;
	public GameObject[] m_FilterBotFace;
	public Text m_TextFilterBotName;

	int m_SelectMode = 0;
	int m_SelectBotId = 0;
	int m_Page = 1;

	public UILobbyMyRankSlot m_MyRankSlot;
	public ScrollRect m_ScrollRect;
	float m_PreScrollPos = 0f;
	public GameObject m_FilterList;
	public override void OnEnable() {
		base.OnEnable();
		// Starts from the no-rank display and the total filter on mode 0 each time the scene
		// opens.
		UpdateMyRank(-1, -1);
		m_FilterTotal.SetActive(true);
		m_FilterBot.SetActive(false);
		m_SelectMode = 0;
		m_SelectBotId = 0;
		m_Page = 1;
		UpdateMode(0, 0);
		Rank(0, 0, false, false);
	}
	public void UpdateMyRank(int rank, int top) {
		// A rank of -1 means no rank and shows the game_name text instead of a number. A -1 from
		// GetTop100 shows "-" as the top value.
		m_TextMyRank.text = rank == -1 ? StringUtil.GetIngameText("game_name") : rank.ToString();
		int rankstar = TableManager.Instance.GetTop100(rank);
		if(rankstar == -1) {
			m_TextMyRankTop.text = StringUtil.ToStringValueIngameText("rank_myrank_top", "-");
		}
		else {
            m_TextMyRankTop.text = StringUtil.ToStringCostIngameText("rank_myrank_top", rankstar);
		}
	}
	public void UpdateList(int mode, int botid, int page) {
		// Pages 0 and 1 rebuild the list from scratch and scroll back to the top. Higher pages
		// append below the existing slots.
		if(page == 1 || page == 0) {
			// GetComponentsInChildren also returns m_ListRoot itself, which is skipped so only the
			// slots are destroyed.
			foreach (Transform child in m_ListRoot.GetComponentsInChildren<Transform>()) {
				if(child == m_ListRoot) continue;
				GameObject.Destroy(child.gameObject);
			}
			m_ScrollRect.verticalNormalizedPosition = 1f;
		}
		int pagecount = 0;
		for(int i=0; i<GameManager.Instance.m_MyAssetData._LobbyRank.Count; ++i) {
			LobbyRank ld = GameManager.Instance.m_MyAssetData._LobbyRank[i];
			if(ld.mode == mode && ld.botid == botid) {
				pagecount++;
				// Page 0 shows every matching entry. Page p shows matches (p-1)*10+1 through p*10,
				// so page 3 adds matches 21 to 30.
				if(page == 0 || (page != 0 && pagecount > (page-1)*10 && pagecount <= page*10)) {
					UILobbyRankSlot slot = GetSlot();
					if(slot) {
						slot.Load(ld.rank, ld.nickname, ld.score, ld.ratio, ld.totalkill, ld.mostkill, ld.botid, ld.bestbot, ld.countrycode);
					}
				}
			}
		}
		// The player's own entry fills a separate slot, or a blank one with zeroed values when
		// none is held.
		LobbyRank myrank = GameManager.Instance.m_MyAssetData.GetMyLobbyRank(mode, botid);
		if(myrank != null) {
			m_MyRankSlot.Load(true, myrank.rank, myrank.nickname, myrank.score, myrank.ratio, myrank.totalkill, myrank.mostkill, myrank.botid, myrank.bestbot, myrank.countrycode);
		}
		else {
			m_MyRankSlot.Load(false, 0, string.Empty, 0, 0f, 0, 0, 0, 0, 0);
		}

		LobbyRank mytotalrank = GameManager.Instance.m_MyAssetData.GetLobbyTotlaRank(mode);
		// A missing total rank, or one of 0 or below, falls back to the no-rank display.
		if(mytotalrank != null && mytotalrank.rank > 0) {
			UpdateMyRank(mytotalrank.rank, mytotalrank.top);
		}
		else {
			UpdateMyRank(-1, -1);
		}
	}
	public UILobbyRankSlot GetSlot() {
		UILobbyRankSlot go = GameObject.Instantiate(m_SlotPrefab).GetComponent<UILobbyRankSlot>();
		if(go) {
			go.transform.SetParent(m_ListRoot);
			// SetParent keeps the world transform by default, so the scale is reset to one after
			// parenting.
			go.transform.localScale = Vector3.one;
			return go;
		}
		return null;
	}
	public void UpdateRank(int mode, int botid, int page) {
		UpdateMode(mode, botid);
		UpdateList(mode, botid, page);
		m_SelectMode = mode;
        m_SelectBotId = botid;
	}
	//rankRequest
	public void Rank(int mode, int botid, bool more, bool scroll) {
		// Once the RankUpdate schedule has run out, the held rank entries are dropped, so the page
		// lookup below starts over.
		if(GameManager.Instance.LeftTime(SchaduleType.RankUpdate).TotalSeconds <= 0d) {
			GameManager.Instance.m_MyAssetData.ResetRankList();
		}

		int recentpage = GameManager.Instance.m_MyAssetData.RecentRankPage(mode, botid);
		// When loading more, a recent page of 0 ends the call here and no request is sent.
		if( more == true && recentpage == 0 ) {
			return;
		}
		// On a first view of a mode and bot that already has data, the list is redrawn from that
		// data and nothing is sent. Because more is false here, the page passed is always 0, which
		// shows every held entry.
		if(more == false && recentpage != -1) {
			UpdateRank(mode, botid, more == false ? 0 : recentpage);
			return;
		}
		// A recent page of -1 means nothing is held yet, so page 1 is requested. Otherwise the
		// next page is requested: 2 held gives a request for 3.
		int requestpage = recentpage == -1 ? 1 : recentpage + 1;
		
		StartCoroutine(RankRequest(mode, botid, requestpage));
	}
	IEnumerator RankRequest(int mode, int botid, int page) {
        // In this coroutine the wait indicator is closed only on a failed login.
        NetworkWait.Open(true, true, -1);
		if(GameManager.Instance.IsOnline() == false) {
			yield return StartCoroutine(GameManager.Instance.LoginServer());
			if(!GameManager.Instance.IsOnline()) {
				NetworkWait.Close();
				SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "notice_connect_fail_server", 0), "fadein");
				yield break;
			}
		}
		
		Protocol.WriteStream stream = GameManager.Instance.CreateStream("lobby_rank_request");
		stream.Write("mode", mode);
		stream.Write("botid", botid);
		stream.Write("page", page);
		GameManager.Instance.Send(stream);
		yield break;
	}
    public void ClickMode(int mode) {
        Rank(mode, m_SelectBotId, false, false);
    }
    void UpdateMode(int mode, int botid) {
        for(int i = 0; i < m_ModeActive.Length; ++i) {
            m_ModeActive[i].SetActive(i == mode ? true : false);
        }
        for(int i = 0; i < m_ModeNormal.Length; ++i) {
            m_ModeNormal[i].SetActive(i == mode ? false : true);
        }
    }
    public void ClickClose() {
        SPManager.Instance.Close(this.SceneName);
        SPManager.Instance.Open("Main", null, string.Empty);
    }
	public void ScrollValueChange() {
		float scrollpos = m_ScrollRect.verticalNormalizedPosition;
		// Fires only when the position crosses from above 0 to 0 or below. Resting at the bottom
		// does not repeat the request.
		if(m_PreScrollPos > 0 && scrollpos <= 0) {
			Rank(m_SelectMode, m_SelectBotId, true, true);
		}
		m_PreScrollPos = scrollpos;
	}
	public void ClickFilterSelect(int botid) {
		m_FilterTotal.SetActive(botid == 0 ? true : false);
		m_FilterBot.SetActive(botid == 0 ? false : true);
		for(int i=0; i<m_FilterBotFace.Length; ++i) {
			// Bot faces and names are offset by 10: botid 12 shows face 2 and the botname_2 text.
			// botid 0 selects the total filter and hides every face.
			m_FilterBotFace[i].SetActive(i==botid-10 ? true : false);
		}
		if(botid != 0) {
			m_TextFilterBotName.text = StringUtil.GetIngameText("botname_" + (botid-10));
		}
		m_SelectBotId = botid;
		// Re-ranks with the current mode and the new bot, then hides the filter list.
		Rank(m_SelectMode, botid, false, false);
		m_FilterList.SetActive(false);
	}
	public void ClickFilter() {
		m_FilterList.SetActive(true);
	}
	public void ClickCloseFilter() {
		m_FilterList.SetActive(false);
	}
}
