#if !UNITY_API_1
using UnityEngine.UI;
#endif
using UnityEngine;

public class DisplayFps : MonoBehaviour
{
    public Text _text;
    private int _frame;
    private float[] _time = new float[16];

    void Start()
    {
        if (_text == null)
        {
            _text = GetComponent<Text>();
        }
        _text.gameObject.SetActive(false);
    }

    void Update()
    {
    }
}
