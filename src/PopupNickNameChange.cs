/*
 * Lets the player edit and submit a new nickname. The field stays locked until ClickInput unlocks
 * it. Typed characters are filtered to a fixed set and capped by the NicknameLength constant.
 * Submitting with Enter or the confirm button goes to EndEditNickname, which checks a minimum
 * length before handing the name to GameMain.
 */
using System;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class PopupNicknameChange : SPController
{
    public InputField m_InputField;
    public Button m_ButtonChange;
    private string m_TextPrev;

    public override void OnEnable()
    {
        base.OnEnable();
        m_InputField.interactable = false;
        m_InputField.text = GameManager.Instance.m_MyAssetData.GetString(AssetType.nickname);
        m_InputField.characterLimit = (int)TableManager.Instance.GetConst("NicknameLength").value;
        m_InputField.onValidateInput = (InputField.OnValidateInput)Delegate.Combine(m_InputField.onValidateInput, new InputField.OnValidateInput(delegate(string input, int charIndex, char addedChar)
        {
            string text = "0123456789abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ -_$~^@*(){}[]";
            // Returning '\0' makes the InputField drop the typed character.
            return (text.IndexOf(addedChar) != -1) ? addedChar : '\0';
        }));
        SPManager.Instance.AddBackButtonEvent(SceneName, delegate
        {
            ClickClose();
        });
        // Clearing first keeps repeated OnEnable calls from stacking end-edit listeners.
        m_InputField.onEndEdit.RemoveAllListeners();
        m_InputField.onEndEdit.AddListener(delegate(string val)
        {
            // Only an Enter key submits; leaving the field any other way ends editing without
            // sending.
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
            {
                EndEditNickname();
            }
        });
    }

    public void ClickClose()
    {
        SPManager.Instance.Close(SceneName, "fadeout");
    }

    public void ClickInput()
    {
        m_InputField.interactable = true;
        m_InputField.Select();
    }

    public void ValueChangeNickname()
    {
        string text = m_InputField.text;
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        int nicknameLength = (int)TableManager.Instance.GetConst("NicknameLength").value;
        // Length is measured in UTF-8 bytes. Input over the limit is undone by restoring the last
        // accepted text.
        if (bytes.Length > nicknameLength)
        {
            m_InputField.text = m_TextPrev;
        }
        else
        {
            m_TextPrev = text;
        }
    }

    public void EndEditNickname()
    {
        string text = m_InputField.text;
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        // Names under 3 bytes get an error popup instead of an update, and the field is locked
        // again either way.
        if (bytes.Length < 3)
        {
            SPManager.Instance.Open("PopupConfirm", new PopupConfirmData(PopupType.NORMAL, "lobby_mode_popup_title", "lobby_nickname_error_3", 0, null), "fadein");
        }
        else
        {
            GameMain.Instance.UpdateNickname(m_InputField.text);
        }
        m_InputField.interactable = false;
    }

    public void ClickConfirm()
    {
        EndEditNickname();
    }
}
