using UnityEngine;

/// <summary>
/// 서버 접속 실패 팝업
/// </summary>
public class PopupConnectFail : SPController
{
	// 싱글플레이
	public void ClickSinglePlay()
	{
		// The coroutine is started on GameMain because this popup's object is closed straight
		// after.
		GameMain.Instance.StartCoroutine(GameMain.Instance.PlayOffline());
		SPManager.Instance.Close("PopupConnectFail", "fadeout");
	}

	// 재시도
	public void ClickReconnecting()
	{
		// Reconnect starts before the popup closes.
		GameMain.Instance.Reconnect(false);
		SPManager.Instance.Close("PopupConnectFail", "fadeout");
	}
}
