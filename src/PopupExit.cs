using UnityEngine;

/// <summary>
/// 게임 종료 창
/// </summary>
public class PopupExit : SPController
{
	/// <summary>
	/// 활성화 됐을 때
	/// </summary>
	public override void OnEnable()
	{
		base.OnEnable();
		SPManager.Instance.AddBackButtonEvent(SceneName, delegate { ClickClose(); });
	}

	/// <summary>
	/// 게임 종료 버튼 클릭
	/// </summary>
	public void ClickExit()
	{
		// Closing starts first, then Quit is requested.
		ClickClose();
		Application.Quit();
	}

	/// <summary>
	/// 취소 버튼 클릭
	/// </summary>
	public void ClickClose()
	{
		SPManager.Instance.Close(SceneName, "fadeout");
	}
}
