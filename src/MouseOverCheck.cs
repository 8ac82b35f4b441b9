/*
 * Lets a UI button test whether a screen point falls inside its rect through a given camera,
 * exposes its button type, and swaps its icon by state index.
 */
using UnityEngine;
using UnityEngine.UI;

public class MouseOverCheck : MonoBehaviour 
{
	public ButtonType m_Type;
	public Camera m_Camera;
	private RectTransform m_Rect;
    public Image m_ButtonIcon;
    public Sprite[] m_SwapSprites = new Sprite[3];

    public ButtonType Type
	{
		get { return m_Type; }
	}

    void Start()
    {
        m_Rect = GetComponent<RectTransform>();
    }
    public bool Contains(Vector3 pos)
	{
		// Returns false until Start has cached the rect and while no camera is set.
		if (m_Rect == null || m_Camera == null) return false;

		Vector2 localPoint;
		// Converts the screen point into the rect's local space so it can be compared with rect
		// bounds, which are local.
		RectTransformUtility.ScreenPointToLocalPointInRectangle(m_Rect, pos, m_Camera, out localPoint);

		return m_Rect.rect.Contains(localPoint);
	}

    public void SwapSprite(int state)
    {
        // state indexes m_SwapSprites directly, so it must be 0–2 with the default three-slot
        // array.
        m_ButtonIcon.sprite = m_SwapSprites[state];
     }

    public void SetCamera(Camera camera)
    {
        m_Camera = camera;
    }
}
