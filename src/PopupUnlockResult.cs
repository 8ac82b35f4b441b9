/*
 * Shows an unlock-complete message and displays the robot whose id arrives in
 * PopupUnlockResultData; confirming or pressing back closes the popup and hides the robot.
 */
using UnityEngine;
using UnityEngine.UI;

public class PopupUnlockResultData
{
	public int _value;

	public PopupUnlockResultData(int value)
	{
		_value = value;
	}
}

public class PopupUnlockResult : SPController
{
	public Text m_TextMessage;

	PopupUnlockResultData m_PopupData;

	public override void OnSet(object data)
	{
		if (data == null)
			return;

		m_PopupData = (PopupUnlockResultData)data;
	}

	public override void OnEnable()
	{
		base.OnEnable();

		SPManager.Instance.AddBackButtonEvent(SceneName, () =>
		{
			ClickConfirm();
		});

		// OnSet must have stored the data first, because its _value is read here.
		GameMain.Instance.DisplayUnlockBot(m_PopupData._value, true, false);

		m_TextMessage.text = StringUtil.GetIngameText("string_unlock_complete");
	}

	public void ClickConfirm()
	{
		SPManager.Instance.Close(SceneName, "fadeout");
		GameMain.Instance.DisplayUnlockBot(0, false, false);
	}
}
