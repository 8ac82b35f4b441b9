/*
 * Shows a given message string in a single text field.
 */
using UnityEngine;
using UnityEngine.UI;

public class DisplaySimpleNotice : MonoBehaviour 
{
    public Text m_TextMessage;

    public void Open(string message)
    {
        m_TextMessage.text = message;
    }
}
